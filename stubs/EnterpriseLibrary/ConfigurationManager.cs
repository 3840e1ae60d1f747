// Stand-in for Enterprise Library's configuration manager (Microsoft.Practices.EnterpriseLibrary.Configuration),
// which no registry here serves: only what Common.Configuration.ConfigurationManager calls. Each section is
// one XML file, <section>.config in the application's base directory, holding the section's object as
// XmlSerializer writes it together with its type name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Microsoft.Practices.EnterpriseLibrary.Configuration
{
    public delegate void ConfigurationChangedEventHandler(object sender, ConfigurationChangedEventArgs e);

    public class ConfigurationChangedEventArgs : EventArgs
    {
        private readonly string mSectionName;

        public ConfigurationChangedEventArgs(string pSectionName)
        {
            mSectionName = pSectionName;
        }

        public string SectionName
        {
            get { return mSectionName; }
        }
    }

    public static class ConfigurationManager
    {
        private static readonly Dictionary<string, object> sSectionCache = new Dictionary<string, object>();

        public static event ConfigurationChangedEventHandler ConfigurationChanged;

        private static string SectionFile(string pSectionName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pSectionName + ".config");
        }

        /// <summary>
        /// Reads the section's file once; later calls get the cached object until the cache is cleared.
        /// </summary>
        public static object GetConfiguration(string sectionName)
        {
            lock (sSectionCache)
            {
                object lSection;
                if (sSectionCache.TryGetValue(sectionName, out lSection))
                {
                    return lSection;
                }
                string lFile = SectionFile(sectionName);
                if (!File.Exists(lFile))
                {
                    throw new ConfigurationErrorsException(string.Format("The configuration section {0} was not found", sectionName), lFile, 0);
                }
                using (XmlReader lReader = XmlReader.Create(lFile))
                {
                    lReader.MoveToContent();
                    Type lType = Type.GetType(lReader.GetAttribute("type"), true);
                    lReader.ReadStartElement();
                    lReader.MoveToContent();
                    lSection = new XmlSerializer(lType).Deserialize(lReader);
                }
                sSectionCache[sectionName] = lSection;
                return lSection;
            }
        }

        /// <summary>
        /// Writes the section's file; the next read takes the object back from it. Watchers are told.
        /// </summary>
        public static void WriteConfiguration(string sectionName, object value)
        {
            lock (sSectionCache)
            {
                XmlWriterSettings lSettings = new XmlWriterSettings();
                lSettings.Indent = true;
                using (XmlWriter lWriter = XmlWriter.Create(SectionFile(sectionName), lSettings))
                {
                    lWriter.WriteStartElement("section");
                    lWriter.WriteAttributeString("type", value.GetType().AssemblyQualifiedName);
                    new XmlSerializer(value.GetType()).Serialize(lWriter, value);
                    lWriter.WriteEndElement();
                }
                sSectionCache.Remove(sectionName);
            }
            ConfigurationChangedEventHandler lHandler = ConfigurationChanged;
            if (lHandler != null)
            {
                lHandler(null, new ConfigurationChangedEventArgs(sectionName));
            }
        }

        public static void ClearSingletonSectionCache(string sectionName)
        {
            lock (sSectionCache)
            {
                sSectionCache.Remove(sectionName);
            }
        }
    }
}
