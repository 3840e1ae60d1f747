/*
 * Wraps the static Enterprise Library configuration manager in a process-wide singleton that also
 * lets callers watch named sections. The single instance subscribes to the library's
 * ConfigurationChanged event when it is built. Each change clears the cached section for every
 * matching registration, then notifies that registration's watcher. watchConfiguration returns its
 * registration record as a cookie, and passing that cookie to unWatchConfiguration cancels it. One
 * lock on the registration list covers registration, removal and notification.
 */
using System;
using System.Collections;
using Microsoft.Practices.EnterpriseLibrary.Configuration;
using EntLib = Microsoft.Practices.EnterpriseLibrary.Configuration;

namespace Common.Configuration
{
    /// <summary>
    /// Basic wrapper for EntLib ConfigManger class with more useful syntax, can be
    /// extended for new features.
    /// </summary>
	public class ConfigurationManager
	{
		#region Constructor and related
		/// <summary>
		/// Created by the static initializer, so the event subscription exists before getInstance
		/// first returns.
		/// </summary>
		private static ConfigurationManager aConfigMgr = new ConfigurationManager();

        private ArrayList aWatchedKeyCol = new ArrayList();
        
        private ConfigurationManager()
		{
			EntLib.ConfigurationManager.ConfigurationChanged += new ConfigurationChangedEventHandler(this.ConfigurationManager_ConfigurationChanged);
		}

		private void ConfigurationManager_ConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
		{
			// Watchers are called while this lock is held, over a copy of the list, so a watcher
			// may call watchConfiguration or unWatchConfiguration from onChanged.
			lock(this.aWatchedKeyCol)
			{
				IEnumerator iEnum = new ArrayList(this.aWatchedKeyCol).GetEnumerator();
				while(iEnum.MoveNext())
				{
					Pair pair = (Pair)iEnum.Current;
					// A key registered twice matches twice, so the cache is cleared and the
					// watcher called once per registration; a null watcher still gets the cache
					// cleared.
					if(pair.aKey.Equals(e.SectionName))
					{
						this.clearSingletonSectionCache(pair.aKey);

						if(pair.aWatcher != null)
						{
							pair.aWatcher.onChanged(e.SectionName);
						}
					}
				}
			}		
		}

		public static ConfigurationManager getInstance()
		{
			return ConfigurationManager.aConfigMgr;
		}
		#endregion

		#region Operation
		public object getConfiguration(string pKey)
		{
			return EntLib.ConfigurationManager.GetConfiguration(pKey);
		}

		public void writeConfiguration(string pKey, object pConfig)
		{
			EntLib.ConfigurationManager.WriteConfiguration(pKey, pConfig);
		}

		public void clearSingletonSectionCache(string pKey)
		{
			EntLib.ConfigurationManager.ClearSingletonSectionCache(pKey);
		}

		public void unWatchConfiguration(object pCookie)
		{
            if (pCookie == null)
            {
                return;
            }
			lock(this.aWatchedKeyCol)
			{
				// Pair does not override Equals, so removal is by reference: only the exact cookie
				// from watchConfiguration removes anything, and an unknown cookie is ignored.
				this.aWatchedKeyCol.Remove(pCookie);
			}
		}

		public object watchConfiguration(string pKey, IConfigurationChangedWatcher pWatcher)
		{
			lock(this.aWatchedKeyCol)
			{
				Pair pair = new Pair(pKey, pWatcher);
				this.aWatchedKeyCol.Add(pair);

				return pair;
			}
		}
        #endregion

        #region Pair inner class
        private class Pair
        {
            public string aKey;
            public IConfigurationChangedWatcher aWatcher;

            public Pair()
            {
                this.aKey = "";
                this.aWatcher = null;
            }

            public Pair(string pKey, IConfigurationChangedWatcher pWatcher)
            {
                this.aKey = pKey;
                this.aWatcher = pWatcher;
            }
        }
        #endregion
    }
}
