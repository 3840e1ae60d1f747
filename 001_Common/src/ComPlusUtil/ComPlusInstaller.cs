/*
 * Registers a COM+ application to run as a Windows service and then adjusts that service.
 * InstallAsService shuts the application down and drops any service already registered for it. It
 * then creates a demand-start service under the chosen account and, if asked, marks the
 * application RunForever and rebuilds a role with its users. Last, it opens the service control
 * manager to set the service's binary path, display name and description. DeleteService only logs
 * its failures, while InstallAsService logs and rethrows, and releases its native handles in a
 * finally block.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.Principal;
using System.Security;
using Common.Logging;

namespace Common.ComPlusUtil
{
    public class ComPlusInstaller
    {
        #region Structures

        /// <summary>
        /// Sequential layout matches the native structure, a single string pointer, so it can be
        /// passed by reference to ChangeServiceConfig2 at info level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_DESCRIPTION
        {
            public string lpDescription;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Every member is static, so no instance is ever needed.
        /// </summary>
        private ComPlusInstaller() { }

        #endregion

        #region Methods

        public static void DeleteService(string pAppId)
        {
            try
            {
                COMAdmin.COMAdminCatalogClass oCat = new COMAdmin.COMAdminCatalogClass();
                // Any exception is caught and only logged, so a caller gets no signal that
                // deletion failed.
                oCat.DeleteServiceForApplication(pAppId);
            }
            catch (Exception ex)
            {
                cLog.Error("Exception in DeleteService()", ex);
            }
        }

        public static bool ApplicationExists(string pAppId)
        {
            COMAdmin.COMAdminCatalogClass oCat = new COMAdmin.COMAdminCatalogClass();
            COMAdmin.COMAdminCatalogCollection oAppCat = null;

            oAppCat = (COMAdmin.COMAdminCatalogCollection)oCat.GetCollection("Applications");
            oAppCat.Populate();

            // A malformed pAppId throws FormatException here instead of returning false.
            Guid gInputAppId = new Guid(pAppId);
            foreach (COMAdmin.COMAdminCatalogObject oAppObj in oAppCat)
            {
                string sCid = (string)oAppObj.Key;
                Guid gCatGuid = new Guid(sCid);
                if (gCatGuid.Equals(gInputAppId))
                {
                    return true;
                }
            }
            return false;
        }

        public static void AssignRole(COMAdmin.COMAdminCatalogCollection pCatCol, 
            COMAdmin.COMAdminCatalogObject pCatObj, string pRoleName,
            string pRoleDescription, string[] pUsersInRole)
        {
            // Roles is a child collection opened by the application's key, so pCatCol must be the
            // collection that pCatObj was read from.
            object oRolesCol = pCatCol.GetCollection(
                "Roles",
                pCatObj.Key
                );
            if (oRolesCol != null)
            {
                COMAdmin.COMAdminCatalogCollection oRolesComCol
                    = (COMAdmin.COMAdminCatalogCollection)oRolesCol;
                oRolesComCol.Populate();
                // i tracks the enumeration position so that Remove can take the index of the
                // matching role.
                int i = 0;
                foreach (COMAdmin.COMAdminCatalogObject oAdminObj in oRolesComCol)
                {
                    if (oAdminObj.Name.Equals(pRoleName))
                    {
                        // A same-named role is deleted and saved first, so the role is rebuilt
                        // from scratch and loses any users it had. break stops enumerating the
                        // collection once it has been modified.
                        oRolesComCol.Remove(i);
                        oRolesComCol.SaveChanges();
                        break;
                    }
                    ++i;
                }

                COMAdmin.COMAdminCatalogObject oNewRoleObj
                    = (COMAdmin.COMAdminCatalogObject)oRolesComCol.Add();
                oNewRoleObj.set_Value("Name", pRoleName);
                oNewRoleObj.set_Value("Description", pRoleDescription);
                // Committing the new role here means it is saved before its UsersInRole child
                // collection is opened by the role's key.
                oRolesComCol.SaveChanges();

                oRolesCol = oRolesComCol.GetCollection(
                    "UsersInRole",
                    oNewRoleObj.Key);
                if (oRolesCol != null)
                {
                    COMAdmin.COMAdminCatalogCollection oUsersInRoleCol
                        = (COMAdmin.COMAdminCatalogCollection)oRolesCol;
                    oUsersInRoleCol.Populate();
                    // Each name becomes a new entry with no check for duplicates, and a null
                    // pUsersInRole throws here.
                    foreach (string sUser in pUsersInRole)
                    {
                        COMAdmin.COMAdminCatalogObject oNewUserObj
                            = (COMAdmin.COMAdminCatalogObject)oUsersInRoleCol.Add();
                        oNewUserObj.set_Value("User", sUser);
                    }
                    // A single save commits all the added users together.
                    oUsersInRoleCol.SaveChanges();
                }
            }
        }

        public static void InstallAsService
            (string pAppId, string pServiceName, string pDisplayName, string pDescription,
            Assembly pExecutableAssembly, ServiceAccount pAccount, string pUserName,
            string pPassword, bool pLeaveRunningWhenIdle, string pRoleName, string pRoleDescription,
            string[] pUsersWithAccess)
        {
            IntPtr scman = IntPtr.Zero;
            IntPtr hService = IntPtr.Zero;
            IntPtr hSCM = IntPtr.Zero;
            IntPtr hLock = IntPtr.Zero;

            SERVICE_DESCRIPTION oDesc;
            string sPath;
            bool bRetVal;

            try
            {
                COMAdmin.COMAdminCatalogClass oCat = new COMAdmin.COMAdminCatalogClass();
                // Running instances of the application are stopped before its service registration
                // is replaced.
                oCat.ShutdownApplication(pAppId);

                DeleteService(pAppId);

                // Maps ServiceAccount to the account name passed to CreateServiceForApplication.
                // For User, pUserName is used exactly as given, together with pPassword.
                string sAccount = ".\\LocalSystem";
                switch (pAccount)
                {
                    case ServiceAccount.LocalSystem:
                        sAccount = ".\\LocalSystem";
                        break;

                    case ServiceAccount.LocalService:
                        sAccount = "NT AUTHORITY\\LocalService";
                        break;

                    case ServiceAccount.NetworkService:
                        sAccount = "NT AUTHORITY\\NetworkService";
                        break;

                    case ServiceAccount.User:
                        sAccount = pUserName;
                        break;
                }

                COMAdmin.COMAdminCatalogCollection oAppCat = null;
                COMAdmin.COMAdminCatalogObject oAppInCollection = null;

                Guid gInputAppId = new Guid(pAppId);

                oAppCat = (COMAdmin.COMAdminCatalogCollection)oCat.GetCollection("Applications");
                oAppCat.Populate();

                // Finds the catalog entry needed for the RunForever and role steps. If nothing
                // matches, oAppInCollection stays null and both steps are skipped.
                foreach (COMAdmin.COMAdminCatalogObject oAppObj in oAppCat)
                {
                    string sCid = (string)oAppObj.Key;
                    Guid gCatGuid = new Guid(sCid);
                    if (gCatGuid.Equals(gInputAppId))
                    {
                        oAppInCollection = (COMAdmin.COMAdminCatalogObject)oAppObj;
                        break;
                    }
                }

                // Creates the service with demand start and normal error control, running under
                // sAccount.
                oCat.CreateServiceForApplication(
                    pAppId, 
                    pServiceName, 
                    "SERVICE_DEMAND_START",
                    "SERVICE_ERROR_NORMAL", 
                    "", 
                    sAccount, 
                    pPassword,
                    false
                    );

                if (pLeaveRunningWhenIdle && oAppInCollection != null)
                {
                    // RunForever keeps the application's process alive while idle. It is saved
                    // through the collection because that is where catalog changes are committed.
                    oAppInCollection.set_Value("RunForever", true);
                    oAppCat.SaveChanges();
                }

                // Roles are assigned only when pRoleName is non-null and non-empty.
                if (pRoleName != null && pRoleName.Length > 0)
                {
                    if (oAppCat == null)
                    {
                        oAppCat = (COMAdmin.COMAdminCatalogCollection)oCat.GetCollection("Applications");
                        oAppCat.Populate();
                    }
                    if (oAppInCollection == null)
                    {
                        gInputAppId = new Guid(pAppId);
                        foreach (COMAdmin.COMAdminCatalogObject oAppObj in oAppCat)
                        {
                            string sCid = (string)oAppObj.Key;
                            Guid gCatGuid = new Guid(sCid);
                            if (gCatGuid.Equals(gInputAppId))
                            {
                                oAppInCollection = (COMAdmin.COMAdminCatalogObject)oAppObj;
                                break;
                            }
                        }
                    }
                    // If there is no matching application entry, the role step is skipped without
                    // any error.
                    if (oAppCat != null && oAppInCollection != null)
                    {
                        AssignRole(oAppCat, oAppInCollection, pRoleName,
                            pRoleDescription, pUsersWithAccess);
                    }
                }

                // Once COM+ has created the service, the service control manager is opened with
                // full access so the values COM+ wrote can be changed.
                scman = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);

                // A zero handle means failure. The method then returns without throwing and leaves
                // the service exactly as COM+ created it.
                if (scman.ToInt64() <= 0)
                {
                    return;
                }

                hLock = LockServiceDatabase(scman);

                // If the database lock cannot be taken, the method likewise returns silently
                // without changing the service.
                if (hLock.ToInt64() <= 0)
                {
                    return;
                }

                // The result is not checked here. If the open fails, ChangeServiceConfig returns
                // false and the COMException below is thrown.
                hService = OpenService(scman, pServiceName, SERVICE_CHANGE_CONFIG);

                // With no assembly given, the path is the location of the assembly that called
                // InstallAsService.
                if (pExecutableAssembly == null)
                {
                    sPath = Assembly.GetCallingAssembly().Location;
                }
                else
                {
                    sPath = pExecutableAssembly.Location;
                }

                // SERVICE_NO_CHANGE keeps the type, start type and error control, and the nulls
                // leave the group, dependencies, account and password untouched. Only the binary
                // path and display name change.
                bRetVal = ChangeServiceConfig(
                    hService, 
                    SERVICE_NO_CHANGE, 
                    SERVICE_NO_CHANGE, 
                    SERVICE_NO_CHANGE, 
                    sPath,
                    null, 
                    IntPtr.Zero, 
                    null, 
                    null, 
                    null, 
                    pDisplayName
                    );

                if (!bRetVal)
                {
                    // SetLastError on the import lets GetHRForLastWin32Error turn the Win32 error
                    // into the exception's HRESULT.
                    throw new System.Runtime.InteropServices.COMException(
                        "Error calling ChangeServiceConfig()",
                        System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error()
                        );
                }

                oDesc = new SERVICE_DESCRIPTION();
                oDesc.lpDescription = pDescription;
                // Info level 1 is SERVICE_CONFIG_DESCRIPTION, the level at which the struct's
                // single string is read.
                bRetVal = ChangeServiceDescription(hService, 1, ref oDesc);

                if (!bRetVal)
                {
                    throw new System.Runtime.InteropServices.COMException(
                        "Error calling ChangeServiceDescription()",
                        System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error()
                        );
                }
            }
            catch (Exception ex)
            {
                cLog.Error("Exception in InstallAsService()", ex);
                // The exception is logged and then rethrown, so callers still see the failure.
                throw;
            }
            finally
            {
                if (scman != IntPtr.Zero)
                {
                    // The lock is released before the manager handle it was taken on is closed.
                    if (hLock != IntPtr.Zero)
                    {
                        UnlockServiceDatabase(hLock);
                        hLock = IntPtr.Zero;
                    }

                    CloseServiceHandle(scman);
                    scman = IntPtr.Zero;
                }

                if (hService != IntPtr.Zero)
                {
                    CloseServiceHandle(hService);
                    hService = IntPtr.Zero;
                }

                if (hSCM != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(hSCM);
                    hSCM = IntPtr.Zero;
                }
            }
        }

        #endregion

        #region External Methods

        /// <summary>
        /// These imports lack SetLastError, so their failures are detected only by a zero handle.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern IntPtr OpenSCManager
            (string lpMachineName, string lpDatabaseName, int dwDesiredAccess);

        [DllImport("advapi32.dll")]
        private static extern IntPtr OpenService(IntPtr hSCManager,
                                                        string lpServiceName,
                                                        int dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ChangeServiceConfig(IntPtr hService,
                                                              UInt32 dwServiceType,
                                                              UInt32 dwStartType,
                                                              UInt32 dwErrorControl,
                                                              string lpBinaryPathName,
                                                              string lpLoadOrderGroup,
                                                              IntPtr lpdwTagId,
                                                              string lpDependencies,
                                                              string lpServiceStartName,
                                                              string lpPassword,
                                                              string lpDisplayName);

        [DllImport("advapi32.dll")]
        private static extern IntPtr LockServiceDatabase(IntPtr hSCManager);

        [DllImport("advapi32.dll")]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("advapi32.dll")]
        private static extern bool UnlockServiceDatabase(IntPtr hSCManager);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2", SetLastError = true)]
        public static extern bool ChangeServiceDescription(IntPtr hService,
                                                                 int dwInfoLevel,
                                                                 [MarshalAs(UnmanagedType.Struct)]ref SERVICE_DESCRIPTION lpInfo);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hndl);

        #endregion

        #region Constants

        /// <summary>
        /// Named Win32 access masks used when opening the service control manager and the service.
        /// </summary>
        private const int SC_MANAGER_ALL_ACCESS = 983103;
        private const int SERVICE_ALL_ACCESS = 983551;
        private const int SERVICE_CONFIG_DESCRIPTION = 1;
        private const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;
        /// <summary>
        /// All bits set as a uint is the Win32 marker meaning "keep the current value".
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xffffffff;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int SERVICE_CHANGE_CONFIG = 2;

        public const int ERROR_SERVICE_EXISTS = 1073;

        #endregion

        /// <summary>
        /// Shared by DeleteService and InstallAsService to record their exceptions.
        /// </summary>
        private static readonly ILog cLog = LogFactory.GetLogger(typeof(ComPlusInstaller));
    }
}
