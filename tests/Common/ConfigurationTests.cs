/*
 * Covers the configuration readers and ConfigRootObject. The app settings manager and block read
 * typed values from the appSettings keys Flag, Count, Period, Mode, Empty and Broken. The manager
 * throws for a missing key without a default, while the block falls back to a default, false or
 * zero. ConfigRootObject saves to a file named after its config key in the application's base
 * folder, notifies watchers on save, and caches the loaded object until reload.
 */
using System;
using System.IO;
using Common.Configuration;
using Common.Configuration.Internal;
using Xunit;

namespace Tests.Common
{
    public class ConfigurationTests
    {
        public enum Mode { Fast, Full }

        [Fact]
        public void AppSettingsManagerReadsTypedValues()
        {
            AppSettingsConfigurationMgr lMgr = new AppSettingsConfigurationMgr();
            Assert.True(lMgr.GetBool("Flag"));
            Assert.Equal(42, lMgr.GetInt("Count"));
            Assert.Equal(TimeSpan.FromSeconds(90), lMgr.GetTimeSpan("Period"));
            Assert.Equal(Mode.Full, lMgr.GetEnum<Mode>("Mode"));
            Assert.Equal(7, lMgr.GetInt("Missing", 7));
            Assert.Equal(Mode.Fast, lMgr.GetEnum("Missing", Mode.Fast));
            // An empty value is returned as it is; the default is used only when the key is
            // missing.
            Assert.Equal("", lMgr.GetString("Empty", "default"));
            Assert.Equal("default", lMgr.GetString("Missing", "default"));
            Assert.Throws<ArgumentException>(() => lMgr.GetBool("Missing"));
            // A value that cannot be parsed throws FormatException even when a default is given.
            Assert.Throws<FormatException>(() => lMgr.GetInt("Broken", 3));
        }

        [Fact]
        public void AppSettingsBlockTrimsAndFallsBack()
        {
            IConfigurationBlock lBlock = new AppSettingsConfigurationBlock();
            Assert.Equal("42", lBlock.Get("Count"));
            Assert.Throws<ArgumentException>(() => lBlock.Get(""));
            Assert.Throws<ArgumentException>(() => lBlock.Get("Missing"));
            Assert.True(lBlock.GetBool("Flag"));
            // The block instead turns an unparsable value into false or the given default, and a
            // missing int into 0.
            Assert.False(lBlock.GetBool("Broken"));
            Assert.True(lBlock.GetBool("Broken", true));
            Assert.True(lBlock.GetBool("Missing", true));
            Assert.Equal(42, lBlock.GetInt("Count"));
            Assert.Equal(5, lBlock.GetInt("Broken", 5));
            Assert.Equal(0, lBlock.GetInt("Missing"));
        }

        public class Settings : ConfigRootObject<Settings>
        {
            /// <summary>
            /// The key names both the section reported to watchers and the file the settings are
            /// saved in.
            /// </summary>
            private static string cConfigKey = "ConfigurationTests.Settings";
            public static int sLoaded;
            public string Name;
            protected override string getConfigKey() { return cConfigKey; }
            /// <summary>
            /// Counts loads, so the test can check that the file is read only once until reload.
            /// </summary>
            protected override void OnLoaded() { sLoaded++; }
        }

        private class Watcher : IConfigurationChangedWatcher
        {
            public string mChanged;
            public object mCookie;
            public void onChanged(string pSectionName)
            {
                mChanged = pSectionName;
                // Unwatching from inside the callback shows that a watcher can remove itself while
                // being notified.
                if (mCookie != null) Settings.unWatch(mCookie);
            }
        }

        [Fact]
        public void ConfigRootObjectSavesLoadsWatchesAndReloads()
        {
            Watcher lWatcher = new Watcher();
            object lCookie = Settings.watch(lWatcher);
            Watcher lOnce = new Watcher();
            lOnce.mCookie = Settings.watch(lOnce);
            // save notifies every watcher with the config key as the section name.
            new Settings { Name = "first" }.save();
            Assert.Equal("ConfigurationTests.Settings", lWatcher.mChanged);
            Assert.Equal("ConfigurationTests.Settings", lOnce.mChanged);

            int lLoadedBefore = Settings.sLoaded;
            Settings lLoaded = Settings.load();
            Assert.Equal("first", lLoaded.Name);
            // A second load returns the same cached instance without calling OnLoaded again.
            Assert.Same(lLoaded, Settings.load());
            Assert.Equal(lLoadedBefore + 1, Settings.sLoaded);

            Settings.unWatch(lCookie);
            lWatcher.mChanged = lOnce.mChanged = null;
            string lFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigurationTests.Settings.config");
            // Edits the saved file directly: load keeps the cached "first" value, while reload
            // reads the file again.
            File.WriteAllText(lFile, File.ReadAllText(lFile).Replace(">first<", ">edited<"));
            Assert.Equal("first", Settings.load().Name);
            Assert.Equal("edited", Settings.reload().Name);
            new Settings { Name = "second" }.save();
            // Neither watcher hears the second save; one was unwatched by its cookie and the other
            // removed itself.
            Assert.Null(lWatcher.mChanged);
            Assert.Null(lOnce.mChanged);
        }

        [Fact]
        public void ConfigurationConverterPassesOnlyItsOwnSection()
        {
            ConfigurationSection lSection = new ConfigurationSection();
            // The converter passes its own ConfigurationSection through unchanged both ways, makes
            // a new one for null, and throws for other section types.
            Assert.Same(lSection, ConfigurationConverter.FromNetConfiguration(lSection, "s"));
            Assert.Same(lSection, ConfigurationConverter.ToNetConfiguration(lSection));
            Assert.NotNull(ConfigurationConverter.FromNetConfiguration(null, "s"));
            Assert.Throws<Exception>(() => ConfigurationConverter.FromNetConfiguration(new System.Configuration.AppSettingsSection(), "s"));
        }
    }
}
