using System;
using System.Configuration;
using System.Windows.Forms;

using Common.Configuration.Internal;
using System.Diagnostics;

namespace Common.Configuration.Internal
{
    /// <summary>
    /// Converts from and to <see cref="Common.Configuration.ConfigurationSection"/>.
    /// </summary>
    public sealed class ConfigurationConverter
    {
        /// <summary>
        /// Converts the specified Enterprise Library <paramref name="config"/> into a
        /// new instance of a .NET configuration object.
        /// </summary>
        /// <param name="config">Configuration object.</param>
        /// <returns>Instance of <see cref="ConfigurationSection"/> object.</returns>
        public static ConfigurationSection ToNetConfiguration(Common.Configuration.ConfigurationSection config)
        {
            // No conversion is done; the same object is returned.
            return config;
        }

        /// <summary>
        /// Converts from <see cref="ConfigurationSection"/> to an instance of
        /// <see cref="Common.Configuration.ConfigurationSection"/>.
        /// </summary>
        /// <param name="config">The configuration file instance</param>
        /// <param name="sectionName">The configuration section name</param>
        /// <returns></returns>
        public static Common.Configuration.ConfigurationSection FromNetConfiguration(System.Configuration.ConfigurationSection config, string sectionName)
        {
            // Only a Common.Configuration.ConfigurationSection passes through. Any other non-null
            // type throws, and a null config yields a new default section.
            Common.Configuration.ConfigurationSection section = config as Common.Configuration.ConfigurationSection;

			if(section == null)
			{
				if(config != null)
				{
					throw new Exception("For some reason config isn't the RIGHT type.\n\nIt is:" + config.GetType().FullName + "\n\nIt should be:" + typeof(Common.Configuration.ConfigurationSection).FullName + "\n\nI should do conversion before calling this method, I probably should throw here, but instead go to default");
				}
			}

            if (section == null)
            {
				// Debug.Assert fires only in debug builds. Release builds go straight on to the
				// default section.
				Debug.Assert(false, "Delibere break");
                section = new Common.Configuration.ConfigurationSection();
            }
            return section;
        }
    }
}
