/*
 * Adds and removes the registry entries that let a Windows Forms control, already known to COM
 * under its type GUID, act as an ActiveX control. Register writes Control, MiscStatus, TypeLib and
 * Version subkeys under the class's CLSID key in HKEY_CLASSES_ROOT, and Unregister deletes that
 * CLSID key. Both check that the type derives from Control, print any failure to the console and
 * rethrow it.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
namespace ActiveXControl
{
  public static class ActiveXControlRegistration
  {
    public static void Register(Type t)
    {
      try
      {
        if (t == null) throw new ArgumentNullException("t");
        if (!typeof(Control).IsAssignableFrom(t))
          throw new ArgumentException(string.Format("Type {0} does not derive from {1}", t, typeof(Control)));

        // The "B" format puts the GUID in braces, which is the form COM uses for CLSID key names.
        string clsidKeyName = @"CLSID\" + t.GUID.ToString("B");
        // The key is opened for writing, not created, so the CLSID entry must already exist before
        // this runs.
        using (RegistryKey clsidKey = Registry.ClassesRoot.OpenSubKey(clsidKeyName, true))
        {
          // The Control subkey is left empty; its presence alone marks the class as an ActiveX
          // control.
          using (RegistryKey regKey = clsidKey.CreateSubKey("Control")) { }
          using (RegistryKey regKey = clsidKey.CreateSubKey("MiscStatus"))
          {
            regKey.SetValue("", @"131473", RegistryValueKind.String);
          }
          using (RegistryKey regKey = clsidKey.CreateSubKey("TypeLib"))
          {
            Guid libId = Marshal.GetTypeLibGuidForAssembly(t.Assembly);
            regKey.SetValue("", libId.ToString("B"), RegistryValueKind.String);
          }
          using (RegistryKey regKey = clsidKey.CreateSubKey("Version"))
          {
            int maj;
            int min;

            Marshal.GetTypeLibVersionForAssembly(t.Assembly, out maj, out min);
            regKey.SetValue("", string.Format("{0}.{1}", maj, min));
            string.Format("{0}.{1}", maj, min);
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("ActiveXControl Registration failed for type {0}: {1}", t, ex);
        throw ex;
      }
    }
    
    public static void Unregister(Type t)
    {
      try
      {
        if (t == null) throw new ArgumentNullException("t");
        if (!typeof(Control).IsAssignableFrom(t))
          throw new ArgumentException(string.Format("Type {0} does not derive from {1}", t, typeof(Control)));

        string clsidKeyName = @"CLSID\" + t.GUID.ToString("B");
        // Removes the CLSID key together with every subkey under it, not only the subkeys Register
        // wrote.
        Registry.ClassesRoot.DeleteSubKeyTree(clsidKeyName);
      }
      catch (Exception ex)
      {
        Console.WriteLine("ActiveXControl Unregister failed for type {0}: {1}", t, ex);
        throw ex;
      }
    }
  }
}
