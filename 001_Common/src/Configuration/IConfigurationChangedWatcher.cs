/*
 * Callback that receives the name of a configuration section that changed; ConfigRootObject.watch
 * registers these.
 */
namespace Common.Configuration
{
    public interface IConfigurationChangedWatcher
    {
        void onChanged(string pSectionName);
    }
}
