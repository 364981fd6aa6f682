/*
 * Turns one VM snapshot and the shared list of AppDetail records into a bindable row: ids, states,
 * network containment and runtime counters become display strings, Visibility flags and a
 * thumbnail. ProcessVmDetails builds a fresh row per VM, and UpdateInPlaceWith copies a fresh
 * row's values into a row already shown for the same VmId. Every setter goes through
 * UpdateProperty, which notifies only on a real change, so a full copy notifies only what moved.
 * Constructor steps depend on earlier ones: VmId and ActiveAppId come before filtering apps,
 * ActiveType before ShowThumbnail, and BasicState and LastActiveAppId before loading the
 * thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BellaLia.Properties;
using ValneMex;
using ManageabilityLib;

namespace BellaLia
{
    /// <summary>
    /// Equality, hashing and Matches all use VmId alone, so two instances with different stats,
    /// names or apps still count as the same VM.
    /// </summary>
    public class VmDetail : INotifyPropertyChanged, IEqualityComparer<VmDetail>, IUpdateInPlace<VmDetail>
    {
        // Keep sorted as per signature, so easier to compare
        private long mVmId;
        /// <summary>
        /// Identity of the row: Matches, the comparer and the app filter in AddAppDetail all key on
        /// it, and UpdateInPlaceWith never overwrites it.
        /// </summary>
        public long VmId { get { return mVmId; } set { UpdateProperty(ref mVmId, value); } }

        private string mVmName;
        public string VmName { get { return mVmName; } set { UpdateProperty(ref mVmName, value); } }

        private VMBasicState mBasicState;
        public VMBasicState BasicState { get { return mBasicState; } set { UpdateProperty(ref mBasicState, value); } }

        private VMDetailState mDetailState;
        public VMDetailState DetailState { get { return mDetailState; } set { UpdateProperty(ref mDetailState, value); } }

        private string mState;
        public string State { get { return mState; } set { UpdateProperty(ref mState, value); } }

        private string mScore;
        public string Score { get { return mScore; } set { UpdateProperty(ref mScore, value); } }

        private bool mProtected;
        public bool Protected { get { return mProtected; } set { UpdateProperty(ref mProtected, value); } }

        private bool mShowThumbnail;
        public bool ShowThumbnail { get { return mShowThumbnail; } set { UpdateProperty(ref mShowThumbnail, value); } }

        private string mUpTime;
        public string UpTime { get { return mUpTime; } set { UpdateProperty(ref mUpTime, value); } }

        private long mActiveAppId;
        /// <summary>
        /// Raw active app id as reported, including kInvalidAppId; AddAppDetail uses it to pick the
        /// active app, and UpdateInPlaceWith copies it unconditionally.
        /// </summary>
        public long ActiveAppId
        {
            get { return mActiveAppId; }
            set
            {
                UpdateProperty(ref mActiveAppId, value);
            }
        }

        /// <summary>
        /// Id that the code treats as no app: the constructor neither shows nor remembers it as the
        /// active app, AddAppDetail drops apps carrying it, and UpdateInPlaceWith does not let it
        /// overwrite LastActiveAppId.
        /// </summary>
        private const long kInvalidAppId = 0xffff_fffe;

        /// <summary>
        /// Text form of the active app id; stays null when the VM reports kInvalidAppId, so the
        /// column shows blank rather than that number.
        /// </summary>
        private string mShowActiveAppId;
        public string ShowActiveAppId { get { return mShowActiveAppId; } set { UpdateProperty(ref mShowActiveAppId, value); } }

        private long mLastActiveAppId;
        /// <summary>
        /// Last id known to be a real active app, used by UpdateThumbnail to choose whose picture
        /// to show; unlike ActiveAppId it is kept when a later update reports 0 or kInvalidAppId.
        /// </summary>
        public long LastActiveAppId
        {
            get { return mLastActiveAppId; }
            set
            {
                UpdateProperty(ref mLastActiveAppId, value);
            }
        }

        private string mActiveAppName;
        public string ActiveAppName
        {
            get { return mActiveAppName; }
            set
            {
                UpdateProperty(ref mActiveAppName, value);
            }
        }

        private AppType mActiveType;
        public AppType ActiveType
        {
            get { return mActiveType; }
            set
            {
                UpdateProperty(ref mActiveType, value);
            }
        }

        /// <summary>
        /// Holds the deferred LINQ query built in AddAppDetail, not a list, so each Any, Count,
        /// Select or FirstOrDefault on it enumerates the source app collection again and sees its
        /// contents at that moment.
        /// </summary>
        private IEnumerable<AppDetail> mApps;
        public IEnumerable<AppDetail> Apps
        {
            get { return mApps; }
            set
            {
                UpdateProperty(ref mApps, value);
            }
        }

        /// <summary>
        /// Also deferred, projected from Apps, so it is recomputed from the source list on each
        /// enumeration.
        /// </summary>
        private IEnumerable<long> mAppIds;
        public IEnumerable<long> AppIds
        {
            get { return mAppIds; }
            set
            {
                UpdateProperty(ref mAppIds, value);
            }
        }

        private string mShowAppIds;
        public string ShowAppIds { get { return mShowAppIds; } set { UpdateProperty(ref mShowAppIds, value); } }

        private string mAudioOutput;
        public string AudioOutput { get { return mAudioOutput; } set { UpdateProperty(ref mAudioOutput, value); } }

        private string mNetworkActive;
        public string NetworkActive { get { return mNetworkActive; } set { UpdateProperty(ref mNetworkActive, value); } }

        private BralaraNetworkContainmentType mNetworkStatusCode;
        public BralaraNetworkContainmentType NetworkStatusCode { get { return mNetworkStatusCode; } set { UpdateProperty(ref mNetworkStatusCode, value); } }

        private long mMem;
        public long Mem { get { return mMem; } set { UpdateProperty(ref mMem, value); } }

        private long mBalloonCurrent;
        public long BalloonCurrent { get { return mBalloonCurrent; } set { UpdateProperty(ref mBalloonCurrent, value); } }

        private long mBalloonMin;
        public long BalloonMin { get { return mBalloonMin; } set { UpdateProperty(ref mBalloonMin, value); } }

        private long mBalloonMax;
        public long BalloonMax { get { return mBalloonMax; } set { UpdateProperty(ref mBalloonMax, value); } }

        private long mPrivateDivergedMemory;
        public long PrivateDivergedMemory { get { return mPrivateDivergedMemory; } set { UpdateProperty(ref mPrivateDivergedMemory, value); } }

        private long mLowMem;
        public long LowMem { get { return mLowMem; } set { UpdateProperty(ref mLowMem, value); } }

        private long mHighMem;
        public long HighMem { get { return mHighMem; } set { UpdateProperty(ref mHighMem, value); } }

        private long mOnDemandMemory;
        public long OnDemandMemory { get { return mOnDemandMemory; } set { UpdateProperty(ref mOnDemandMemory, value); } }

        private long mTemplateSharedMemory;
        public long TemplateSharedMemory { get { return mTemplateSharedMemory; } set { UpdateProperty(ref mTemplateSharedMemory, value); } }

        private long mZeroMappedMemory;
        public long ZeroMappedMemory { get { return mZeroMappedMemory; } set { UpdateProperty(ref mZeroMappedMemory, value); } }

        private float mUxendmCpuUser;
        public float UxendmCpuUser { get { return mUxendmCpuUser; } set { UpdateProperty(ref mUxendmCpuUser, value); } }

        private float mUxendmCpuKernel;
        public float UxendmCpuKernel { get { return mUxendmCpuKernel; } set { UpdateProperty(ref mUxendmCpuKernel, value); } }

        private string mShowCpuKernelPercent;
        public string ShowCpuKernelPercent { get { return mShowCpuKernelPercent; } set { UpdateProperty(ref mShowCpuKernelPercent, value); } }

        private string mShowCpuUserPercent;
        public string ShowCpuUserPercent { get { return mShowCpuUserPercent; } set { UpdateProperty(ref mShowCpuUserPercent, value); } }

        private string mShowCpuKernelTotal;
        public string ShowCpuKernelTotal { get { return mShowCpuKernelTotal; } set { UpdateProperty(ref mShowCpuKernelTotal, value); } }

        private string mShowCpuUserTotal;
        public string ShowCpuUserTotal { get { return mShowCpuUserTotal; } set { UpdateProperty(ref mShowCpuUserTotal, value); } }

        private string mTemplateStage1;
        public string TemplateStage1 { get { return mTemplateStage1; } set { UpdateProperty(ref mTemplateStage1, value); } }

        private string mTemplateStage2;
        public string TemplateStage2 { get { return mTemplateStage2; } set { UpdateProperty(ref mTemplateStage2, value); } }

        private long mIoReads;
        public long IoReads { get { return mIoReads; } set { UpdateProperty(ref mIoReads, value); } }

        private long mIoWrites;
        public long IoWrites { get { return mIoWrites; } set { UpdateProperty(ref mIoWrites, value); } }

        private string mLastPacket;
        public string LastPacket { get { return mLastPacket; } set { UpdateProperty(ref mLastPacket, value); } }

        private long mTx;
        public long Tx { get { return mTx; } set { UpdateProperty(ref mTx, value); } }

        private long mTxNav;
        public long TxNav { get { return mTxNav; } set { UpdateProperty(ref mTxNav, value); } }

        private long mRx;
        public long Rx { get { return mRx; } set { UpdateProperty(ref mRx, value); } }

        private long mRxNav;
        public long RxNav { get { return mRxNav; } set { UpdateProperty(ref mRxNav, value); } }

        private long mTcpConn;
        public long TcpConn { get { return mTcpConn; } set { UpdateProperty(ref mTcpConn, value); } }

        private long mTcpNav;
        public long TcpNav { get { return mTcpNav; } set { UpdateProperty(ref mTcpNav, value); } }

        // Other information
        private BitmapSource mAppIcon;
        public BitmapSource AppIcon { get { return mAppIcon; } set { UpdateProperty(ref mAppIcon, value); } }

        private string mApplication;
        public string Application { get { return mApplication; } set { UpdateProperty(ref mApplication, value); } }

        private int mTabCount;
        public int TabCount { get { return mTabCount; } set { UpdateProperty(ref mTabCount, value); } }
        private string mTabCountLabel;
        public string TabCountLabel { get { return mTabCountLabel; } set { UpdateProperty(ref mTabCountLabel, value); } }
        private Visibility mTabCountVisible;
        public Visibility TabCountVisible { get { return mTabCountVisible; } set { UpdateProperty(ref mTabCountVisible, value); } }

        private string mLocation;
        public string Location { get { return mLocation; } set { UpdateProperty(ref mLocation, value); } }
        private string mLocationLabel;
        public string LocationLabel { get { return mLocationLabel; } set { UpdateProperty(ref mLocationLabel, value); } }

        /// <summary>
        /// Each network kind has an Ok and a No flag so the view can show a positive or a negative
        /// icon; both are off when the VM is not running. Only UpdateNetworkFlags sets them here,
        /// and UpdateInPlaceWith copies them.
        /// </summary>
        private Visibility mInternetOkVisible;
        public Visibility InternetOkVisible { get { return mInternetOkVisible; } set { UpdateProperty(ref mInternetOkVisible, value); } }
        private Visibility mInternetNoVisible;
        public Visibility InternetNoVisible { get { return mInternetNoVisible; } set { UpdateProperty(ref mInternetNoVisible, value); } }

        private Visibility mIntranetOkVisible;
        public Visibility IntranetOkVisible { get { return mIntranetOkVisible; } set { UpdateProperty(ref mIntranetOkVisible, value); } }
        private Visibility mIntranetNoVisible;
        public Visibility IntranetNoVisible { get { return mIntranetNoVisible; } set { UpdateProperty(ref mIntranetNoVisible, value); } }

        private Visibility mSecureOkVisible;
        public Visibility SecureOkVisible { get { return mSecureOkVisible; } set { UpdateProperty(ref mSecureOkVisible, value); } }
        private Visibility mSecureNoVisible;
        public Visibility SecureNoVisible { get { return mSecureNoVisible; } set { UpdateProperty(ref mSecureNoVisible, value); } }

        /// <summary>
        /// Decoded from the chosen app's thumbnail stream by UpdateThumbnail; once set, it is kept
        /// while the VM is not running.
        /// </summary>
        private ImageSource mThumbnailBitmap;
        public ImageSource ThumbnailBitmap { get { return mThumbnailBitmap; } set { UpdateProperty(ref mThumbnailBitmap, value); } }

        /// <summary>
        /// Fixed placeholder size of 126 by 82, used by the border getters below when no thumbnail
        /// exists.
        /// </summary>
        public double ThumbnailGridWidth
        {
            get { return 126; }
        }

        public double ThumbnailGridHeight
        {
            get { return 82; }
        }

        /// <summary>
        /// Returns NaN once a thumbnail exists, which WPF treats as automatic sizing so the border
        /// fits the image; otherwise the fixed placeholder size. These values are computed on each
        /// read and have no backing field.
        /// </summary>
        public double ThumbnailBorderWidth
        {
            get { return ThumbnailBitmap != null ? double.NaN : ThumbnailGridWidth; }
        }

        public double ThumbnailBorderHeight
        {
            get { return ThumbnailBitmap != null ? double.NaN : ThumbnailGridHeight; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name; the handler is copied under a lock on this
        /// instance and invoked outside it, and the null check covers the case with no subscribers.
        /// </summary>
        private void Changed(String propertyName)
        {
            PropertyChangedEventHandler handler;
            lock (this)
            {
                handler = PropertyChanged;
            }
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Shared setter body for every stored property: it always stores the new value but raises
        /// Changed only when the value differs, comparing with Equals, with null equal only to
        /// null. For reference types without value equality, a new instance with the same content
        /// counts as a change. The name comes from CallerMemberName, so it must be called directly
        /// from the property's setter to report the right property.
        /// </summary>
        private void UpdateProperty<T>(ref T old, T val, [CallerMemberName] String propertyName = "")
        {
            bool same = false;
            if (old == null)
                same = val == null;
            else if (val != null)
                same = val.Equals(old);
            // Assigned even when equal, so for reference types the field ends up holding the new
            // instance although no notification is raised.
            old = val;
            if (!same)
                Changed(propertyName);
        }

        /// <summary>
        /// Delegates to Matches, so equality is by VmId only; GetHashCode below hashes the same
        /// field, keeping the two consistent for dictionaries and Distinct.
        /// </summary>
        bool IEqualityComparer<VmDetail>.Equals(VmDetail xx, VmDetail yy)
        {
            return xx.Matches(yy);
        }

        int IEqualityComparer<VmDetail>.GetHashCode(VmDetail obj)
        {
            return obj.VmId.GetHashCode();
        }

        /// <summary>
        /// Builds one VmDetail per VM in input order, each with the full app list to filter and the
        /// same withStats choice; the result is a materialized list, not a lazy sequence.
        /// </summary>
        public static IEnumerable<VmDetail> ProcessVmDetails(ReadOnlyCollection<BrMicroVMInfo> vms, IEnumerable<AppDetail> apps, bool withStats)
        {
            var res = new List<VmDetail>();
            foreach (var vm in vms)
            {
                res.Add(new VmDetail(vm, apps, withStats));
            }
            return res;
        }

        /// <summary>
        /// Leaves every property at its type default, with no network flags, app data or thumbnail
        /// computed.
        /// </summary>
        public VmDetail()
        {
        }

        /// <summary>
        /// Fills a row from one VM snapshot; the step order matters because later steps read
        /// properties set by earlier ones.
        /// </summary>
        public VmDetail(BrMicroVMInfo info, IEnumerable<AppDetail> apps, bool withStats)
        {
            // VmId must be set before AddAppDetail, whose filter compares each app's VmId with it.
            VmId = info.Id;
            ActiveAppId = info.ActiveAppId;
            // Only a real active id is shown and remembered; on kInvalidAppId, ShowActiveAppId
            // stays null and LastActiveAppId stays 0.
            if (info.ActiveAppId != kInvalidAppId)
            {
                ShowActiveAppId = info.ActiveAppId.ToString();
                LastActiveAppId = info.ActiveAppId;
            }

            // Runs before ShowThumbnail is computed below, since that reads ActiveType, which
            // AddAppDetail sets from the active app.
            AddAppDetail(apps);

            // A leading 'uVM' or 'pVM' is dropped before formatting, so 'uVM12' shows as '12'
            // inside the label resource; other names pass through whole. The protected flag picks
            // which label resource wraps it.
            var showName = info.Name.StartsWith("uVM") || info.Name.StartsWith("pVM") ? info.Name.Substring(3) : info.Name;
            Protected = info.Protected;
            if (Protected)
                VmName = string.Format(Resources.LabelProtectedVM, showName);
            else
                VmName = string.Format(Resources.LabelMicroVM, showName);
            BasicState = info.BasicState;
            DetailState = info.DetailState;
            // Enum name with its common prefix removed, so VMDetailStateStopping becomes
            // 'Stopping'.
            State = info.DetailState.ToString().Replace("VMDetailState", "");
            // The thumbnail is shown only for a VM that is neither idle nor suspicious, has an
            // active app type other than AppTypeUnknown, and is not reverting, updating its app
            // container or stopping.
            ShowThumbnail = !info.IsIdle && !info.Suspicious && ActiveType != AppType.AppTypeUnknown && info.DetailState != VMDetailState.VMDetailStateReverting && info.DetailState != VMDetailState.VMDetailStateAppContainerUpdate && info.DetailState != VMDetailState.VMDetailStateStopping;

            // Idle VMs show the Idle resource text instead of a time, whatever their age.
            UpTime = UpTimeString(info.IsIdle, info.FirstActivationTimeSpan);

            // Sets NetworkStatusCode, the six network Visibility flags and NetworkActive together.
            UpdateNetworkFlags(info.NetworkStatus);

            // Without stats, every runtime counter, Score, AudioOutput and both template names
            // keep their defaults, and UpdateInPlaceWith copies those defaults like any other
            // value.
            if (withStats)
            {
                AudioOutput = info.RuntimeStats.FindStr("audio-output");
                // Score 0 shows as empty text; otherwise it is divided by 1000, so 2500 shows as
                // '2.5'.
                Score = info.Score == 0 ? "" : (info.Score / 1000.0).ToString();
                // Integer division by 1024 twice truncates, so 3,500,000 becomes 3; the other
                // memory values below divide by 1024*1024 in one step with the same result, while
                // the three balloon values are stored as read.
                Mem = info.RuntimeStats.FindInt64("mem") / 1024 / 1024;
                BalloonCurrent = info.RuntimeStats.FindInt64("balloon-cur");
                BalloonMin = info.RuntimeStats.FindInt64("balloon-min");
                BalloonMax = info.RuntimeStats.FindInt64("balloon-max");
                PrivateDivergedMemory = info.RuntimeStats.FindInt64("private-mem") / (1024 * 1024);
                LowMem = info.RuntimeStats.FindInt64("lowmem") / (1024 * 1024);
                HighMem = info.RuntimeStats.FindInt64("highmem") / (1024 * 1024);
                OnDemandMemory = info.RuntimeStats.FindInt64("on-demand-mem") / (1024 * 1024);
                TemplateSharedMemory = info.RuntimeStats.FindInt64("template-mem") / (1024 * 1024);
                ZeroMappedMemory = info.RuntimeStats.FindInt64("zero-mem") / (1024 * 1024);
                // Counters are divided by 10 as floats, so 125 becomes 12.5, and the percent
                // strings below are formatted from these divided values.
                UxendmCpuUser = info.RuntimeStats.FindInt64("cpu-user") / 10.0f;
                UxendmCpuKernel = info.RuntimeStats.FindInt64("cpu-kernel") / 10.0f;
                ShowCpuUserPercent = String.Format("{0}", UxendmCpuUser);
                ShowCpuKernelPercent = String.Format("{0}", UxendmCpuKernel);
                // Millisecond totals become day or hh:mm:ss.fff text through
                // ShowDurationMilliseconds; LastPacket below uses the same formatter.
                ShowCpuKernelTotal = ShowDurationMilliseconds(info.RuntimeStats.FindInt64("cpu-kernel-total-ms"));
                ShowCpuUserTotal = ShowDurationMilliseconds(info.RuntimeStats.FindInt64("cpu-user-total-ms"));
                TemplateStage1 = info.Stage1TemplateName;
                TemplateStage2 = info.Stage2TemplateName;
                IoReads = info.RuntimeStats.FindInt64("io-reads");
                IoWrites = info.RuntimeStats.FindInt64("io-writes");
                TcpConn = info.RuntimeStats.FindInt64("tcp-conn");
                TcpNav = info.RuntimeStats.FindInt64("tcp-nav");
                LastPacket = ShowDurationMilliseconds(info.RuntimeStats.FindInt64("last-packet"));
                Tx = info.RuntimeStats.FindInt64("tx");
                TxNav = info.RuntimeStats.FindInt64("tx-nav");
                Rx = info.RuntimeStats.FindInt64("rx");
                RxNav = info.RuntimeStats.FindInt64("rx-nav");
            }
            // Runs last because it reads BasicState, Apps and LastActiveAppId, all set above.
            UpdateThumbnail();
        }

        /// <summary>
        /// Narrows the shared app list to this VM's apps and copies the active app's display fields
        /// onto the row. Apps and AppIds stay lazy over allApps, while ShowAppIds and TabCount are
        /// fixed at this point.
        /// </summary>
        private void AddAppDetail(IEnumerable<AppDetail> allApps)
        {
            // Apps carrying kInvalidAppId are dropped even when they belong to this VM.
            Apps = allApps.Where(app => app.VmId == VmId && app.AppId != kInvalidAppId);
            if (Apps.Any())
            {
                AppIds = Apps.Select(app => app.AppId);
                ShowAppIds = string.Join(", ", AppIds.Select(id => id.ToString()).ToArray());
                // Counts only Chrome and Firefox entries with a nonzero AppId, so two Chrome
                // entries plus one other app give 2.
                TabCount = Apps.Count(app => app.AppId != 0 && (app.Type == AppType.AppTypeBrowserChrome || app.Type == AppType.AppTypeBrowserFirefox));
                // Prefers the app whose id equals ActiveAppId; when none matches, for example when
                // ActiveAppId is kInvalidAppId, which the filter above has removed, the first app
                // of this VM is used.
                var activeApp = Apps.FirstOrDefault(app => app.AppId == ActiveAppId) ?? Apps.FirstOrDefault(); // default to first
                if (activeApp != null)
                {
                    ActiveAppName = activeApp.Name;
                    ActiveType = activeApp.Type;
                    AppIcon = activeApp.AppIcon;
                    Application = activeApp.Application;
                    TabCountLabel = activeApp.TabCountLabel;
                    // Visible exactly when the active app supplies a tab count label.
                    TabCountVisible = (TabCountLabel != null).BoolToVisiblity();
                    Location = activeApp.Location;
                    LocationLabel = activeApp.LocationLabel;
                }
            }
            else
            {
                // With no apps for this VM the row shows the shared None text, hides the tab
                // count, and leaves the other active-app fields at their defaults.
                Application = ValneMex.Properties.Resources.None;
                TabCountVisible = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Decodes the thumbnail of the last active app, or of the first app when that id is not
        /// found, into ThumbnailBitmap. Any exception is logged with the VM id and swallowed,
        /// leaving the previous bitmap in place, so a bad image does not stop the constructor or an
        /// update.
        /// </summary>
        private void UpdateThumbnail()
        {
            try
            {
                // A VM that is not running keeps the picture it already has; one with no picture
                // yet still tries to load one below.
                if (BasicState != VMBasicState.Running && ThumbnailBitmap != null)
                    return;
                // With no apps there is nothing to decode, and an existing bitmap is left as it
                // is.
                if (Apps == null || !Apps.Any())
                    return;
                // Uses LastActiveAppId rather than ActiveAppId, so the picture follows the last
                // real active app even while the current report has none.
                var app = Apps.FirstOrDefault(appDetail => appDetail.AppId == LastActiveAppId) ?? Apps.FirstOrDefault(); // default to first
                if (app != null && app.ThumbnailImageStream != null)
                {
                    app.ThumbnailImageStream.Position = 0; // decoded on the poll thread, then again on the UI thread
                    // The GDI+ Image is disposed when this block ends, after its conversion to a
                    // WPF BitmapSource.
                    using (Image smallImage = Image.FromStream(app.ThumbnailImageStream))
                    {
                        ThumbnailBitmap = IconHelper.ConvertBitmapToBitmapSource(smallImage as System.Drawing.Bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Couldn't update thumbnail for VMID {0}, due to exception: {1}", VmId, ex));
            }
        }

        /// <summary>
        /// Formats a millisecond count: from one full day up it shows the day text and hh:mm:ss,
        /// dropping milliseconds; below a day it shows hh:mm:ss.fff. For example 3,723,004 gives
        /// '01:02:03.004', and 90,061,001 gives the one-day text followed by '01:01:01'.
        /// </summary>
        private static String ShowDurationMilliseconds(double ms)
        {
            var ts = TimeSpan.FromMilliseconds(ms);
            // Exactly one day uses the singular resource; more days use the format resource with
            // the count.
            if (ts.Days > 0)
                return String.Format("{0} {1:00}:{2:00}:{3:00}", ts.Days == 1 ? ValneMex.Properties.Resources.Time_Days_One : String.Format(ValneMex.Properties.Resources.Time_Days_Fmt, ts.Days), ts.Hours, ts.Minutes, ts.Seconds);
            else
                return String.Format("{0:00}:{1:00}:{2:00}.{3:000}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }
        /// <summary>
        /// Maps the containment value to three booleans for internet, secure and intranet plus a
        /// show switch, then derives the Ok and No flag pairs and the NetworkActive text from them.
        /// </summary>
        private void UpdateNetworkFlags(BralaraNetworkContainmentType netstat)
        {
            // These Visibility properties don't correlate to flag names in a predictable way
            // (because we want the no internet to show an error) so we have an explicit UpdateNetworkFlags here
            var show = true;
            var innet = false;
            var insecnet = false;
            var inprivnet = false;
            // Values not listed leave show true and all three off, so every No flag gets true and
            // NetworkActive reads 'none'. HIGH_VALUE gives 'internet/secure'; INTRANET and
            // NETWORK_UNLIMITED give 'internet/intranet'.
            switch (netstat)
            {
                case BralaraNetworkContainmentType.BrCTMT_LOW_VALUE: innet = true; break;
                case BralaraNetworkContainmentType.BrCTMT_HIGH_VALUE: innet = insecnet = true; break;
                case BralaraNetworkContainmentType.BrCTMT_INTRANET: case BralaraNetworkContainmentType.BrCTMT_NETWORK_UNLIMITED: innet = inprivnet = true; break;
                // Not running turns off both flags of every pair, yet NetworkActive still reads
                // 'none'.
                case BralaraNetworkContainmentType.BrCTMT_VM_NOT_RUNNING: show = false; break;
            }
            NetworkStatusCode = netstat;
            Internet(show, innet);
            Secure(show, insecnet);
            Intranet(show, inprivnet);
            var inters = new List<string>();
            if (innet) inters.Add("internet");
            if (insecnet) inters.Add("secure");
            if (inprivnet) inters.Add("intranet");
            // 'none' is added only when no kind is on, so the joined text is never empty.
            if (!innet && !insecnet && !inprivnet) inters.Add("none");
            NetworkActive = string.Join("/", inters.ToArray());
        }
        /// <summary>
        /// Each of these three helpers feeds one Ok/No pair; at most one of the pair gets true, and
        /// neither does when show is false.
        /// </summary>
        private void Internet(bool show, bool on)
        {
            InternetOkVisible = (show && on).BoolToVisiblity();
            InternetNoVisible = (show && !on).BoolToVisiblity();
        }
        private void Secure(bool show, bool on)
        {
            SecureOkVisible = (show && on).BoolToVisiblity();
            SecureNoVisible = (show && !on).BoolToVisiblity();
        }
        private void Intranet(bool show, bool on)
        {
            IntranetOkVisible = (show && on).BoolToVisiblity();
            IntranetNoVisible = (show && !on).BoolToVisiblity();
        }

        /// <summary>
        /// Same layout as ShowDurationMilliseconds but without milliseconds below a day, so 1 hour
        /// 2 minutes 3 seconds gives '01:02:03'; the idle check takes precedence over any age.
        /// </summary>
        private static String UpTimeString(bool idle, TimeSpan age)
        {
            String upTime;
            if (idle)
            {
                upTime = Resources.Idle;
            }
            else if (age.Days > 0)
            {
                upTime = String.Format("{0} {1:00}:{2:00}:{3:00}", age.Days == 1 ? ValneMex.Properties.Resources.Time_Days_One : String.Format(ValneMex.Properties.Resources.Time_Days_Fmt, age.Days), age.Hours, age.Minutes, age.Seconds);
            }
            else
            {
                upTime = String.Format("{0:00}:{1:00}:{2:00}", age.Hours, age.Minutes, age.Seconds);
            }
            return upTime;
        }

        /// <summary>
        /// Identity test by VmId only; other must not be null.
        /// </summary>
        public bool Matches(VmDetail other)
        {
            return VmId == other.VmId;
        }

        /// <summary>
        /// Only the thumbnail is refreshed here; all other values were already set by the
        /// constructor.
        /// </summary>
        public void UpdateBeforeAdding()
        {
            // This updates a VM upon presenting it to the MainWindow
            UpdateThumbnail();
        }

        /// <summary>
        /// Copies every displayed value from a newer instance of the same VM; because each setter
        /// notifies only on change, bindings hear about just the fields that moved. VmId is not
        /// copied since the two already match, and the thumbnail is decoded again from the new Apps
        /// at the end rather than copied.
        /// </summary>
        public void UpdateInPlaceWith(VmDetail other)
        {
            // This updates a VM already in the MainWindow collection
            VmName = other.VmName;
            BasicState = other.BasicState;
            DetailState = other.DetailState;
            State = other.State;
            ShowThumbnail = other.ShowThumbnail;
            UpTime = other.UpTime;
            ActiveAppId = other.ActiveAppId;
            ShowActiveAppId = other.ShowActiveAppId;
            // A report with no active app, 0 or kInvalidAppId, does not erase the remembered last
            // active app, so the thumbnail keeps following it.
            if (other.LastActiveAppId != 0 && other.LastActiveAppId != kInvalidAppId)
            {
                LastActiveAppId = other.LastActiveAppId;
            }
            TabCount = other.TabCount;
            // Takes over the other instance's lazy query, so later thumbnail lookups enumerate
            // that instance's source list.
            Apps = other.Apps;
            AppIds = other.AppIds;
            ShowAppIds = other.ShowAppIds;
            ActiveAppName = other.ActiveAppName;
            ActiveType = other.ActiveType;
            AppIcon = other.AppIcon;
            Application = other.Application;
            TabCountLabel = other.TabCountLabel;
            TabCountVisible = other.TabCountVisible;
            Location = other.Location;
            LocationLabel = other.LocationLabel;
            InternetOkVisible = other.InternetOkVisible;
            InternetNoVisible = other.InternetNoVisible;
            IntranetOkVisible = other.IntranetOkVisible;
            IntranetNoVisible = other.IntranetNoVisible;
            SecureOkVisible = other.SecureOkVisible;
            SecureNoVisible = other.SecureNoVisible;
            NetworkActive = other.NetworkActive;
            NetworkStatusCode = other.NetworkStatusCode;
            AudioOutput = other.AudioOutput;
            Score = other.Score;
            Mem = other.Mem;
            BalloonCurrent = other.BalloonCurrent;
            BalloonMin = other.BalloonMin;
            BalloonMax = other.BalloonMax;
            PrivateDivergedMemory = other.PrivateDivergedMemory;
            LowMem = other.LowMem;
            HighMem = other.HighMem;
            OnDemandMemory = other.OnDemandMemory;
            TemplateSharedMemory = other.TemplateSharedMemory;
            ZeroMappedMemory = other.ZeroMappedMemory;
            UxendmCpuUser = other.UxendmCpuUser;
            UxendmCpuKernel = other.UxendmCpuKernel;
            ShowCpuKernelPercent = other.ShowCpuKernelPercent;
            ShowCpuUserPercent = other.ShowCpuUserPercent;
            ShowCpuKernelTotal = other.ShowCpuKernelTotal;
            ShowCpuUserTotal = other.ShowCpuUserTotal;
            TemplateStage1 = other.TemplateStage1;
            TemplateStage2 = other.TemplateStage2;
            IoReads = other.IoReads;
            IoWrites = other.IoWrites;
            LastPacket = other.LastPacket;
            Tx = other.Tx;
            TxNav = other.TxNav;
            Rx = other.Rx;
            RxNav = other.RxNav;
            TcpConn = other.TcpConn;
            TcpNav = other.TcpNav;
            // Runs after BasicState, Apps and LastActiveAppId are copied, since it reads all
            // three; a VM that is not running keeps its existing picture.
            UpdateThumbnail();
        }

        // For temporary UI, this specifies the columns of the main table
        public static IEnumerable<ColumnDesc> ActivityColumnDescriptions()
        {
            // Each column binds by property name through nameof, so renaming a property carries
            // over to its column; list order is column order.
            return new List<ColumnDesc>
            {
                new ColumnDesc(nameof(VmId), Properties.InvariantResources.ColumnDescVMID, Properties.InvariantResources.ColumnDescVMIDTip),
                new ColumnDesc(nameof(Score), Properties.InvariantResources.ColumnDescScore, Properties.InvariantResources.ColumnDescScore),
                new ColumnDesc(nameof(State), Properties.InvariantResources.ColumnDescState, Properties.InvariantResources.ColumnDescStateTip),
                new ColumnDesc(nameof(UpTime), Properties.InvariantResources.ColumnDescUptime, Properties.InvariantResources.ColumnDescUptimeTip),
                new ColumnDesc(nameof(ShowAppIds), Properties.InvariantResources.ColumnDescAppIds, Properties.InvariantResources.ColumnDescAppIdsTip),
                new ColumnDesc(nameof(ShowActiveAppId), Properties.InvariantResources.ColumnDescActiveAppId, Properties.InvariantResources.ColumnDescActiveAppIdTip),
                new ColumnDesc(nameof(Application), Properties.InvariantResources.ColumnDescType, Properties.InvariantResources.ColumnDescTypeTip),
                new ColumnDesc(nameof(Location), Properties.InvariantResources.ColumnDescName, Properties.InvariantResources.ColumnDescNameTip),
                new ColumnDesc(nameof(AudioOutput), Properties.InvariantResources.ColumnDescAudio, Properties.InvariantResources.ColumnDescAudioTip),
                new ColumnDesc(nameof(NetworkActive), Properties.InvariantResources.ColumnDescNetworking, Properties.InvariantResources.ColumnDescNetworkingTip),
                new ColumnDesc(nameof(NetworkStatusCode), Properties.InvariantResources.ColumnDescNetworkStatusCode, Properties.InvariantResources.ColumnDescNetworkStatusCodeTip),
                new ColumnDesc(nameof(IoWrites), Properties.InvariantResources.ColumnDescIOWrites, Properties.InvariantResources.ColumnDescIOWritesTip),
                new ColumnDesc(nameof(IoReads), Properties.InvariantResources.ColumnDescIOReads, Properties.InvariantResources.ColumnDescIOReadsTip),
                new ColumnDesc(nameof(TcpNav), Properties.InvariantResources.ColumnDescTcpNav, Properties.InvariantResources.ColumnDescTcpNavTip),
                new ColumnDesc(nameof(TcpConn), Properties.InvariantResources.ColumnDescTcpConn, Properties.InvariantResources.ColumnDescTcpConnTip),
                new ColumnDesc(nameof(LastPacket), Properties.InvariantResources.ColumnDescLastPacket, Properties.InvariantResources.ColumnDescLastPacketTip),
                new ColumnDesc(nameof(TxNav), Properties.InvariantResources.ColumnDescTxNav, Properties.InvariantResources.ColumnDescTxNavTip),
                new ColumnDesc(nameof(RxNav), Properties.InvariantResources.ColumnDescRxNav, Properties.InvariantResources.ColumnDescRxNavTip),
                new ColumnDesc(nameof(Tx), Properties.InvariantResources.ColumnDescTx, Properties.InvariantResources.ColumnDescTxTip),
                new ColumnDesc(nameof(Rx), Properties.InvariantResources.ColumnDescRx, Properties.InvariantResources.ColumnDescRxTip),
            };
        }

        // For temporary UI, this specifies columns of memory monitor
        public static IEnumerable<ColumnDesc> MemoryColumnDescriptions()
        {
            var ourCols = new List<ColumnDesc>
            {
                new ColumnDesc(nameof(VmId), Properties.InvariantResources.ColumnDescVMID, Properties.InvariantResources.ColumnDescVMIDTip),
                new ColumnDesc(nameof(State), Properties.InvariantResources.ColumnDescState, Properties.InvariantResources.ColumnDescStateTip),
                new ColumnDesc(nameof(BalloonCurrent), Properties.InvariantResources.ColumnDescBalloon, Properties.InvariantResources.ColumnDescBalloonTip),
                new ColumnDesc(nameof(BalloonMin), Properties.InvariantResources.ColumnDescBalloonMin, Properties.InvariantResources.ColumnDescBalloonMinTip),
                new ColumnDesc(nameof(BalloonMax), Properties.InvariantResources.ColumnDescBalloonMax, Properties.InvariantResources.ColumnDescBalloonMaxTip),
                new ColumnDesc(nameof(PrivateDivergedMemory), Properties.InvariantResources.ColumnDescPrivateDiverged, Properties.InvariantResources.ColumnDescPrivateDivergedTip),
                new ColumnDesc(nameof(OnDemandMemory), Properties.InvariantResources.ColumnDescOnDemand, Properties.InvariantResources.ColumnDescOnDemandTip),
                new ColumnDesc(nameof(TemplateSharedMemory), Properties.InvariantResources.ColumnDescTemplateShared, Properties.InvariantResources.ColumnDescTemplateSharedTip),
                new ColumnDesc(nameof(ZeroMappedMemory), Properties.InvariantResources.ColumnDescZeroMapped, Properties.InvariantResources.ColumnDescZeroMappedTip),
            };
            // IntPtr.Size is 4 in a 32-bit process; the two extra columns then sit between
            // ZeroMappedMemory and Mem.
            if (IntPtr.Size == 4) // 32-bit version only
            {
                ourCols.AddRange(new[]{
                    new ColumnDesc(nameof(LowMem), Properties.InvariantResources.ColumnDescLowmem, Properties.InvariantResources.ColumnDescLowmemTip),
                    new ColumnDesc(nameof(HighMem), Properties.InvariantResources.ColumnDescHighmem, Properties.InvariantResources.ColumnDescHighmemTip),
                });
            }
            // Tail of columns shared by both process widths, starting with Mem and ending with the
            // two template names.
            ourCols.AddRange(new[]{
                new ColumnDesc(nameof(Mem), Properties.InvariantResources.ColumnDescVMMem, Properties.InvariantResources.ColumnDescVMMemTip),
                new ColumnDesc(nameof(ShowCpuKernelPercent), Properties.InvariantResources.ColumnDescCpuKernel, Properties.InvariantResources.ColumnDescCpuKernelTip),
                new ColumnDesc(nameof(ShowCpuUserPercent), Properties.InvariantResources.ColumnDescCpuUser, Properties.InvariantResources.ColumnDescCpuUserTip),
                new ColumnDesc(nameof(ShowCpuKernelTotal), Properties.InvariantResources.ColumnDescCpuKernelTotal, Properties.InvariantResources.ColumnDescCpuKernelTotalTip),
                new ColumnDesc(nameof(ShowCpuUserTotal), Properties.InvariantResources.ColumnDescCpuUserTotal, Properties.InvariantResources.ColumnDescCpuUserTotalTip),
                new ColumnDesc(nameof(TemplateStage1), Properties.InvariantResources.ColumnDescTemplateStage1, Properties.InvariantResources.ColumnDescTemplateStage1Tip),
                new ColumnDesc(nameof(TemplateStage2), Properties.InvariantResources.ColumnDescTemplateStage2, Properties.InvariantResources.ColumnDescTemplateStage2Tip),
            });
            return ourCols;
        }
    }
}
