/*
 * Adapts a log4net logger to the ILog interface by forwarding each message and level check to the
 * wrapped logger. The Format methods test the level first, so string.Format runs only when that
 * level is enabled. They then call the overload that takes an exception only when one is supplied.
 */
using System;
using log4net;

namespace Common.Logging
{
  public class LogWrapperImpl : ILog
  {
    private log4net.ILog aLog = null;

    /// <summary>
    /// pLog must not be null: every member dereferences it without a check.
    /// </summary>
    public LogWrapperImpl(log4net.ILog pLog)
    {
      this.aLog = pLog;
    }

    #region ILog Members

    public void Debug(object message)
    {
      this.aLog.Debug(message);
    }

    public void Debug(object message, Exception t)
    {
      this.aLog.Debug(message, t);
    }

    public void Error(object message)
    {
      this.aLog.Error(message);
    }

    public void Error(object message, Exception t)
    {
      this.aLog.Error(message, t);
    }

    public void Fatal(object message)
    {
      this.aLog.Fatal(message);
    }

    public void Fatal(object message, Exception t)
    {
      this.aLog.Fatal(message, t);
    }

    public void Info(object message)
    {
      this.aLog.Info(message);
    }

    public void Info(object message, Exception t)
    {
      this.aLog.Info(message, t);
    }

    public void Warn(object message)
    {
      this.aLog.Warn(message);
    }

    public void Warn(object message, Exception t)
    {
      this.aLog.Warn(message, t);
    }

    public bool IsDebugEnabled
    {
      // The level properties read the wrapped logger each time, so configuration changes take
      // effect immediately.
      get { return this.aLog.IsDebugEnabled; }
    }

    public bool IsErrorEnabled
    {
      get { return this.aLog.IsErrorEnabled; }
    }

    public bool IsFatalEnabled
    {
      get { return this.aLog.IsFatalEnabled; }
    }

    public bool IsInfoEnabled
    {
      get { return this.aLog.IsInfoEnabled; }
    }

    public bool IsWarnEnabled
    {
      get { return this.aLog.IsWarnEnabled; }
    }

    #endregion

    #region Format methods
    /// <summary>
    /// For example, DebugFormat("Loaded {0} rows", null, 5) logs "Loaded 5 rows" with no exception
    /// attached. When debug is off, nothing is formatted, so a malformed format string does not
    /// throw.
    /// </summary>
    public void DebugFormat(string message, Exception t, params object[] pArguments)
    {
      if (IsDebugEnabled)
      {
        // A null exception selects the single-argument overload instead of passing null on to
        // log4net.
        if (t == null)
        {
          Debug(string.Format(message, pArguments));
        }
        else
        {
          Debug(string.Format(message, pArguments), t);
        }
      }
    }

    public void InfoFormat(string message, Exception t, params object[] pArguments)
    {
      if (IsInfoEnabled)
      {
        if (t == null)
        {
          Info(string.Format(message, pArguments));
        }
        else
        {
          Info(string.Format(message, pArguments), t);
        }
      }
    }

    public void WarnFormat(string message, Exception t, params object[] pArguments)
    {
      if (IsWarnEnabled)
      {
        if (t == null)
        {
          Warn(string.Format(message, pArguments));
        }
        else
        {
          Warn(string.Format(message, pArguments), t);
        }
      }
    }

    /// <summary>
    /// The other level methods follow the same pattern as DebugFormat: check the level, format,
    /// then choose the overload by whether t is null.
    /// </summary>
    public void ErrorFormat(string message, Exception t, params object[] pArguments)
    {
      if (IsErrorEnabled)
      {
        if (t == null)
        {
          Error(string.Format(message, pArguments));
        }
        else
        {
          Error(string.Format(message, pArguments), t);
        }
      }
    }

    public void FatalFormat(string message, Exception t, params object[] pArguments)
    {
      if (IsFatalEnabled)
      {
        if (t == null)
        {
          Fatal(string.Format(message, pArguments));
        }
        else
        {
          Fatal(string.Format(message, pArguments), t);
        }
      }
    }
    #endregion
  }
}
