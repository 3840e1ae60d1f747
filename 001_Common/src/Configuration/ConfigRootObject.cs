/*
 * Base class for configuration root objects of type T, which are read and written through
 * ConfigurationManager by a string key. A static cache for each closed T holds the most recently
 * constructed instance. load uses that instance to choose the key, and calls OnLoaded only when
 * the manager returns a different object. Each instance has its own ReaderWriterLock: save holds
 * it for reading, and callers wrap their access in LockForReading or LockForWriting. T must
 * declare a non-public static field named cConfigKey holding the key, which the static members
 * read by reflection.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;

using Common.Configuration;
using Common.Threading;

namespace Common.Configuration
{
    /// <summary>
    /// Simple value config root object
    /// </summary>
    public abstract class ConfigRootObject<T> where T : class
    {
		/// <summary>
		/// Keyed by runtime type. The constructor overwrites the entry each time, so it holds the
		/// newest instance.
		/// </summary>
		private static Hashtable mConfigCache = new Hashtable();
		private static ReaderWriterLock mConfigCacheLock = new ReaderWriterLock();
		private ReaderWriterLock mAccessLock;

		private const String cConfigKeyFieldName = "cConfigKey";

		protected abstract String getConfigKey();

		public ConfigRootObject()
		{
			mAccessLock = new ReaderWriterLock();
			using(new ReaderWriterLockGuard(ConfigRootObject<T>.mConfigCacheLock, ReaderWriterLockGuard.LockType.ForWriting))
			{
				ConfigRootObject<T>.mConfigCache[this.GetType()] = this;
			}
		}

		protected static String getConfigKey_static()
		{
			// If T has no such field, GetField returns null and the next line throws
			// NullReferenceException. GetValue(null) works only when the field is static or const.
			FieldInfo lConfigKeyField = typeof(T).GetField(cConfigKeyFieldName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
			return (String)lConfigKeyField.GetValue(null);
		}

		protected virtual void OnLoaded()
		{
		}

		public ReaderWriterLockGuard LockForReading()
		{
			return new ReaderWriterLockGuard(this.mAccessLock, ReaderWriterLockGuard.LockType.ForReading);
		}

		public ReaderWriterLockGuard LockForWriting()
		{
			return new ReaderWriterLockGuard(this.mAccessLock, ReaderWriterLockGuard.LockType.ForWriting);
		}

		public void save()
		{
			using(LockForReading())
			{
				ConfigurationManager.getInstance().writeConfiguration(this.getConfigKey(), this);
			}
		}

		public static T load()
		{
			object lPrevLoadedConfigurationObject = null;

			using(new ReaderWriterLockGuard(ConfigRootObject<T>.mConfigCacheLock, ReaderWriterLockGuard.LockType.ForReading))
			{
				// The lookup uses typeof(T), so it finds only an instance whose runtime type is
				// exactly T.
				lPrevLoadedConfigurationObject = ConfigRootObject<T>.mConfigCache[typeof(T)];
			}

			String lConfigKey;
			if(lPrevLoadedConfigurationObject != null)
			{
				lConfigKey = ((ConfigRootObject<T>)lPrevLoadedConfigurationObject).getConfigKey();
			}
			else
			{
				lConfigKey = getConfigKey_static();
			}

			ConfigRootObject<T> lConfigurationObject = (ConfigRootObject<T>)ConfigurationManager.getInstance().getConfiguration(lConfigKey);
			
			// The cached instance was read before getConfiguration ran. A returned object other
			// than that instance gets OnLoaded; the same cached object does not.
			if(lPrevLoadedConfigurationObject != (object)lConfigurationObject)
			{
				lConfigurationObject.OnLoaded();
			}

			return lConfigurationObject as T;
		}

		public static void unWatch(object pWatchCookie)
		{
			ConfigurationManager.getInstance().unWatchConfiguration(pWatchCookie);
		}

		/// <summary>
		/// Takes the key from the static cConfigKey field, even if an instance overrides
		/// getConfigKey. The returned cookie is what unWatch takes.
		/// </summary>
		public static object watch(IConfigurationChangedWatcher pWatcher)
		{
			String lConfigKey = getConfigKey_static();

			return ConfigurationManager.getInstance().watchConfiguration(lConfigKey, pWatcher);
		}

		/// <summary>
		/// Clears the manager's cached section for the key, then delegates to load.
		/// </summary>
		public static T reload()
		{
			String lConfigKey = getConfigKey_static();
			ConfigurationManager.getInstance().clearSingletonSectionCache(lConfigKey);

			return load();
		}
    }
}
