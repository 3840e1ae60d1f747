/*
 * Logging contract with, for each of five levels, a plain method, one taking an exception, an
 * enabled check and a formatting method.
 */
using System;

namespace Common.Logging
{
  /// <summary>
  /// The logger this library hands out; LogFactory wraps log4net's loggers in LogWrapperImpl.
  /// </summary>
  public interface ILog
  {
    void Debug(object message);
    void Debug(object message, Exception t);
    void Error(object message);
    void Error(object message, Exception t);
    void Fatal(object message);
    void Fatal(object message, Exception t);
    void Info(object message);
    void Info(object message, Exception t);
    void Warn(object message);
    void Warn(object message, Exception t);

    /// <summary>
    /// Checking a level first lets a caller skip building a message that would be dropped anyway.
    /// </summary>
    bool IsDebugEnabled { get; }
    bool IsErrorEnabled { get; }
    bool IsFatalEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsWarnEnabled { get; }

    /// <summary>
    /// The exception comes before the format arguments, so params can keep the arguments last.
    /// </summary>
    void DebugFormat(string message, Exception t, params object[] pArguments);
    void InfoFormat(string message, Exception t, params object[] pArguments);
    void WarnFormat(string message, Exception t, params object[] pArguments);
    void ErrorFormat(string message, Exception t, params object[] pArguments);
    void FatalFormat(string message, Exception t, params object[] pArguments);
  }
}
