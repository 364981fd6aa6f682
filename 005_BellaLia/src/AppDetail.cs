/*
 * Holds the display fields of one application running in a VM and raises PropertyChanged only when
 * a field's value actually changes. ProcessAppDetails turns each BrAppInfo into an AppDetail, and
 * the constructor derives location text, labels, application name and icon from the app type and a
 * simplified form of the app's name from GetSimplifiedName. An app is identified by the triple
 * ProxyId, AppId and VmId: Matches, the IEqualityComparer members and DetailCollection's removal
 * of obsolete rows all rely on it, while UpdateInPlaceWith copies a fresh snapshot onto an
 * existing row. ExtensionAppType caches the icon and application name per file extension, and
 * ColumnDesc carries the property tag, header and tooltip of each column that ColumnDescriptions
 * lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using ManageabilityLib;
using System.Collections.ObjectModel;
using ValneMex;

namespace BellaLia
{
    /// <summary>
    /// Container class for "scalar" properties of an app.
    /// </summary>
    public class AppDetail : INotifyPropertyChanged, IEqualityComparer<AppDetail>, IUpdateInPlace<AppDetail>
    {
        /// <summary>
        /// AppId, VmId and ProxyId together identify an app; Matches and GetHashCode use exactly
        /// these three fields, so changing the identity means changing both.
        /// </summary>
        private long mAppId;
        private long mVmId;
        private long mProxyId;
        /// <summary>
        /// Raw proxy state as received; ShowProxyState below holds the text that is shown for it.
        /// </summary>
        private ProxyState mProxyState;
        /// <summary>
        /// Display text built in the constructor from ProxyState and the proxy flags, e.g. "ACTIVE
        /// (3)".
        /// </summary>
        private string mShowProxyState;
        private string mUrl;
        private ManageabilityLib.AppType mType;
        private string mName;
        private string mLocation;
        private string mLocationLabel;

        // the actual application class
        private string mApplication; 

        /// <summary>
        /// Set only for the two browser types when the location is not a file URI; null otherwise.
        /// </summary>
        private string mTabCountLabel;

        // the icon is application dependent
        private BitmapSource mAppIcon;
        /// <summary>
        /// The stream is taken over by reference from BrAppInfo or from another AppDetail; nothing
        /// here opens or disposes it.
        /// </summary>
        private Stream mThumbnailImageStream;

        public long AppId
        {
            get
            {
                return mAppId;
            }

            set
            {
                UpdateProperty<long>(ref mAppId, value, "AppId");
            }
        }

        public long VmId
        {
            get
            {
                return mVmId;
            }

            set
            {
                UpdateProperty<long>(ref mVmId, value, "VmId");
            }
        }

        public long ProxyId
        {
            get
            {
                return mProxyId;
            }

            set
            {
                UpdateProperty<long>(ref mProxyId, value, "ProxyId");
            }
        }

        public ProxyState ProxyState
        {
            get
            {
                return mProxyState;
            }

            set
            {
                UpdateProperty<ProxyState>(ref mProxyState, value, "ProxyState");
            }
        }

        public string ShowProxyState
        {
            get
            {
                return mShowProxyState;
            }

            set
            {
                UpdateProperty<string>(ref mShowProxyState, value, "ShowProxyState");
            }
        }

        public string Url
        {
            get
            {
                return mUrl;
            }

            set
            {
                UpdateProperty<string>(ref mUrl, value, "Url");
            }
        }

        public ManageabilityLib.AppType Type
        {
            get
            {
                return mType;
            }

            set
            {
                UpdateProperty<ManageabilityLib.AppType>(ref mType, value, "Type");
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }

            set
            {
                UpdateProperty<string>(ref mName, value, "Name");
            }
        }

        public string Location
        {
            get
            {
                return mLocation;
            }

            set
            {
                UpdateProperty<string>(ref mLocation, value, "Location");
            }
        }

        public string LocationLabel
        {
            get
            {
                return mLocationLabel;
            }

            set
            {
                UpdateProperty<string>(ref mLocationLabel, value, "LocationLabel");
            }
        }

        public string Application
        {
            get
            {
                return mApplication;
            }

            set
            {
                UpdateProperty<string>(ref mApplication, value, "Application");
            }
        }

        public string TabCountLabel
        {
            get
            {
                return mTabCountLabel;
            }

            set
            {
                UpdateProperty<string>(ref mTabCountLabel, value, "TabCountLabel");
            }
        }

        public BitmapSource AppIcon
        {
            get
            {
                return mAppIcon;
            }

            set
            {
                UpdateProperty<BitmapSource>(ref mAppIcon, value, "AppIcon");
            }
        }

        public Stream ThumbnailImageStream
        {
            get
            {
                return mThumbnailImageStream;
            }

            set
            {
                UpdateProperty<Stream>(ref mThumbnailImageStream, value, "ThumbnailImageStream");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied under the lock and then invoked outside it, so subscribers never
        /// run while the lock is held and a handler removed mid-call cannot turn the copy into
        /// null.
        /// </summary>
        private void Changed(string propertyName)
        {
            PropertyChangedEventHandler handler;
            lock (this)
            {
                handler = PropertyChanged;
            }
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores val in the field every time but raises PropertyChanged only when the value
        /// differs by Equals: null to null and "a" to "a" raise nothing, while null to "a", "a" to
        /// null and "a" to "b" each raise one event.
        /// </summary>
        private void UpdateProperty<T>(ref T old, T val, string propertyName)
        {
            bool no_change = false;
            // For non-nullable value types such as long, old == null is always false, so those
            // fields always reach the Equals comparison.
            if (old == null)
            {
                no_change = (val == null);
            }
            else if (val != null)
            {
                no_change = val.Equals(old);
            }

            // The assignment happens even when nothing changed, so an equal but distinct object,
            // such as a new Stream that Equals the old one, still replaces the stored reference
            // silently.
            old = val;
            if (!no_change)
            {
                Changed(propertyName);
            }
        }

        /// <summary>
        /// Equality is delegated to Matches, so two snapshots of the same app compare equal even if
        /// their names, states or icons differ.
        /// </summary>
        bool IEqualityComparer<AppDetail>.Equals(AppDetail xx, AppDetail yy)
        {
            return xx.Matches(yy);
        }

        /// <summary>
        /// XOR of the same three fields that Matches compares, which keeps equal items on equal
        /// hash codes, as Enumerable.Except in DetailCollection requires.
        /// </summary>
        int IEqualityComparer<AppDetail>.GetHashCode(AppDetail obj)
        {
            return obj.ProxyId.GetHashCode() ^ obj.AppId.GetHashCode() ^ obj.VmId.GetHashCode();
        }

        /// <summary>
        /// Compares identity only; no display field takes part.
        /// </summary>
        public bool Matches(AppDetail other)
        {
            return (ProxyId == other.ProxyId && AppId == other.AppId && VmId == other.VmId);
        }

        /// <summary>
        /// An AppDetail needs no preparation before it is added, so this has no body.
        /// </summary>
        public void UpdateBeforeAdding()
        {
            // nothing
        }

        /// <summary>
        /// Copies every field from other through the property setters, so only fields whose values
        /// really change raise PropertyChanged.
        /// </summary>
        public void UpdateInPlaceWith(AppDetail other)
        {
            AppId = other.AppId;
            VmId = other.VmId;
            ProxyId = other.ProxyId;
            ProxyState = other.ProxyState;
            ShowProxyState = other.ShowProxyState;
            Type = other.Type;
            Name = other.Name;
            Url = other.Url;
            Location = other.Location;
            LocationLabel = other.LocationLabel;
            TabCountLabel = other.TabCountLabel;
            ThumbnailImageStream = other.ThumbnailImageStream;
            // String comparison by value; when other has the same application name, the existing
            // AppIcon is kept and other's icon is ignored, even if it differs.
            if (Application != other.Application)
            {
                // optimization: don't update the icon if the application name is still the same
                Application = other.Application;
                AppIcon = other.AppIcon;
            }
        }

        /// <summary>
        /// Create a list of AppDetails based on a C# array of apps, as provided by OverallMonitor.
        /// </summary>
        /// <param name="apps">C# array of apps, as provided by OverallMonitor.</param>
        public static IEnumerable<AppDetail> ProcessAppDetails(ReadOnlyCollection<BrAppInfo> apps)
        {
            // Builds the whole list eagerly, one AppDetail per entry in input order; an empty
            // input yields an empty list.
            List<AppDetail> details = new List<AppDetail>();
            foreach (var app in apps)
            {
                details.Add(new AppDetail(app));
            }

            return details;
        }

        /// <summary>
        /// Default initialization - used for comparison operations.
        /// </summary>
        public AppDetail()
        {
            // nothing
        }

        /// <summary>
        /// Setters raise PropertyChanged during construction as well, but no handler can be
        /// attached yet, so nothing is notified.
        /// </summary>
        public AppDetail(BrAppInfo info)
        {
            AppId = info.AppId;
            VmId = info.VMId;
            ProxyId = info.ProxyId;
            // The next two statements turn an enum value such as PROXY_STATE_ACTIVE with flags 3
            // into "ACTIVE (3)".
            ProxyState = info.ProxyState;

            // e.g., "PROXY_STATE_ACTIVE"
            ShowProxyState = info.ProxyState.ToString().Replace("PROXY_STATE_", "");

            // supp. data
            ShowProxyState = ShowProxyState + " (" + info.ProxyFlags + ")";

            Type = info.Type;
            Name = info.AppDisplayName;
            Url = info.Url;
            ThumbnailImageStream = info.ThumbnailImageStream;

            // GetSimplifiedName returns a URI's host or file name and reports through the two
            // flags whether Name was a URI and whether that URI was a file URI.
            bool name_is_uri;
            bool uri_is_file;
            string showName = GetSimplifiedName(Name, out name_is_uri, out uri_is_file);

            string extension = string.Empty;
            // The extension is taken only from names that are not URIs: "report.pdf" gives ".pdf",
            // while any URI leaves it empty, so a later GetAppType call returns null.
            if (!name_is_uri && showName != null)
            {
                extension = Path.GetExtension(showName);
            }

            // Passed unchanged to every IconHelper call below.
            const bool GIVE_ABSOLUTE_WIN32 = true;

            // App types not handled here leave Location, LocationLabel, Application and AppIcon at
            // null.
            switch (Type)
            {
                case ManageabilityLib.AppType.APP_TYPE_DOCUMENT:
                {
                    Location = Path.GetFileName(showName);
                    LocationLabel = Properties.Resources.LabelFileName;
                    // GetSimplifiedName returns a null Name unchanged, so a document with a null
                    // or empty name takes this zip branch.
                    if (String.IsNullOrEmpty(showName))
                    {
                        // empty zip pseudo-app when no zip file exists
                        Location = ".zip";
                        extension = ".zip";

                        // Cannot be null here, because the extension was just set to the non-empty
                        // ".zip".
                        ExtensionAppType app = ExtensionAppType.GetAppType(extension);
                        AppIcon = app.Icon;
                        Application = app.Name;
                    }
                    else 
                    {
                        Application = info.AppName;
                        AppIcon = IconHelper.GetApplicationIcon(info.AppIconPath, GIVE_ABSOLUTE_WIN32);
                    }
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_PREVIEW:
                {
                    Location = Path.GetFileName(showName);
                    LocationLabel = Properties.Resources.LabelFileName;
                    Application = Properties.Resources.ApplicationPreview;

                    ExtensionAppType app = ExtensionAppType.GetAppType(extension);
                    // A URI name or a name without an extension leaves extension empty, GetAppType
                    // returns null, and the icon stays null.
                    AppIcon = app != null ? app.Icon : null;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_EXTERNAL:
                {
                    Location = Path.GetFileName(showName);
                    LocationLabel = Properties.Resources.LabelFileName;
                    AppIcon = null;
                    Application = Properties.Resources.ApplicationUntrustedExecutable;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_SYS_FIREFOX:
                {
                    // AppTargetNamePath is a URI (data realm of file:// or http[s]://)
                    Location = showName ?? string.Empty;
                    // For a file URI the location is the unescaped file name and is labelled as
                    // such; for a web URI it is the host, e.g. "example.com".
                    LocationLabel = uri_is_file ? Properties.Resources.LabelFileName : Properties.Resources.LabelURL;
                    AppIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.Firefox, GIVE_ABSOLUTE_WIN32);
                    Application = Properties.Resources.ApplicationMozillaFirefox;
                    // Web pages get the tab count label; local files get none.
                    TabCountLabel = uri_is_file ? null : Properties.Resources.LabelTabCount;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_SYS_BRIST:
                {
                    // AppTargetNamePath is a URI (data realm of file:// or http[s]://)
                    Location = showName ?? string.Empty;
                    LocationLabel = uri_is_file ? Properties.Resources.LabelFileName : Properties.Resources.LabelURL;
                    // A configuration flag read through CppLibs decides which of the two browser
                    // icons and application names this app type shows.
                    if (CppLibs.GetPropertyBoolean("Browser.ChromeShouldExtractIcon"))
                    {
                        AppIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.Chrome, GIVE_ABSOLUTE_WIN32);
                        Application = Properties.Resources.ApplicationGoogleChrome;
                    }
                    else
                    {
                        AppIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.SecureBrowser, GIVE_ABSOLUTE_WIN32);
                        Application = Properties.Resources.ApplicationSecureBrowser;
                    }
                    TabCountLabel = uri_is_file ? null : Properties.Resources.LabelTabCount;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_ETRUST_DOWNLOAD_WINDOW:
                {
                    // AppTargetNamePath is a URI (data realm of file:// or http[s]://)
                    Location = showName ?? string.Empty;
                    LocationLabel = Properties.Resources.LabelURL;
                    AppIcon = null;
                    Application = Properties.Resources.ApplicationDownload;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_POOR_MANS_TERMINAL:
                {
                    Location = showName ?? string.Empty;
                    // This type shows the simplified name with no label and takes its icon and
                    // name from BrAppInfo.
                    LocationLabel = string.Empty;
                    AppIcon = IconHelper.GetIconFromIconPath(info.AppIconPath, GIVE_ABSOLUTE_WIN32);
                    Application = info.AppName;
                    break;
                }

                case ManageabilityLib.AppType.APP_TYPE_BIGFOOT_LAUNCHER:
                {
                    // Includes LAVA
                    Location = string.Empty;
                    LocationLabel = string.Empty;
                    AppIcon = null;
                    // This name is a fixed literal, unlike the localized resource strings used by
                    // the other cases.
                    Application = "LAVA";
                    break;
                }
            }
        }

        //
        // The UI Header, the field name, and the tooltip description in the detailed
        // per-app view. Field name and type are as in AppDetail.
        //
        public static IEnumerable<ColumnDesc> ColumnDescriptions()
        {
            // Each Tag must be the exact name of an AppDetail property, because SortableGroup
            // sorts by the header's Tag; headers and tooltips come from the invariant resources,
            // and list order is column order.
            var details = new List<ColumnDesc>();
            details.Add(new ColumnDesc("AppId", Properties.InvariantResources.AppColumnDescAppId, Properties.InvariantResources.AppColumnDescAppIdTip));
            details.Add(new ColumnDesc("VmId", Properties.InvariantResources.AppColumnDescVmId, Properties.InvariantResources.AppColumnDescVmIdTip));
            details.Add(new ColumnDesc("ProxyId", Properties.InvariantResources.AppColumnDescProxyId, Properties.InvariantResources.AppColumnDescProxyIdTip));
            details.Add(new ColumnDesc("ShowProxyState", Properties.InvariantResources.AppColumnDescProxyState, Properties.InvariantResources.AppColumnDescProxyStateTip));
            // The Application column uses the Type header texts, Location uses the Name texts, and
            // Name uses the FullName texts.
            details.Add(new ColumnDesc("Application", Properties.InvariantResources.AppColumnDescType, Properties.InvariantResources.AppColumnDescTypeTip));
            details.Add(new ColumnDesc("Location", Properties.InvariantResources.AppColumnDescName, Properties.InvariantResources.AppColumnDescNameTip));
            details.Add(new ColumnDesc("Name", Properties.InvariantResources.AppColumnDescFullName, Properties.InvariantResources.AppColumnDescFullNameTip));
            details.Add(new ColumnDesc("Url", Properties.InvariantResources.AppColumnDescUrl, Properties.InvariantResources.AppColumnDescUrlTip));
            return details;
        }

        /// <summary>
        /// In the app details screen, we want to simplify the target name sometimes. For example,
        /// if it's a URL, we might want to omit the trailing URI, and might want to omit the www.
        /// in the hostname. If it's a file URI, only the file name is shown.
        /// </summary>
        /// <param name="rawName">What to simplify</param>
        /// <param name="nameIsUri">If true, the raw name was a URI</param>
        /// <param name="uriIsFile">If true, and nameIsUri is true, the raw name was a file:// URI</param>
        /// <returns>Simplified name</returns>
        public static string GetSimplifiedName(string rawName, out bool nameIsUri, out bool uriIsFile)
        {
            string val = rawName;
            nameIsUri = false;
            uriIsFile = false;
            // A null or relative name is not a well-formed absolute URI and is returned unchanged,
            // with both flags false.
            if (Uri.IsWellFormedUriString(rawName, UriKind.Absolute))
            {
                nameIsUri = true;

                // www.google.com/search?q=hi there
                Uri uriPath = new Uri(rawName);
                if (uriPath.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                {
                    // www.google.com
                    val = uriPath.Host.Substring("www.".Length);
                }
                else if (uriPath.AbsoluteUri.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    // for file urls, we show the file name only (not the host, which is wasteful)
                    uriIsFile = true;
                    char[] separators = { '/', '\\' };
                    val = Uri.UnescapeDataString(uriPath.AbsoluteUri.Split(separators).Last());
                }
                else
                {
                    // at least give a sense of the host, we chopped off the page resource (everything
                    // after .com, .us, etc.)
                    val = uriPath.Host;
                }
            }

            return val;
        }
    }

    /// <summary>
    /// Used for caching the icon for an application extension.
    /// </summary>
    class ExtensionAppType
    {
        /// <summary>
        /// Static cache shared by all callers, keyed by the exact extension string with the default
        /// case-sensitive comparer, so ".PDF" and ".pdf" are separate entries; entries are never
        /// removed.
        /// </summary>
        private static Dictionary<string, ExtensionAppType> mAppTypes = new Dictionary<string, ExtensionAppType>();
        public BitmapSource Icon { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns null for a null or empty extension without caching; otherwise the first call per
        /// extension asks IconHelper for the icon and name and later calls reuse that entry.
        /// </summary>
        public static ExtensionAppType GetAppType(string extension)
        {
            if (String.IsNullOrEmpty(extension))
            {
                return null;
            }

            if (mAppTypes.ContainsKey(extension))
            {
                return mAppTypes[extension];
            }

            ExtensionAppType type = new ExtensionAppType()
            {
                Icon = IconHelper.GetAppIconForExtension(extension, true),
                Name = IconHelper.GetAppNameForExtension(extension)
            };
            mAppTypes.Add(extension, type);
            return type;
        }
    }

    /// <summary>
    /// Used for populating the ColumnDescriptions UI element.
    /// </summary>
    public class ColumnDesc
    {
        public string Header { get; set; }
        public string Tag { get; set; }
        public string ToolTipContent { get; set; }

        /// <summary>
        /// Tag comes first here although Header is declared first; ColumnDescriptions passes the
        /// property name as the first argument.
        /// </summary>
        public ColumnDesc(string tag, string header, string toolTipContent)
        {
            Header = header;
            Tag = tag;
            ToolTipContent = toolTipContent;
        }
    }
}
