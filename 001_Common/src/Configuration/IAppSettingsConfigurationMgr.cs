/*
 * COM-visible contract for reading application settings as a string, bool or int, with overloads
 * that take a default value.
 */
using Common.Configuration;

namespace Common.Configuration
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("E3ABEACF-C48A-45b8-83AB-91B9BBF7F50B")]
    public interface IAppSettingsConfigurationMgr
    {
        string Get(string pItemName);
        bool GetBool(string pItemName);
        bool GetBool(string pItemName, bool pDefaultValue);
        int GetInt(string pItemName);
        int GetInt(string pItemName, int pDefaultValue);
    }
}
