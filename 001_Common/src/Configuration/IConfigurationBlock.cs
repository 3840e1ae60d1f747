namespace Common.Configuration
{
    /// <summary>
    /// A block of named settings; its readers are those of IAppSettingsConfigurationMgr.
    /// </summary>
    public interface IConfigurationBlock : IAppSettingsConfigurationMgr
    {
    }
}
