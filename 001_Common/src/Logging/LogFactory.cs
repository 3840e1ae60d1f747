/*
 * Creates loggers by asking log4net's LogManager for a logger and wrapping it in LogWrapperImpl,
 * so callers work only with the Common.Logging ILog interface. Each overload mirrors one
 * LogManager.GetLogger overload, and every call returns a new wrapper.
 */
using System;
using log4net;
using log4net.Repository;
using System.Reflection;
using Common.Utility;

namespace Common.Logging
{
  public class LogFactory
  {
    public static ILog GetLogger(string name)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(name));
    }

    public static ILog GetLogger(string domain, string name)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(domain, name));
    }

    public static ILog GetLogger(System.Reflection.Assembly domainAssembly, string name)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(domainAssembly, name));
    }

    public static ILog GetLogger(System.Type type)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(type));
    }

    public static ILog GetLogger(string domain, System.Type type)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(domain, type));
    }

    public static ILog GetLogger(System.Reflection.Assembly domainAssembly, System.Type type)
    {
      return new LogWrapperImpl(log4net.LogManager.GetLogger(domainAssembly, type));
    }


    /// <summary>
    /// Hooks the default log4net repository's ConfigurationChanged event and passes the event's
    /// sender to pCallback; each call adds another subscription, so registering the same callback
    /// twice makes it fire twice.
    /// </summary>
    public static void WatchConfiguration(ParameterizedDelegate<object> pCallback)
    {
      ILoggerRepository lRepo = log4net.LogManager.GetRepository();
      lRepo.ConfigurationChanged += (sender, e) => pCallback(sender);
    }
  }
}
