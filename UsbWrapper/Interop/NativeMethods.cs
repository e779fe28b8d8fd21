/*
 * Declares the native entry points used by the program: the Win32 functions for named file
 * mappings, handle closing, last-error lookup and window search, and the Libad4 functions that
 * open, query, drive and close devices by integer handle. The Libad4 imports use the C calling
 * convention, and the device name is passed as an ANSI string. ProductInfo is the layout filled in
 * by ad_get_product_info.
 */
namespace Interop
{
    using System;
    using System.Runtime.InteropServices;

    internal class NativeMethods
    {
        /// <summary>
        /// The static constructor sets this to -1. It is passed as the file handle to
        /// CreateFileMapping, where INVALID_HANDLE_VALUE asks for a mapping backed by the paging
        /// file instead of a file on disk.
        /// </summary>
        public static readonly IntPtr InvalidHandleValue;

        [DllImport("Kernel32.dll", EntryPoint = "GetLastError", CharSet = CharSet.Auto)]
        public static extern uint GetLastError();

        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// SetLastError is on, so Marshal.GetLastWin32Error right after the call shows whether the
        /// name already existed. The call returns IntPtr.Zero when it fails.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CreateFileMapping", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFileMapping(IntPtr fileHandle, IntPtr attributes, uint protect, uint maximumSizeHigh, uint maximumSizeLow, string name);

        [DllImport("Kernel32", EntryPoint = "OpenFileMapping", CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(uint desiredAccess, bool inheritHandle, string name);

        [DllImport("Kernel32.dll", EntryPoint = "MapViewOfFile", CharSet = CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(IntPtr mappingHandle, uint desiredAccess, uint fileOffsetHigh, uint fileOffsetLow, uint bytesToMap);

        [DllImport("Kernel32.dll", EntryPoint = "UnmapViewOfFile", CharSet = CharSet.Auto, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool UnmapViewOfFile(IntPtr baseAddress);

        /// <summary>
        /// Returns an integer handle that the other Libad4 calls take; callers treat -1 as no
        /// device under that name.
        /// </summary>
        [DllImport("Libad4.dll", EntryPoint = "ad_open", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int AdOpen([MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport("Libad4.dll", EntryPoint = "ad_set_line_direction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AdSetLineDirection(int handle, int line, int direction);

        [DllImport("Libad4.dll", EntryPoint = "ad_discrete_out", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AdDiscreteOut(int handle, int line, int mask, int value);

        [DllImport("Libad4.dll", EntryPoint = "ad_close", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AdClose(int handle);

        [DllImport("Libad4.dll", EntryPoint = "ad_get_product_info", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AdGetProductInfo(int handle, int id, [In, Out] ref ProductInfo info, int size);

        /// <summary>
        /// With a null class name, FindWindow matches on the window title alone and returns
        /// IntPtr.Zero when no window has it.
        /// </summary>
        public static bool WindowExists(string windowName)
        {
            return FindWindow(null, windowName) != IntPtr.Zero;
        }

        static NativeMethods()
        {
            InvalidHandleValue = new IntPtr(-1);
        }

        /// <summary>
        /// Fields are laid out in declaration order, and both char arrays are embedded inline at
        /// their fixed SizeConst lengths. Callers allocate arrays of exactly those lengths.
        /// </summary>
        public struct ProductInfo
        {
            public int productId;
            public int revision;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x20)]
            public char[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x100)]
            public char[] description;
        }
    }
}
