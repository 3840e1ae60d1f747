/*
 * Sequential layout keeps the fields in declared order so the native call fills them where the
 * Win32 structure has them.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.Threading
{
    /// <summary>
    /// The Win32 SYSTEM_INFO layout that Util.GetSystemInfo fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_INFO
    {
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        /// <summary>
        /// IntPtr makes these fields pointer-sized, so the layout fits both 32-bit and 64-bit
        /// processes.
        /// </summary>
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }
}
