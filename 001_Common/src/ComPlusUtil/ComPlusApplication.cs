/*
 * Wraps one COM+ application entry from the COM Admin catalog so its activation mode can be read
 * and changed. FindApplication loads the "Applications" collection, matches each entry's key
 * against the given GUID, and keeps both the entry and the collection it came from. A write to
 * Activation only changes the entry in memory, so Update must follow to persist it through the
 * collection.
 */
using System;

namespace Common.ComPlusUtil
{
    public class ComPlusApplication
    {
        #region Constructors

        /// <summary>
        /// Private, so instances come only from FindApplication, which pairs each entry with the
        /// collection it was read from.
        /// </summary>
        private ComPlusApplication(COMAdmin.COMAdminCatalogObject pCatAppObj, COMAdmin.COMAdminCatalogCollection pCatAppCol)
        {
            mCatAppObj = pCatAppObj;
            mCatAppCol = pCatAppCol;
        }

        #endregion

        #region Methods

        public static ComPlusApplication FindApplication(string pAppId)
        {
            COMAdmin.COMAdminCatalogClass oCat = new COMAdmin.COMAdminCatalogClass();
            COMAdmin.COMAdminCatalogCollection oAppCat = null;

            oAppCat = (COMAdmin.COMAdminCatalogCollection)oCat.GetCollection("Applications");
            oAppCat.Populate();

            // Parsed Guid values are compared instead of strings, so letter case does not affect
            // the match; a malformed pAppId throws here before any search.
            Guid gInputAppId = new Guid(pAppId);
            foreach (COMAdmin.COMAdminCatalogObject oAppObj in oAppCat)
            {
                string sCid = (string)oAppObj.Key;
                Guid gCatGuid = new Guid(sCid);
                if (gCatGuid.Equals(gInputAppId))
                {
                    ComPlusApplication plusApp = new ComPlusApplication(oAppObj, oAppCat);
                    return plusApp;
                }
            }
            // Null when no entry matches, so callers must check the result.
            return null;
        }

        public ActivationEnum Activation
        {
            get
            {
                object oActivation = mCatAppObj.get_Value("Activation");
                // Equals(0) matches only a boxed int, so a stored value of any other numeric type
                // is reported as eUndefined.
                if (oActivation.Equals(0))
                {
                    return ActivationEnum.eInproc;
                }
                else if (oActivation.Equals(1))
                {
                    return ActivationEnum.eLocal;
                }
                else
                {
                    return ActivationEnum.eUndefined;
                }
            }

            set
            {
                switch (value)
                {
                    case ActivationEnum.eUndefined:
                        // eUndefined writes nothing and leaves the stored value as it was.
                        return;

                    case ActivationEnum.eInproc:
                        mCatAppObj.set_Value("Activation", 0);
                        break;

                    case ActivationEnum.eLocal:
                        mCatAppObj.set_Value("Activation", 1);
                        break;
                }
            }
        }

        public void Update()
        {
            // Saves every pending change in the shared collection, not only this entry's.
            mCatAppCol.SaveChanges();
        }

        #endregion

        #region Types

        public enum ActivationEnum : int
        {
            eUndefined,
            eInproc,
            eLocal
        }

        #endregion

        #region Members

        COMAdmin.COMAdminCatalogObject mCatAppObj;
        COMAdmin.COMAdminCatalogCollection mCatAppCol;
        #endregion
    }
}
