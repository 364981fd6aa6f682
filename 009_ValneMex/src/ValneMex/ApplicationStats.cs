/*
 * Copies a native statistics struct into managed lists of application and micro-VM entries by
 * marshalling each element of two unmanaged arrays, then exposes each list through a read-only
 * view built on first use; ToString joins both lists into one string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using ManageabilityLib;

namespace ValneMex
{
    public class BrApplicationStats
    {
        /// <summary>
        /// Built once by the property getters and then reused; each wraps its live list below
        /// rather than a snapshot.
        /// </summary>
        private ReadOnlyCollection<BrAppInfo> mRoAppInfoList = null;
        private ReadOnlyCollection<BrMicroVMInfo> mRoVmInfoList = null;

        private readonly List<BrAppInfo> mAppInfoList = new List<BrAppInfo>();
        private readonly List<BrMicroVMInfo> mVmInfoList = new List<BrMicroVMInfo>();

        public ReadOnlyCollection<BrAppInfo> AppInfoList
        {
            get
            {
                if (mRoAppInfoList == null)
                    mRoAppInfoList = new ReadOnlyCollection<BrAppInfo>(mAppInfoList);
                return mRoAppInfoList;
            }
        }

        public ReadOnlyCollection<BrMicroVMInfo> VMInfoList
        {
            get
            {
                if (mRoVmInfoList == null)
                    mRoVmInfoList = new ReadOnlyCollection<BrMicroVMInfo>(mVmInfoList);
                return mRoVmInfoList;
            }
        }

        public BrApplicationStats(ManageabilityLib.ApplicationStats stats)
        {
            // A zero pointer leaves the list empty and its length field is not read.
            if (stats.appInfoList != IntPtr.Zero)
            {
                // Element i is read at base address plus i times the marshalled struct size, so
                // with a size of 24 element 2 starts 48 bytes past the base; ToInt64 keeps that
                // sum in 64 bits.
                int appInfoSize = Marshal.SizeOf(typeof(AppInfo));
                UInt32 count = stats.appInfoListLength;
                for (int i = 0; i < count; ++i)
                {
                    AppInfo appInfo = (AppInfo)Marshal.PtrToStructure(new IntPtr(stats.appInfoList.ToInt64() + appInfoSize * i), typeof(AppInfo));
                    mAppInfoList.Add(new BrAppInfo(appInfo));
                }
            }

            if (stats.vmInfoList != IntPtr.Zero)
            {
                int vmInfoSize = Marshal.SizeOf(typeof(MicroVMInfo));
                uint count = stats.vmInfoListLength;
                for (int i = 0; i < count; ++i)
                {
                    MicroVMInfo vmInfo = (MicroVMInfo)Marshal.PtrToStructure(new IntPtr(stats.vmInfoList.ToInt64() + vmInfoSize * i), typeof(MicroVMInfo));
                    mVmInfoList.Add(new BrMicroVMInfo(vmInfo));
                }
            }
        }

        public override string ToString()
        {
            string retVal = "[";

            retVal += ", AppInfoList( ";
            foreach (BrAppInfo  info in this.AppInfoList)
            {
                retVal += info.ToString() + ", ";
            }
            retVal += "), VMInfoList( ";
            foreach (BrMicroVMInfo vminfo in this.VMInfoList)
            {
                retVal += vminfo.ToString() + ", ";
            }
            retVal += ")";

            // Every entry is followed by ", ", including the last, and the text after the type
            // name opens with a comma; one entry "a" and no VMs gives base text plus "[,
            // AppInfoList( a, ), VMInfoList( )]".
            return base.ToString() + retVal + "]";
        }
    }
}
