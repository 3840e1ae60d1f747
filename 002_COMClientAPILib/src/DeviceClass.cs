/*
 * Wraps the COM class with this Guid; GetDoorSets is forwarded to the COM object and returns its
 * door sets as an untyped Array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMClientAPILib
{
    [ComImport]
    [Guid("DEC80F69-5C20-4083-8CC6-33F0E919131F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceClass : IDevice, Device
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array GetDoorSets();
    }
}
