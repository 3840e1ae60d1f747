namespace Common.Configuration
{
    /// <summary>
    /// The .NET configuration section that ConfigurationConverter converts to and from.
    /// </summary>
    public class ConfigurationSection : System.Configuration.ConfigurationSection
    {
        public ConfigurationSection()
        {
        }
    }
}
