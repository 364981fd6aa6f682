/*
 * Shows a web page in a WPF window through WebView2 with its own temporary browser profile, and
 * acts on requests the page posts back. Window_Loaded starts asynchronous setup, which turns off
 * browser features, exposes a WebView2Host to script as "host", attaches event handlers and then
 * sets the source. Navigation results and a "jsComplete" page message signal auto-reset events,
 * which WaitForPageToLoad waits on before a caller uses SetSizeToContent. A one-shot timer closes
 * the window after five minutes, Window_Closed reports to the close callback, and Dispose deletes
 * the profile folder in the background.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using ValneMex;
using Size = System.Drawing.Size;
using Timer = System.Threading.Timer;

namespace QuaraTec
{
    /// <summary>
    /// Interaction logic for WebViewDialog.xaml
    /// </summary>
    public partial class WebViewDialog : Window, IDisposable
    {
        /// <summary>
        /// Invoked to close dialog.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public delegate void OnDialogClose(string id, bool remindLater);

        /// <summary>
        /// Set by WebView_NavigationCompleted on success and consumed by WaitAny in
        /// WaitForPageToLoad. Because it is auto-reset, a Set that happens before anyone waits
        /// stays signalled until one wait consumes it.
        /// </summary>
        AutoResetEvent mNavigationSuccess = new AutoResetEvent(false);
        /// <summary>
        /// Set on failed navigation. If both navigation events are signalled, WaitAny returns the
        /// lower index, which is success.
        /// </summary>
        AutoResetEvent mNavigationFailure = new AutoResetEvent(false);
        /// <summary>
        /// Set when the page posts a message whose status is "jsComplete". WaitForPageToLoad waits
        /// on it only after navigation has succeeded.
        /// </summary>
        AutoResetEvent mScriptComplete = new AutoResetEvent(false);

        /// <summary>
        /// Stays null until the CoreWebView2 is ready. It is then exposed to page script under the
        /// name "host".
        /// </summary>
        private WebView2Host? mWebView2Host;
        private System.Uri mUri;
        private string mUserDataDir;
        private OnDialogClose mOnDialogClose;
        /// <summary>
        /// One-shot timer armed in Window_Loaded. Window_Closed disposes and clears it.
        /// </summary>
        private Timer? mCloseDialogTimer;
        /// <summary>
        /// Set by a "remindLater" web message and passed to the close callback.
        /// </summary>
        private bool mRemindLater;
        private bool mDisposed;

        /// <summary>
        /// Static, so it is shared by every instance. Each constructor sets it true, Dispose sets
        /// it false, and IsPopupOpen reads it.
        /// </summary>
        private static bool mIsPopupOpen;

        public string Id { get; private set; }

        public static bool IsPopupOpen()
        {
            return mIsPopupOpen;
        }

        /// <summary>
        /// Stores the id, address and callback, and marks a popup open before the XAML is built.
        /// The profile folder gets a random name under a QuaraTecWebView subfolder of the temp
        /// path. The folder is only chosen here; the path is handed to CreateAsync later.
        /// </summary>
        public WebViewDialog(string id, System.Uri uri, OnDialogClose onDialogClose)
        {
            Id = id;
            mUri = uri;
            mOnDialogClose = onDialogClose;
            mIsPopupOpen = true;
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);
            mUserDataDir = Path.Combine(Path.GetTempPath(), "QuaraTecWebView", Path.GetRandomFileName());

            // Disaster recovery.
            if (Directory.Exists(mUserDataDir))
            {
                // A name that already exists is logged as an error. The path is kept either way,
                // and returning early only skips the debug log.
                Log.Error("User data folder already exists: " + mUserDataDir);
                return;
            }
            Log.Debug("User data folder: " + mUserDataDir);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies theme styles, then starts WebView2 setup without awaiting it, because
            // InitializeWebViewAsync is async void.
            Log.Debug("Web view is loaded");
            CheckTheme();
            InitializeWebViewAsync();
            // Fires once after 5 * 60 * 1000 = 300,000 ms (five minutes). Timeout.Infinite as the
            // period means it does not repeat.
            mCloseDialogTimer = new Timer(OnCloseTimer, null, 5 * 60 * 1000, Timeout.Infinite);
            // Queued on the dispatcher, so the rounded corners are applied after the current load
            // handling finishes.
            _ = Dispatcher.BeginInvoke(() =>
            {
                WindowHelper.SetRoundedCorners(this);
            });
        }

        /// <summary>
        /// Runs after every close path: the timer, a page window.close(), the host object's
        /// OnClose, or the user. It stops the timer if it is still pending, then reports the Id and
        /// the remind-later choice.
        /// </summary>
        private void Window_Closed(object? sender, EventArgs e)
        {
            Log.Event("Web view is being closed");
            if (mCloseDialogTimer != null)
            {
                mCloseDialogTimer.Dispose();
                mCloseDialogTimer = null;
            }
            mOnDialogClose(Id, mRemindLater);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so Close is marshalled onto the WebView's dispatcher
        /// through a new Threads helper.
        /// </summary>
        public void OnCloseTimer(Object? o)
        {
            Log.Debug("Web view maximum allowed duration has been reached");
            Threads threads = new Threads();
            threads.Init(WebView.Dispatcher);
            threads.InvokeOnUIThread(() =>
            {
                Close();
            });
        }


        private void CheckTheme()
        {
            ThemeHelper.SetWindowsDialogStyles(Resources);
        }


        /// <summary>
        /// Declared async void, so its exceptions cannot reach Window_Loaded. They are logged in
        /// the catch instead. A failure before Source is set means no navigation event ever fires,
        /// and WaitForPageToLoad then returns false after 30 s.
        /// </summary>
        private async void InitializeWebViewAsync()
        {
            try
            {
                // Passing mUserDataDir gives this dialog its own browser profile. The null first
                // argument leaves the choice of runtime to WebView2.
                var webView2Environment = await CoreWebView2Environment.CreateAsync(null, mUserDataDir);

                // Must complete before the settings below are used, because CoreWebView2 is null
                // until then.
                await WebView.EnsureCoreWebView2Async(webView2Environment);

                // Turns off shortcuts, context menus, script dialogs, dev tools, the built-in
                // error page, autofill, password saving, zoom, swipe, the status bar and
                // reputation checks. What remains is the page content and its script.
                WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                WebView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                WebView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                WebView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                WebView.CoreWebView2.Settings.IsReputationCheckingRequired = false;
                WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                WebView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                WebView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                // The host object is added before Source is set, so script on the first page can
                // already reach it.
                mWebView2Host = new WebView2Host(this);
                WebView.CoreWebView2.AddHostObjectToScript("host", mWebView2Host);
                // Handlers are attached before navigation starts, so the first NavigationCompleted
                // is not missed.
                WebView.CoreWebView2.WindowCloseRequested += WebView_WindowCloseRequested;
                WebView.NavigationCompleted += WebView_NavigationCompleted;
                WebView.CoreWebView2.WebMessageReceived += WebView_WebMessageReceived;

                WebView.Source = mUri;
            }
            catch (Exception ex)
            {
                Log.Error("Exception initializing web view: " + ex);
            }
        }

        /// <summary>
        /// Raised when page script calls window.close(). It closes the dialog the same way the
        /// timer does.
        /// </summary>
        private void WebView_WindowCloseRequested(object? sender, object e)
        {
            Close();
        }

        /// <summary>
        /// Records the outcome only, by setting one of the two events that WaitForPageToLoad reads.
        /// The HTTP and web error status are logged in both cases.
        /// </summary>
        private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                Log.Debug($"Navigation succeeded: http status = {e.HttpStatusCode}, web error status = {e.WebErrorStatus}");
                mNavigationSuccess.Set();
            }
            else
            {
                Log.Error($"Navigation failed: http status = {e.HttpStatusCode}, web error status = {e.WebErrorStatus}");
                mNavigationFailure.Set();
            }
        }

        /// <summary>
        /// Handles JSON messages posted by the page. A non-empty status other than "jsComplete" is
        /// rejected. Otherwise the "operation" field selects an action, and each action reports the
        /// interaction under this dialog's Id. For example, {"operation":"openURL","URL":"x"} opens
        /// x and reports "browse_url=x".
        /// </summary>
        private async void WebView_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string webMessageAsJson = e.WebMessageAsJson;
            Log.Debug("Web view message received: " + webMessageAsJson);
            try
            {
                // WebMessageAsJson holds the posted value as JSON text. Only a posted object can
                // produce the dictionary checked below.
                var jsonParser = new JsonParser(webMessageAsJson);
                if (jsonParser.Parse() is not Dictionary<string, object?> dictionary)
                {
                    Log.Error("Expected web view message to contain dictionary");
                    return;
                }

                // Separates status messages from operation messages. Only an empty status
                // continues to the operation switch.
                string status = Value.AsString(Value.Get(dictionary, "status"));
                if (status == "jsComplete")
                {
                    Log.Debug("Javascript completed");
                    mScriptComplete.Set();
                    return;
                }

                if (!string.IsNullOrEmpty(status))
                {
                    Log.Error("Status is not recognised");
                    return;
                }

                string operation = Value.AsString(Value.Get(dictionary, "operation"));
                if (string.IsNullOrEmpty(operation))
                {
                    Log.Error("Operation is not specified");
                    return;
                }

                switch (operation)
                {
                    case "openURL":
                        {
                            string urlStr = Value.AsString(Value.Get(dictionary, "URL"));
                            if (string.IsNullOrEmpty(urlStr))
                            {
                                Log.Error("URL is not specified");
                                return;
                            }
                            // Awaited before the report is sent, so a throw while opening skips
                            // the report and is logged by the outer catch.
                            await Utils.CheckAndOpenURL(urlStr);
                            ReportCustomPopupInteraction(Id, "browse_url="+urlStr);
                        }
                        break;

                    case "register":
                        {
                            // Opens the tenant affiliation address. When that address is missing,
                            // nothing is opened or reported.
                            Uri? uri = Utils.GetTenantAffiliationUri();
                            if (uri == null)
                            {
                                Log.Error("Tenant affiliation URL is missing or invalid");
                                return;
                            }
                            await Utils.CheckAndOpenURL(uri.ToString());
                            ReportCustomPopupInteraction(Id, "register_click");
                        }
                        break;

                    case "renew":
                        {
                            // Opens a fixed address and ignores any URL in the message.
                            await Utils.CheckAndOpenURL("https://vendor.example/buy/");
                            ReportCustomPopupInteraction(Id, "renew_click");
                        }
                        break;

                    case "openConsole":
                        {
                            Utils.OpenDesktopConsole();
                            ReportCustomPopupInteraction(Id, "open_console_click");
                        }
                        break;

                    case "remindLater":
                        {
                            // Only records the choice and leaves the dialog open. The flag reaches
                            // the close callback when the dialog later closes.
                            mRemindLater = true;
                            ReportCustomPopupInteraction(Id, "remind_later_click");
                        }
                        break;

                    default:
                        Log.Error("Operation is not recognised");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception parsing webview message: " + ex);
            }
        }

        /// <summary>
        /// Blocks a pool thread, not the caller. It waits up to 30 s for navigation, then up to 10
        /// s for jsComplete, and returns true only if both arrive. Failure, either timeout or an
        /// exception gives false. The events are auto-reset and each wait consumes a signal, so a
        /// second call needs fresh ones.
        /// </summary>
        public async Task<bool> WaitForPageToLoad()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Possibility of timeout means we don't block indefinitely
                    var handles = new[] { mNavigationSuccess, mNavigationFailure };
                    // Returns 0 for success, 1 for failure, or WaitTimeout once 30,000 ms pass.
                    var outcome = WaitHandle.WaitAny(handles, 30 * 1000);
                    switch (outcome)
                    {
                        case 0:
                            Log.Debug("Detected navigation complete");
                            break;

                        case 1:
                            Log.Error("Detected navigation failed");
                            return false;

                        case WaitHandle.WaitTimeout:
                            Log.Error("Timeout waiting for navigation");
                            return false;

                        default:
                            Log.Error("Unexpected outcome waiting for navigation: " + outcome);
                            return false;
                    }

                    // A jsComplete that arrived during navigation is not lost here, because the
                    // auto-reset event stays set until this wait consumes it.
                    if (!mScriptComplete.WaitOne(10 * 1000))
                    {
                        Log.Error("Timeout waiting for script to complete");
                        return false;
                    }

                    Log.Debug("Detected script complete");
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception waiting for page to load: " + ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Sizes the WebView to the page body, scaled by the text scale factor when the property
        /// allows. It returns whether that size fits within 90% of the primary screen's working
        /// area. Height and width are applied as soon as each is parsed, so a later false still
        /// leaves the WebView resized.
        /// </summary>
        public async Task<bool> SetSizeToContent()
        {
            try
            {
                // The rendered size of web content is bigger than we want if accessibility text scaling
                // is not 100%.  This is because web content is already scaled automatically by WPF, and
                // then by Windows because text scaling is not 100%.  Assume text scaling affects both
                // width and height, which we check in the Wolf Console HTML.

                int textScalePercentage = 100;
                const string keyName = @"SOFTWARE\Microsoft\Accessibility";
                const string valueName = "TextScaleFactor";
                // The registry value counts only if it is an int. A missing value, a value of zero
                // or less, or the property being off all keep 100.
                if (Utils.GetHKCUValue(keyName, valueName) is int textScalePercentageUser)
                {
                    Log.Debug("Text scaling value is " + textScalePercentageUser);
                    if (CppLibs.GetPropertyBoolean("UserInteraction.CustomPopupUseTextScalingValue"))
                    {
                        if (textScalePercentageUser > 0)
                            textScalePercentage = textScalePercentageUser;
                    }
                }
                else
                {
                    Log.Debug("Text scaling value is missing");
                }

                // ExecuteScriptAsync returns the result as JSON, so a number arrives as plain
                // digits that int.TryParse accepts. A "null" result fails the parse.
                string heightStr = await WebView.ExecuteScriptAsync("document.body.scrollHeight");
                string widthStr = await WebView.ExecuteScriptAsync("document.body.scrollWidth");
                Log.Debug("Detected body size is " + widthStr + " x " + heightStr);

                if (!int.TryParse(heightStr, out int height))
                {
                    Log.Error("Failed to get document height: " + heightStr);
                    return false;
                }
                if (height < 0)
                {
                    Log.Error("Invalid document height: " + heightStr);
                    return false;
                }
                // Integer arithmetic truncates the result. For example, a 413 px body at 125%
                // gives 413 * 125 = 51625, and 51625 / 100 = 516.
                WebView.Height = (height * textScalePercentage) / 100;              

                if (!int.TryParse(widthStr, out int width))
                {
                    Log.Error("Failed to get document width: " + widthStr);
                    return false;
                }
                if (width < 0)
                {
                    Log.Error("Invalid document width: " + widthStr);
                    return false;
                }
                WebView.Width = (width * textScalePercentage) / 100;

                // Device pixels of the primary screen, excluding taskbars.
                Size screenWorkingAreaSize = Screen.PrimaryScreen.WorkingArea.Size;
                Log.Debug("Device working area is " + screenWorkingAreaSize.Width + " x " + screenWorkingAreaSize.Height);

                // Apply scaling per monitor DPI, in case the system has mixed scaling.  Assume calls
                // that set window size will be automatically scaled when we examine the window size.
                PresentationSource source = PresentationSource.FromVisual(this);
                if ((source != null) && (source.CompositionTarget != null))
                {
                    // Converts device pixels into WPF units at this window's DPI. For example,
                    // 1920 x 1040 at 150% becomes 1280 x 693 after the int casts.
                    var dpi = source.CompositionTarget.TransformFromDevice;
                    var size = dpi.Transform(new System.Windows.Point(screenWorkingAreaSize.Width, screenWorkingAreaSize.Height));
                    screenWorkingAreaSize = new Size((int)size.X, (int)size.Y);
                }
                Log.Debug("Scaled working area is " + screenWorkingAreaSize.Width + " x " + screenWorkingAreaSize.Height);

                // The limit is 90% of the scaled working area. With a height of 693, any WebView
                // taller than 623.7 fails.
                if (WebView.Height > screenWorkingAreaSize.Height * 0.9)
                {
                    Log.Error("WebView is too tall to show on primary screen - webview height = " + WebView.Height + ", screen height = " + screenWorkingAreaSize.Height);
                    return false;
                }
                if (WebView.Width > screenWorkingAreaSize.Width * 0.9)
                {
                    Log.Error("WebView is too wide to show on primary screen - webview width = " + WebView.Width + ", screen width = " + screenWorkingAreaSize.Width);
                    return false;
                }

                Log.Debug("WebView size is " + WebView.Width + " x " + WebView.Height);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception setting webview size: " + ex);
                return false;
            }
        }


        /// <summary>
        /// Standard dispose pattern, where mDisposed makes repeat calls do nothing. WebView.Stop
        /// runs only once a core exists. The folder cleanup and the clearing of the static flag
        /// happen whether or not disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    if (WebView.CoreWebView2 != null)
                        WebView.Stop();
                    WebView.Dispose();
                }

                // Clean up in background thread, because it can take some time.
                Task.Run(async () =>
                {
                    // Makes up to 15 attempts, 2 s apart, so about 30 s in all. A failed attempt
                    // logs and waits before retrying. The loop ends at the first success, and
                    // passes through without delay once the folder no longer exists.
                    for (int i = 0; i < 15; ++i)
                    {
                        if (!string.IsNullOrEmpty(mUserDataDir) && Directory.Exists(mUserDataDir))
                        {
                            try
                            {
                                Directory.Delete(mUserDataDir, true);
                                Log.Debug("Successfully deleted data folder");
                                break;
                            }
                            catch (Exception e)
                            {
                                Log.Error("Exception attempting to delete data folder: " + e.Message);
                            }
                            await Task.Delay(2 * 1000);
                        }
                    }
                });

                // Cleared here rather than in Window_Closed, so IsPopupOpen stays true until the
                // dialog is disposed.
                mIsPopupOpen = false;
                mDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// WebView2's AddHostObjectToScript requires a COM-visible object. Its public properties
        /// and methods are what page script can read and call through "host".
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [ComVisible(true)]
        public class WebView2Host
        {
            /// <summary>
            /// Gets a value indicating whether this device is registered (affiliated).
            /// </summary>
            public bool WolfRegistered { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this device is licensed.
            /// </summary>
            public bool WolfLicensed { get; private set; }

            /// <summary>
            /// Gets a value indicating whether we are showing the license expiry date.
            /// </summary>
            public bool WolfLicenseExpiring { get; private set; }

            /// <summary>
            /// Gets a value indicating whether we are between the license expiring and the grace period ending.
            /// </summary>
            public bool WolfLicenseGracePeriod { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this platform is using a common controller.
            /// </summary>
            public bool UsingCommonController { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the default WPSE tenant is in use.
            /// </summary>
            public bool IdMDefaultWPSETenant { get; private set; }

            /// <summary>
            /// Gets a value indicating whether a custom tenant is in use.
            /// </summary>
            public bool IdMCustomTenant { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the installer is Wolf Pro Security Edition.
            /// </summary>
            public bool IsWolfProSecurityEdition { get; private set; }

            /// <summary>
            /// Gets a value indicating whether pre-expiry license nag screens are allowed.
            /// </summary>
            public bool AllowPreExpiryLicenseNag { get; private set; }

            /// <summary>
            /// Gets the current UI language code.
            /// </summary>
            public string Language { get; private set; }

            /// <summary>
            /// Gets the device region code.
            /// </summary>
            public string Region { get; private set; }

            private WebViewDialog mHostDialog;
            /// <summary>
            /// The four state readers below are all limited to this sub-key name.
            /// </summary>
            static private string PopupSubKeyName = "PopupData";

            /// <summary>
            /// Captures every property once, so script sees a snapshot taken when WebView2 setup
            /// finished. Region falls back to an empty string if the current region cannot be read.
            /// </summary>
            public WebView2Host(WebViewDialog hostDialog)
            {
                mHostDialog = hostDialog;
                WolfRegistered = Utils.GetTenantAffiliationUri() == null;
                WolfLicensed = Utils.IsLicenseValid();
                WolfLicenseExpiring = Utils.IsLicenseExpiring();
                WolfLicenseGracePeriod = Utils.IsLicenseGracePeriod();
                UsingCommonController = CppLibs.IsCommonController();
                IdMDefaultWPSETenant = Utils.IdmUsingDefaultWPSETenant();
                IdMCustomTenant = Utils.IdmUsingCustomTenant();
                IsWolfProSecurityEdition = CppLibs.IsProKodiakProduct();
                // Pre-expiry reminders are allowed outright for the default tenant. Otherwise they
                // are allowed only if reminders are permitted for custom tenants.
                AllowPreExpiryLicenseNag = IdMDefaultWPSETenant || Utils.AllowPreExpiryLicenseRemindersForCustomTenants();
                Language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                try
                {
                    Region = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }
                catch
                {
                    Region = "";
                }
            }

            public void OnClose()
            {
                // Lets page script close the dialog, which passes through Window_Closed like every
                // other close path.
                mHostDialog.Close();
            }

            /// <summary>
            /// Script can read named user or machine state under PopupData through these getters.
            /// No setter is exposed.
            /// </summary>
            public string GetUserStateString(string name)
            {
                return Utils.ReadUserStateString(PopupSubKeyName, name);
            }

            public int GetUserStateInteger(string name)
            {
                return Utils.ReadUserStateInteger(PopupSubKeyName, name);
            }

            public string GetMachineStateString(string name)
            {
                return Utils.ReadMachineStateString(PopupSubKeyName, name);
            }

            public int GetMachineStateInteger(string name)
            {
                return Utils.ReadMachineStateInteger(PopupSubKeyName, name);
            }
        }

        /// <summary>
        /// Native export that reports each interaction using the dialog Id and an action string
        /// such as "renew_click". Its int result is ignored.
        /// </summary>
        [DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ReportCustomPopupInteraction([MarshalAs(UnmanagedType.LPWStr)] string id, [MarshalAs(UnmanagedType.LPWStr)] string param);
    }
}
