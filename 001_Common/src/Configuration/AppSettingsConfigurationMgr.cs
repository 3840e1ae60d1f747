/*
 * Reads settings from the application's appSettings section through ConfigurationManager and
 * converts them to bool, int, TimeSpan, enum or any type an IStringConverter handles. Each typed
 * getter comes in two forms that share the generic Get: with a default, a missing key yields that
 * default; without one, a missing key throws ArgumentException. A key that is present always goes
 * to the converter, so the default covers only absence, never text that fails to convert.
 */
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using Common.Logging;

namespace Common.Configuration
{
  [Guid("63E9034F-35DD-4e84-90A7-593EC6231A85"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IAppSettingsConfigurationMgr))]
  public class AppSettingsConfigurationMgr : IAppSettingsConfigurationMgr
  {
    #region IAppSettingsConfigurationMgr Members

    /// <summary>
    /// Returns the raw text, or null when the key is absent, since AppSettings.Get returns null for
    /// unknown keys.
    /// </summary>
    public string Get(string pItemName)
    {
      return InternalGetString(pItemName);
    }

    public bool GetBool(string pItemName)
    {
      return Get(pItemName, StringConverters.ToBool);
    }

    public bool GetBool(string pItemName, bool pDefaultValue)
    {
      return Get(pItemName, StringConverters.ToBool, pDefaultValue);
    }

    public int GetInt(string pItemName)
    {
      return Get(pItemName, StringConverters.ToInt);
    }

    public int GetInt(string pItemName, int pDefaultValue)
    {
      return Get(pItemName, StringConverters.ToInt, pDefaultValue);
    }


    public TimeSpan GetTimeSpan(string pItemName, TimeSpan pDefaultValue)
    {
      return Get(pItemName, StringConverters.ToTimeSpan, pDefaultValue);
    }

    public TimeSpan GetTimeSpan(string pItemName)
    {
      return Get(pItemName, StringConverters.ToTimeSpan);
    }

    /// <summary>
    /// Only a missing key (null) falls back to the default; a key set to an empty string returns ""
    /// rather than pDefaultValue.
    /// </summary>
    public string GetString(string pItemName, string pDefaultValue)
    {
      return InternalGetString(pItemName) ?? pDefaultValue;
    }

    public T GetEnum<T>(string pItemName, T pDefaultValue) where T : struct
    {
      return Get<T>(pItemName, StringToEnumConverter<T>.Instance, pDefaultValue);
    }

    public T GetEnum<T>(string pItemName) where T : struct
    {
      return Get<T>(pItemName, StringToEnumConverter<T>.Instance);
    }


    protected string InternalGetString(string pItemName)
    {
      return System.Configuration.ConfigurationManager.AppSettings.Get(pItemName);
    }

    #endregion

    #region IConfigurationMgr Members

    /// <summary>
    /// The null check is the only test, so an entry holding text the converter rejects surfaces the
    /// converter's exception instead of returning pDefault.
    /// </summary>
    public T Get<T>(string pItemName, IStringConverter<T> pConverter, T pDefault)
    {
      string lStr = InternalGetString(pItemName);

      if (lStr != null)
      {
        return pConverter.Convert(lStr);
      }

      return pDefault;
    }

    /// <summary>
    /// The strict form: the caller must guarantee the key exists, or an ArgumentException naming
    /// pItemName is thrown.
    /// </summary>
    public T Get<T>(string pItemName, IStringConverter<T> pConverter)
    {
      string lStr = InternalGetString(pItemName);

      if (lStr != null)
      {
        return pConverter.Convert(lStr);
      }

      throw new ArgumentException(string.Format("Could not Find Configuration Item {0}", pItemName), "pItemName");
    }

    #endregion
  }
}
