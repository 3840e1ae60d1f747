/*
 * Exercises the COM+ helpers against the COMAdmin catalog. The tests find and update applications
 * by id, replace roles, install an application as a service, run a custom surrogate until it logs
 * shutdown, and remove an ActiveX control's registry tree. Each test makes its own application
 * through AddApplication, so no two tests share a catalog entry. The service test points
 * SCM_STUB_DIR at a fresh folder and reads the service settings back from a file named after the
 * service.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using ActiveXControl;
using Common.ComPlusUtil;
using log4net.Appender;
using log4net.Core;
using Microsoft.Win32;
using Xunit;

namespace Tests.Common
{
    public class ComPlusTests
    {
        // Adds an application to the catalog the way an administration tool does.
        private static string AddApplication(string pName)
        {
            COMAdmin.COMAdminCatalogCollection lApps = (COMAdmin.COMAdminCatalogCollection)new COMAdmin.COMAdminCatalogClass().GetCollection("Applications");
            lApps.Populate();
            COMAdmin.COMAdminCatalogObject lApp = (COMAdmin.COMAdminCatalogObject)lApps.Add();
            lApp.set_Value("Name", pName);
            // Activation 1 is what the first test reads back as eLocal. The application's
            // generated key is returned as its id.
            lApp.set_Value("Activation", 1);
            lApps.SaveChanges();
            return (string)lApp.Key;
        }

        [Fact]
        public void ApplicationsAreFoundAndUpdated()
        {
            string lId = AddApplication("Finder");
            // The id is passed without braces and upper-cased, and later as returned, so
            // FindApplication matches both forms.
            ComPlusApplication lApp = ComPlusApplication.FindApplication(lId.Trim('{', '}').ToUpperInvariant());
            Assert.Equal(ComPlusApplication.ActivationEnum.eLocal, lApp.Activation);
            lApp.Activation = ComPlusApplication.ActivationEnum.eInproc;
            lApp.Update();
            Assert.Equal(ComPlusApplication.ActivationEnum.eInproc, ComPlusApplication.FindApplication(lId).Activation);
            // An unknown id gives null from FindApplication and false from ApplicationExists
            // instead of an exception.
            Assert.Null(ComPlusApplication.FindApplication(Guid.NewGuid().ToString()));
            Assert.True(ComPlusInstaller.ApplicationExists(lId));
            Assert.False(ComPlusInstaller.ApplicationExists(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void AssignRoleReplacesARoleOfTheSameName()
        {
            string lId = AddApplication("Roles");
            COMAdmin.COMAdminCatalogCollection lApps = (COMAdmin.COMAdminCatalogCollection)new COMAdmin.COMAdminCatalogClass().GetCollection("Applications");
            lApps.Populate();
            COMAdmin.COMAdminCatalogObject lApp = lApps.Cast<COMAdmin.COMAdminCatalogObject>().Single(a => (string)a.Key == lId);
            ComPlusInstaller.AssignRole(lApps, lApp, "Operators", "first", new[] { "alice" });
            // The second call uses the same role name, so the role collection ends with a single
            // role whose description and users come from that call only.
            ComPlusInstaller.AssignRole(lApps, lApp, "Operators", "second", new[] { "bob", "carol" });

            COMAdmin.COMAdminCatalogCollection lRoles = (COMAdmin.COMAdminCatalogCollection)lApps.GetCollection("Roles", lId);
            lRoles.Populate();
            COMAdmin.COMAdminCatalogObject lRole = lRoles.Cast<COMAdmin.COMAdminCatalogObject>().Single();
            Assert.Equal("second", lRole.get_Value("Description"));
            COMAdmin.COMAdminCatalogCollection lUsers = (COMAdmin.COMAdminCatalogCollection)lRoles.GetCollection("UsersInRole", lRole.Key);
            lUsers.Populate();
            Assert.Equal(new[] { "bob", "carol" }, lUsers.Cast<COMAdmin.COMAdminCatalogObject>().Select(u => (string)u.get_Value("User")));
        }

        [Fact]
        public void InstallAsServiceConfiguresTheServiceAndTheApplication()
        {
            string lDir = Path.Combine(Path.GetTempPath(), "Scm" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lDir);
            // The variable must be set before InstallAsService runs, because the service settings
            // are written to this folder.
            Environment.SetEnvironmentVariable("SCM_STUB_DIR", lDir);
            string lId = AddApplication("Service");
            ComPlusInstaller.InstallAsService(lId, "TestSvc", "Test Service", "Runs the tests", typeof(ComPlusTests).Assembly,
                ServiceAccount.LocalService, null, null, true, "Users", "May call", new[] { "dave" });

            // InstallAsService sets the application's RunForever property to true.
            Assert.Equal(true, ComPlusApplication_Value(lId, "RunForever"));
            string[] lLines = File.ReadAllLines(Path.Combine(lDir, "TestSvc.service"));
            // The file holds one key=value line per setting, in this order: binary path from the
            // given assembly's location, display name, description.
            Assert.Equal("BinaryPathName=" + typeof(ComPlusTests).Assembly.Location, lLines[0]);
            Assert.Equal("DisplayName=Test Service", lLines[1]);
            Assert.Equal("Description=Runs the tests", lLines[2]);
            Directory.Delete(lDir, true);

            // An id with no application behind it makes InstallAsService throw COMException.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => ComPlusInstaller.InstallAsService(Guid.NewGuid().ToString(), "None", "", "",
                null, ServiceAccount.LocalSystem, null, null, false, null, null, null));
        }

        private static object ComPlusApplication_Value(string pId, string pProperty)
        {
            COMAdmin.COMAdminCatalogCollection lApps = (COMAdmin.COMAdminCatalogCollection)new COMAdmin.COMAdminCatalogClass().GetCollection("Applications");
            lApps.Populate();
            return lApps.Cast<COMAdmin.COMAdminCatalogObject>().Single(a => (string)a.Key == pId).get_Value(pProperty);
        }

        [Fact]
        public void CustomSurrogateRegistersUntilUnregistered()
        {
            // LogCapture.Start returns a memory appender that collects log4net messages, which is
            // how the shutdown is observed.
            MemoryAppender lAppender = LogCapture.Start();
            CustomSurrogate lSurrogate = new CustomSurrogate();
            lSurrogate.Register(Guid.NewGuid().ToString());
            Assert.False(lSurrogate.IsUnregistered());
            // The pause gives the registered surrogate time to start before Unregister is called.
            Thread.Sleep(200);
            lSurrogate.Unregister(null);
            // Shutdown is logged later on another path, so the test polls up to 50 times at 100
            // ms, about five seconds, for the message.
            for (int i = 0; i < 50 && !lAppender.Messages(Level.Info).Contains("COM+ Subsystem shutdown"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("COM+ Subsystem shutdown", lAppender.Messages(Level.Info));
            // At least two exit messages are expected once the surrogate has shut down.
            Assert.True(lAppender.Messages(Level.Info).Count(m => m == "COM+ CoRegisterSurrogateEx() has exited") >= 2);
        }

        /// <summary>
        /// A fixed Guid gives the control a known CLSID key for the test to create and check.
        /// </summary>
        [System.Runtime.InteropServices.Guid("3B0F6A43-7C56-4A57-9A0E-5D1B2C8E7F10")]
        public class Gauge : Control { }

        [Fact]
        public void ActiveXControlRegistrationRemovesTheClassTree()
        {
            string lKeyName = @"CLSID\" + typeof(Gauge).GUID.ToString("B");
            using (RegistryKey lKey = Registry.ClassesRoot.CreateSubKey(lKeyName))
            {
                // Subkeys are added so that Unregister must delete the class key together with its
                // children.
                lKey.CreateSubKey("InprocServer32").SetValue("", "mscoree.dll");
                lKey.CreateSubKey("Control");
            }
            ActiveXControlRegistration.Unregister(typeof(Gauge));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(lKeyName));
            Assert.Throws<ArgumentNullException>(() => ActiveXControlRegistration.Register(null));
            // A type that is not a control, such as string, is rejected with ArgumentException by
            // both Register and Unregister.
            Assert.Throws<ArgumentException>(() => ActiveXControlRegistration.Register(typeof(string)));
            Assert.Throws<ArgumentException>(() => ActiveXControlRegistration.Unregister(typeof(string)));
        }
    }
}
