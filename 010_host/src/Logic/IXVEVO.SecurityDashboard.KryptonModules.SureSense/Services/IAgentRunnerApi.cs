/*
 * Declares an IUnknown-based COM interface whose one method sends a JSON job string, marshalled as
 * a BSTR, and returns a string.
 */
using ValneMex;
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.SecurityDashboard.KryptonModules.License
{
    [ComImport]
    [Guid("63FA1B40-80D8-44A4-A5CA-B2A9746CED9B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgentRunner
    {
        string DoJob(int startOnly, [MarshalAs(UnmanagedType.BStr)] string jobJson, long timeout);
    }
}
