/*
 * Declares the native entry points of a configuration-observer library.
 * InitialiseConfigurationObserver returns a context pointer, which the COL_ getters and setters
 * take as their first argument and FreeConfigurationObserver releases. Booleans cross the boundary
 * as ints. The string getters return a value pointer plus a memory handle of the kind
 * COL_FreeAllocatedMemory takes.
 */
using System;
using System.Runtime.InteropServices;

namespace WeldeLio
{
    class ConfigObserverLibNative
    {
        private const string dllPath = @"../ConfigurationObserverLib.dll";

        [DllImport(dllPath)]
        public static extern IntPtr InitialiseConfigurationObserver(CallbackDelegate cb);

        [DllImport(dllPath)]
        public static extern void FreeConfigurationObserver(IntPtr context);

        [DllImport(dllPath)]
        public static extern int COL_GetIntConfig(IntPtr context, string id, out int value);

        [DllImport(dllPath)]
        public static extern int COL_GetBoolConfig(IntPtr context, string id, out int value_as_int);

        [DllImport(dllPath)]
        public static extern int COL_GetStringConfig(IntPtr context, string id, out IntPtr value, out IntPtr memory);

        [DllImport(dllPath)]
        public static extern int COL_GetStringListConfig(IntPtr context, string id, out IntPtr value, out int list_length, out IntPtr memory);

        [DllImport(dllPath)]
        public static extern void COL_FreeAllocatedMemory(IntPtr memory);

        [DllImport(dllPath)]
        public static extern int COL_SetIntConfig(IntPtr context, string id, int value);

        [DllImport(dllPath)]
        public static extern int COL_SetBoolConfig(IntPtr context, string id, int value_as_int);

        /// <summary>
        /// Marshaled as a UTF-16 string.
        /// </summary>
        [DllImport(dllPath)]
        public static extern int COL_SetStringConfig(IntPtr context, string id, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// The array goes out as UTF-16 string pointers, and its count is passed separately in
        /// list_length.
        /// </summary>
        [DllImport(dllPath)]
        public static extern int COL_SetStringListConfig(IntPtr context, string id, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] value, int list_length);

        [DllImport(dllPath)]
        public static extern int COL_IsBralaraEnabled(IntPtr context, int ignore_template_as_int, out int value_as_int);

        [DllImport(dllPath)]
        public static extern int COL_HelperStartedBySecureBrowser(IntPtr context, out int value_as_int);

        [DllImport(dllPath)]
        public static extern int COL_GenerateThreatCloudAuthQueryParams(IntPtr context, out IntPtr value, out IntPtr memory);

        /// <summary>
        /// Cdecl must match the native callback's calling convention; the library passes a pointer
        /// to an array of ids and its element count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegate(IntPtr idsPtr, int arrayLength);
    }
}
