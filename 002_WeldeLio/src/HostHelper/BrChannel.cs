/*
 * Connects to a COM object that another process has registered in the Windows Running Object Table
 * for this session, and forwards browser launch, request and notification calls to it. Load builds
 * the channel, which looks the object up at once. If ole32 or its entry points cannot be bound,
 * Load falls back to DummyBrChannel, while other lookup errors still propagate. Every forwarding
 * method goes through RetryChannelCall, which on a COMException reloads the object from the table
 * and tries once more.
 */
using System;
using System.Runtime.InteropServices;
using Diagnostics = System.Diagnostics;
using Utils;
using BrVMPoolLib;

namespace WeldeLio
{
    public class BrChannel : IBrChannel
    {
        /// <summary>
        /// Private so that callers go through Load. The lookup runs here, so if the lookup fails,
        /// no instance is created.
        /// </summary>
        private BrChannel() 
        { 
            ReloadChannel();
        }

        public static IBrChannel Load()
        {
            try
            {
                return new BrChannel();
            }
            catch(Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Only failures to bind the native functions fall back to the dummy. A
                // COMException from a failed lookup is not caught here and reaches the caller.
                LogUtils.LogWarning($"The host service's channel cannot be loaded, using DummyBrChannel: {e.Message}");
                return new DummyBrChannel();
            }
        }

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateItemMoniker(
            [MarshalAs(UnmanagedType.LPWStr)] string lpszDelim,
            [MarshalAs(UnmanagedType.LPWStr)] string lpszItem,
            out System.Runtime.InteropServices.ComTypes.IMoniker ppmk);

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable pprot);

        /// <summary>
        /// Set by ReloadChannel and replaced on each reload. The as cast leaves it null if the
        /// registered object does not implement IBralaraChannel.
        /// </summary>
        private IBralaraChannel Channel { get; set; }

        private const int S_OK = 0;

        private void ReloadChannel()
        {
            Guid classId = typeof(BralaraChannelClass).GUID;
            int session = Diagnostics.Process.GetCurrentProcess().SessionId;

            System.Runtime.InteropServices.ComTypes.IMoniker monikerId;
            // The moniker uses the session ID as the delimiter and the class GUID text as the
            // item. For example, session 1 gives the delimiter "1" and an item in the hyphenated
            // GUID form, so the lookup only finds an object registered under this session's
            // moniker.
            int result = CreateItemMoniker(session.ToString(), classId.ToString(), out monikerId);
            if (result != S_OK)
            {
                throw new COMException("CreateItemMoniker failed", result);
            }

            System.Runtime.InteropServices.ComTypes.IRunningObjectTable runningObjectTable;
            result = GetRunningObjectTable(0, out runningObjectTable);
            if (result != S_OK)
            {
                throw new COMException("GetRunningObjectTable failed", result);
            }

            object objref;
            // Any non-zero HRESULT, such as when nothing is registered under the moniker, becomes
            // a COMException.
            result = runningObjectTable.GetObject(monikerId, out objref);
            if (result != S_OK)
            {
                throw new COMException("IRunningObjectTable.GetObject failed", result);
            }

            Channel = objref as IBralaraChannel;
        }

        /// <summary>
        /// Runs the call at most twice: a COMException triggers one reload and a second attempt. An
        /// exception from the reload or from the retry goes to the caller.
        /// </summary>
        private void RetryChannelCall(Action channelCall)
        {
            try
            {
                channelCall();
            }
            catch(COMException)
            {
                LogUtils.LogWarning("Reloading BralaraChannel and retrying failed call");
                ReloadChannel();
                channelCall();
            }
        }

        public void LaunchSecureBrowserFromHostSvr(string url)
        {
            RetryChannelCall(() =>
            {
                Channel.LaunchSecureBrowserFromHostSvr(url);
            });
        }

        public void HandleBrowserExtensionRequest(string jsonRequest, out string jsonResponse)
        {
            // Starts empty and is passed by ref, so a call that leaves it untouched or empty is
            // caught by the check below. The retry writes into the same variable.
            var response = "";
            RetryChannelCall(() =>
            {
                Channel.HandlePhishingRequest(jsonRequest, ref response);
            });
            if (String.IsNullOrEmpty(response))
            {
                throw new COMException("IBralaraChannel.HandlePhishingRequest call returned no response");
            }
            jsonResponse = response;
        }

        public void HandleBrowserExtensionNotification(string jsonEvent)
        {
            RetryChannelCall(() =>
            {
                Channel.HandlePhishingNotification(jsonEvent);
            });
        }
    }
}
