// Stand-in for the COM+ admin catalog's interop types (namespace COMAdmin): only the members that
// Common.ComPlusUtil calls. One in-memory catalog per process: the "Applications" collection, keyed
// by "ID", and under each object the collections asked for by name ("Roles" keyed by "Name",
// "UsersInRole" keyed by "User"). A collection shows the saved state after Populate and saves its
// working copy with SaveChanges; services are recorded per application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace COMAdmin
{
    /// <summary>
    /// The catalog lives only in static memory of this process, shared by every instance and lost
    /// when the process ends. The COM+ catalog, by contrast, is kept by the system across
    /// processes.
    /// </summary>
    public class COMAdminCatalogClass
    {
        private static readonly Dictionary<string, List<Dictionary<string, object>>> sSaved = new Dictionary<string, List<Dictionary<string, object>>>();
        private static readonly Dictionary<Guid, string> sServices = new Dictionary<Guid, string>();

        internal static List<Dictionary<string, object>> Saved(string pPath)
        {
            List<Dictionary<string, object>> lObjects;
            if (!sSaved.TryGetValue(pPath, out lObjects))
            {
                lObjects = new List<Dictionary<string, object>>();
                sSaved[pPath] = lObjects;
            }
            return lObjects;
        }

        /// <summary>
        /// Replaces a collection's saved objects; the collections under an object that is gone go too.
        /// </summary>
        internal static void Save(string pPath, string pKeyProperty, List<Dictionary<string, object>> pObjects)
        {
            foreach (Dictionary<string, object> lOld in Saved(pPath))
            {
                if (!pObjects.Exists(o => Equals(o[pKeyProperty], lOld[pKeyProperty])))
                {
                    string lPrefix = pPath + "/" + lOld[pKeyProperty] + "/";
                    foreach (string lChild in new List<string>(sSaved.Keys).FindAll(k => k.StartsWith(lPrefix)))
                    {
                        sSaved.Remove(lChild);
                    }
                }
            }
            sSaved[pPath] = pObjects;
        }

        internal static object SyncRoot
        {
            get { return sSaved; }
        }

        public object GetCollection(string bstrCollName)
        {
            return new COMAdminCatalogCollection(bstrCollName);
        }

        /// <summary>
        /// Nothing runs in this stand-in, so there is nothing to shut down.
        /// </summary>
        public void ShutdownApplication(string bstrApplIdOrName)
        {
        }

        /// <summary>
        /// Only records the service name for the application's ID, and the ID must be GUID text,
        /// since a name throws FormatException. The COM+ catalog accepts an ID or a name and
        /// installs a Windows service. Here the start type, account and password are ignored.
        /// </summary>
        public void CreateServiceForApplication(string bstrApplicationIDOrName, string bstrServiceName, string bstrStartType,
            string bstrErrorControl, string bstrDependencies, string bstrRunAs, string bstrPassword, bool bDesktopOk)
        {
            Guid lAppId = new Guid(bstrApplicationIDOrName);
            lock (SyncRoot)
            {
                if (!Saved("Applications").Exists(a => new Guid((string)a["ID"]) == lAppId))
                {
                    throw new COMException("The application " + bstrApplicationIDOrName + " is not in the catalog");
                }
                sServices[lAppId] = bstrServiceName;
            }
        }

        /// <summary>
        /// Forgets the recorded name; no Windows service is removed.
        /// </summary>
        public void DeleteServiceForApplication(string bstrApplicationIDOrName)
        {
            lock (SyncRoot)
            {
                if (!sServices.Remove(new Guid(bstrApplicationIDOrName)))
                {
                    throw new COMException("No service is installed for " + bstrApplicationIDOrName);
                }
            }
        }
    }

    public class COMAdminCatalogCollection : IEnumerable
    {
        private readonly string mPath;
        private readonly string mKeyProperty;
        private List<COMAdminCatalogObject> mObjects = new List<COMAdminCatalogObject>();

        internal COMAdminCatalogCollection(string pPath)
        {
            mPath = pPath;
            string lName = pPath.Substring(pPath.LastIndexOf('/') + 1);
            mKeyProperty = lName == "Applications" ? "ID" : lName == "UsersInRole" ? "User" : "Name";
        }

        public void Populate()
        {
            lock (COMAdminCatalogClass.SyncRoot)
            {
                mObjects = COMAdminCatalogClass.Saved(mPath).ConvertAll(p => new COMAdminCatalogObject(mKeyProperty, new Dictionary<string, object>(p)));
            }
        }

        public object GetCollection(string bstrCollName, object varObjectKey)
        {
            return new COMAdminCatalogCollection(mPath + "/" + varObjectKey + "/" + bstrCollName);
        }

        /// <summary>
        /// A new application gets a fresh ID.
        /// </summary>
        public object Add()
        {
            COMAdminCatalogObject lObject = new COMAdminCatalogObject(mKeyProperty, new Dictionary<string, object>());
            if (mKeyProperty == "ID")
            {
                lObject.set_Value("ID", Guid.NewGuid().ToString("B"));
            }
            mObjects.Add(lObject);
            return lObject;
        }

        public void Remove(int lIndex)
        {
            mObjects.RemoveAt(lIndex);
        }

        public int SaveChanges()
        {
            lock (COMAdminCatalogClass.SyncRoot)
            {
                COMAdminCatalogClass.Save(mPath, mKeyProperty, mObjects.ConvertAll(o => new Dictionary<string, object>(o.Properties)));
            }
            return mObjects.Count;
        }

        public IEnumerator GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }
    }

    public class COMAdminCatalogObject
    {
        private readonly string mKeyProperty;
        internal readonly Dictionary<string, object> Properties;

        internal COMAdminCatalogObject(string pKeyProperty, Dictionary<string, object> pProperties)
        {
            mKeyProperty = pKeyProperty;
            Properties = pProperties;
        }

        public object Key
        {
            get { return get_Value(mKeyProperty); }
        }

        public object Name
        {
            get { return get_Value(mKeyProperty == "ID" ? "Name" : mKeyProperty); }
        }

        public object get_Value(string bstrPropName)
        {
            object lValue;
            Properties.TryGetValue(bstrPropName, out lValue);
            return lValue;
        }

        public void set_Value(string bstrPropName, object pVal)
        {
            Properties[bstrPropName] = pVal;
        }
    }
}
