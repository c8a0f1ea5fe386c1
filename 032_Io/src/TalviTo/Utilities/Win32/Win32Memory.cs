using System;
using System.Runtime.InteropServices;

namespace TalviTo.Utilities.Win32
{
    // Memory figures of this machine and process (bytes), as GlobalMemoryStatusEx gives them.
    public class MemoryStatus
    {
        public ulong PhysicalTotal;
        public ulong PhysicalAvailable;
        public ulong PageFileTotal;
        public ulong PageFileAvailable;
        public ulong VirtualTotal;
        public ulong VirtualAvailable;
    }

    public static class Win32Memory
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order and at the offsets of the native
        /// MEMORYSTATUSEX the call fills in. Reordering, dropping or retyping a field changes the
        /// size and shifts every value after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        public static MemoryStatus CheckMemoryStatus()
        {
            MEMORYSTATUSEX m = new MEMORYSTATUSEX();
            // GlobalMemoryStatusEx reads dwLength before it writes anything and fails when it is
            // not the size of the struct, so this must be set on every call.
            m.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            // SetLastError = true on the import is what makes GetLastWin32Error return the code of
            // this failed call.
            if (!GlobalMemoryStatusEx(ref m))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            // dwMemoryLoad and ullAvailExtendedVirtual are filled in by the call but are not
            // passed on to MemoryStatus.
            return new MemoryStatus
            {
                PhysicalTotal = m.ullTotalPhys, PhysicalAvailable = m.ullAvailPhys,
                PageFileTotal = m.ullTotalPageFile, PageFileAvailable = m.ullAvailPageFile,
                VirtualTotal = m.ullTotalVirtual, VirtualAvailable = m.ullAvailVirtual
            };
        }
    }
}
