// Stand-in for the host service's COM type library BrVMPoolLib (its interop assembly), with only the types
// WeldeLio's HostHelper/BrChannel.cs names: the IBralaraChannel interface of the channel object that the host
// service registers in the Running Object Table, and the BralaraChannelClass coclass whose GUID names it there.
// The GUIDs are this stand-in's own: the service is not on this machine, so no ROT lookup can succeed here.
using System.Runtime.InteropServices;

namespace BrVMPoolLib
{
    [ComImport, Guid("AFB8869A-F1A9-4627-9A18-2BA5B7B63F92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBralaraChannel
    {
        void LaunchSecureBrowserFromHostSvr([MarshalAs(UnmanagedType.BStr)] string url);

        void HandlePhishingRequest([MarshalAs(UnmanagedType.BStr)] string jsonRequest, [MarshalAs(UnmanagedType.BStr)] ref string jsonResponse);

        void HandlePhishingNotification([MarshalAs(UnmanagedType.BStr)] string jsonEvent);
    }

    [ComImport, Guid("8D941DDD-9A46-4647-9C3A-0CD504A461AA"), ClassInterface(ClassInterfaceType.None)]
    public class BralaraChannelClass
    {
    }
}
