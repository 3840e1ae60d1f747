using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Common.Configuration
{
    /// <summary>
    /// Represents a set of configuration settings in the Enterprise Library configuration. This
    /// is a convenient way to include simple locally-scoped configuration settings for an
    /// Enterprise Library block in the Enterprise Library configuration file.
    /// </summary>
    public class AppSettingsConfigurationBlock : IConfigurationBlock
    {
        #region Agent Methods

        //
        // Internal indexer into the Settings dictionary
        //
        private String this[String pKey]
        {
            get
            {
                try
                {
                    // The configuration type is set only for this one lookup and cleared in
                    // finally, so a failed read never leaves it set. A missing key reads as null.
                    RuntimeHelper.SetConfigurationType(Type.GetType(@"System.Configuration.InternalConfigurationFactory, System.Configuration, version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
                    return ConfigurationSettings.AppSettings[pKey];
                }
                finally
                {
                    RuntimeHelper.SetConfigurationType( null );
                }
            }
        }

        #endregion

        #region Public/Protectd Operations

		/// <summary>
		/// Returns the trimmed value. Throws ArgumentException for a null or empty name and for a
		/// name missing from appSettings.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Decimal.TryParse(System.String,System.Globalization.NumberStyles,System.IFormatProvider,System.Decimal@)", Justification = "Parse will throw if necessary")]
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Single.TryParse(System.String,System.Globalization.NumberStyles,System.IFormatProvider,System.Single@)", Justification = "Parse will throw if necessary")]
        public String Get(String pItemName)
        {
			if (pItemName == null 
				|| pItemName.Length <= 0)
			{
				throw new ArgumentException
					("pItemName must be set and non-empty in  AppSettingsConfigurationBlock::Get");
			}
			
            String lValue = this[pItemName];
			if (lValue == null)
			{
				throw new ArgumentException
					("Could not identify specified item name in configuration of AppSettingsConfigurationBlock::Get");
			}

            return (String)lValue.Trim();
        }

        /// <summary>
        /// Without a default, a missing setting reads as false.
        /// </summary>
        public bool GetBool(String pItemName)
        {
			bool lDefaultValue = false;

			return GetBool(pItemName, lDefaultValue);
        }

        public bool GetBool(String pItemName, bool pDefaultValue)
        {
			if (pItemName == null 
				|| pItemName.Length <= 0)
			{
				throw new ArgumentException
					("pItemName must be set and non-empty in  AppSettingsConfigurationBlock::Get");
			}

            String lValue = this[pItemName];
			if(lValue == null)
			{
				return pDefaultValue;
			}
			else
			{
				bool lReturnValue = pDefaultValue;
				// Accepts "true" or "false" in any letter case; other text gives pDefaultValue.
				if(!Boolean.TryParse(lValue.Trim(), out lReturnValue))
				{
					lReturnValue = pDefaultValue;
				}

				return lReturnValue;
			}
        }

		// Note very few shared libraries like these utility functions should throw exceptions 
		// liberally since then all apps using them must guard against exceptions that they may not really care about

		public int GetInt(String pItemName)
        {
			// Without a default, a missing or non-integer setting reads as zero.
			int lDefaultValue = 0;

			return GetInt(pItemName, lDefaultValue);
		}

		/// <summary>
		/// Unlike GetBool, this does not check the name. Text that is missing or not an integer
		/// returns pDefaultValue. For example, " 42 " gives 42 and "4.2" gives the default.
		/// </summary>
		public int GetInt(String pItemName, int pDefaultValue)
		{
			String lValue = this[pItemName];
			if(lValue == null)
			{
				return pDefaultValue;
			}
			else
			{
				int lReturnValue = 0;
				if(int.TryParse(lValue.Trim(), out lReturnValue))
				{
					return lReturnValue;
				}
				else
				{
					return pDefaultValue;
				}
			}
		}

        #endregion
    }
}
