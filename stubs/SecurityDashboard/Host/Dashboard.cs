// Stand-in for the Security Dashboard's console and tray: a status tile per status module, the
// notification area, the alert list, the tray menu items, navigation, suite name and features, the
// console window events, and the elevated API run in-process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using IXVEVO.SecurityDashboard.Sdk.Services.Browser;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;
using IXVEVO.SecurityDashboard.Sdk.UI;
using Stylet;

namespace SecurityDashboard
{
    internal sealed class Dashboard : IModuleUpdateState, IModuleUpdateHealth, IModuleLoggingStatus, IModuleContextMenu,
        INotificationAreaProvider, INavigationService, ISuiteDisplayNameProvider, ISuiteFeatureProvider, IBrowserNavigate,
        IAlertService, IAlertViewModelManager, IConsoleWindowState, IModuleApiInvoker
    {
        private sealed class Tile
        {
            public StatusModule Module;
            public ApplicationHealth Health;
            public Window SettingsWindow;
            public readonly Border Root = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Margin = new Thickness(4), Padding = new Thickness(8), Width = 260 };
            public readonly Image Image = new Image { Width = 48, Height = 48, HorizontalAlignment = HorizontalAlignment.Left };
            public readonly TextBlock Title = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
            public readonly TextBlock Message = new TextBlock { TextWrapping = TextWrapping.Wrap };
            public readonly TextBlock Status = new TextBlock { TextWrapping = TextWrapping.Wrap };
            public readonly CheckBox Logging = new CheckBox { Content = "Logging" };
        }

        private readonly IViewManager mViewManager;
        private readonly Window mConsole = new Window { Width = 900, Height = 700 };
        private readonly Window mTray = new Window { Title = "Security Dashboard (tray)", SizeToContent = SizeToContent.WidthAndHeight };
        private readonly WrapPanel mTilePanel = new WrapPanel();
        private readonly StackPanel mNotificationPanel = new StackPanel();
        private readonly StackPanel mMenuPanel = new StackPanel();
        private readonly TextBlock mFeaturesText = new TextBlock();
        private readonly Button mAlertsButton = new Button { Content = "Alerts (0)", Margin = new Thickness(4) };
        private readonly Button mSaveReportButton = new Button { Content = "Save report", Margin = new Thickness(4), Visibility = Visibility.Collapsed };
        private readonly Dictionary<SdkIdentifier, Tile> mTiles = new Dictionary<SdkIdentifier, Tile>();
        private readonly Dictionary<string, ContextMenuItem> mMenuItems = new Dictionary<string, ContextMenuItem>();
        private readonly Dictionary<string, (CustomNotification Notification, UIElement View)> mNotifications = new Dictionary<string, (CustomNotification, UIElement)>();
        private readonly Dictionary<SdkIdentifier, List<IAlert>> mAlerts = new Dictionary<SdkIdentifier, List<IAlert>>();
        private readonly Dictionary<Type, Type> mAlertViewModels = new Dictionary<Type, Type>();
        private IContainer mContainer;
        private List<IModule> mModules = new List<IModule>();
        private SuiteFeatureFlags mFeatures;
        private string mSuiteDisplayName = "Security Dashboard";
        private bool mConsoleOpened;

        public event Action FirstActivation;
        public event Action ConsoleActivated;
        public event Action ConsoleDeactivated;

        public Dashboard(IViewManager viewManager)
        {
            mViewManager = viewManager;

            var top = new WrapPanel();
            top.Children.Add(mAlertsButton);
            top.Children.Add(mSaveReportButton);
            top.Children.Add(mFeaturesText);
            var content = new StackPanel();
            content.Children.Add(top);
            content.Children.Add(new TextBlock { Text = "Notifications", FontWeight = FontWeights.Bold });
            content.Children.Add(mNotificationPanel);
            content.Children.Add(mTilePanel);
            mConsole.Content = new ScrollViewer { Content = content };
            mConsole.Title = mSuiteDisplayName;
            mConsole.Closing += (_, e) =>
            {
                e.Cancel = true;
                mConsole.Hide();
                ConsoleDeactivated?.Invoke();
            };
            mAlertsButton.Click += (_, _) => ShowAlerts();
            mSaveReportButton.Click += async (_, _) => await SaveReport();

            var openConsole = new Button { Content = "Open console", Margin = new Thickness(4) };
            openConsole.Click += (_, _) => ShowConsole();
            var exit = new Button { Content = "Exit", Margin = new Thickness(4) };
            exit.Click += (_, _) => Application.Current.Shutdown();
            var tray = new StackPanel { MinWidth = 240 };
            tray.Children.Add(openConsole);
            tray.Children.Add(mMenuPanel);
            tray.Children.Add(exit);
            mTray.Content = tray;
            mTray.Closed += (_, _) => Application.Current.Shutdown();
            mTray.Show();
        }

        private static void Ui(Action action) => Application.Current.Dispatcher.BeginInvoke(action);

        public void SetModules(IContainer container, List<IModule> modules)
        {
            mContainer = container;
            mModules = modules;
            var ranked = modules.OfType<StatusModule>().OrderBy(m => (m as IHavePreferredDisplayRank)?.PreferredDisplayRank ?? uint.MaxValue);
            foreach (var module in ranked)
            {
                var tile = new Tile { Module = module };
                var settings = new Button { Content = "Settings", Margin = new Thickness(0, 4, 4, 0) };
                settings.Click += (_, _) => ShowSettings(tile);
                var about = new Button { Content = "About", Margin = new Thickness(0, 4, 4, 0) };
                about.Click += (_, _) => MessageBox.Show((module as IHaveAboutText)?.AboutText ?? module.Description, tile.Title.Text);
                var buttons = new StackPanel { Orientation = Orientation.Horizontal };
                buttons.Children.Add(settings);
                buttons.Children.Add(about);
                var panel = new StackPanel();
                panel.Children.Add(tile.Image);
                panel.Children.Add(tile.Title);
                panel.Children.Add(new TextBlock { Text = module.Description, TextWrapping = TextWrapping.Wrap });
                panel.Children.Add(tile.Message);
                panel.Children.Add(tile.Status);
                if (module is ILoggingModule logging)
                {
                    tile.Logging.IsChecked = logging.IsLoggingEnabled;
                    tile.Logging.IsEnabled = logging.IsLoggingUnlocked;
                    tile.Logging.Click += (_, _) => logging.IsLoggingEnabled = tile.Logging.IsChecked == true;
                    panel.Children.Add(tile.Logging);
                }

                panel.Children.Add(buttons);
                tile.Root.Child = panel;
                mTiles[module.SdkIdentifier] = tile;
                mTilePanel.Children.Add(tile.Root);
                ShowState(tile, (module as IStateModule)?.State ?? ModuleState.Visible);
                RefreshTile(tile);
            }
        }

        private static void ShowState(Tile tile, ModuleState state) =>
            tile.Root.Visibility = state == ModuleState.Visible ? Visibility.Visible : Visibility.Collapsed;

        private static void RefreshTile(Tile tile)
        {
            var version = (tile.Module as IHaveDisplayVersion)?.DisplayVersion ?? tile.Module.Version?.ToString();
            tile.Title.Text = ((tile.Module as IHaveDisplayName)?.DisplayName ?? tile.Module.Name) + "  " + version;
            tile.Image.Source = new BitmapImage(tile.Module.GetCardImage(tile.Health, SystemParameters.HighContrast));
        }

        private void WithTile(SdkIdentifier sdkIdentifier, Action<Tile> action) => Ui(() =>
        {
            if (mTiles.TryGetValue(sdkIdentifier, out var tile))
            {
                action(tile);
            }
        });

        public void UpdateState(SdkIdentifier sdkIdentifier, ModuleState state) => WithTile(sdkIdentifier, tile =>
        {
            if (tile.Module is IStateModule stateModule)
            {
                stateModule.State = state;
            }

            ShowState(tile, state);
            RefreshTile(tile);
        });

        public void UpdateHealth(SdkIdentifier sdkIdentifier, ApplicationHealth health) => WithTile(sdkIdentifier, tile =>
        {
            tile.Health = health;
            RefreshTile(tile);
        });

        public void UpdateModuleMessage(SdkIdentifier sdkIdentifier, string message, string helpText, bool showErrorIcon) => WithTile(sdkIdentifier, tile =>
        {
            tile.Message.Text = (showErrorIcon ? "\u26A0 " : "") + message;
            tile.Message.Foreground = showErrorIcon ? Brushes.DarkRed : Brushes.Black;
            tile.Message.ToolTip = string.IsNullOrEmpty(helpText) ? null : helpText;
            RefreshTile(tile);
        });

        public void UpdateModuleStatusText(SdkIdentifier sdkIdentifier, string statusText) =>
            WithTile(sdkIdentifier, tile => tile.Status.Text = statusText);

        public void UpdateEnabledStatus(SdkIdentifier sdkIdentifier, bool enabled) =>
            WithTile(sdkIdentifier, tile => tile.Logging.IsChecked = enabled);

        public void UpdateUnlockedStatus(SdkIdentifier sdkIdentifier, bool unlocked) =>
            WithTile(sdkIdentifier, tile => tile.Logging.IsEnabled = unlocked);

        public void UpdateModuleContextMenuItem(ContextMenuItem item) => Ui(() =>
        {
            mMenuItems[item.Owner.Name + "/" + item.Id] = item;
            RefreshMenu();
        });

        public void RemoveModuleContextMenuItem(ContextMenuItem item) => Ui(() =>
        {
            mMenuItems.Remove(item.Owner.Name + "/" + item.Id);
            RefreshMenu();
        });

        private void RefreshMenu()
        {
            mMenuPanel.Children.Clear();
            foreach (var item in mMenuItems.Values.OrderBy(i => i.Owner.Name).ThenBy(i => i.RelativeOrder))
            {
                var button = new Button { Content = item.Label + (item.RequiresUAC ? " (admin)" : ""), Margin = new Thickness(4) };
                button.Click += (_, _) => item.ClickEvent?.Invoke(item, EventArgs.Empty);
                mMenuPanel.Children.Add(button);
            }
        }

        public void AddOrUpdate(SdkIdentifier sdkIdentifier, CustomNotification notification) => Ui(() =>
        {
            var key = sdkIdentifier.Name + "/" + notification.Id;
            RemoveNotification(key);
            var view = mViewManager.CreateAndBindViewForModelIfNecessary(notification.ViewModel);
            if (notification.ViewModel is IScreenState screen)
            {
                screen.Closed += (_, _) => Remove(sdkIdentifier, notification.Id);
                screen.Activate();
            }

            mNotifications[key] = (notification, view);
            RefreshNotifications();
        });

        public void Remove(SdkIdentifier sdkIdentifier, string id) => Ui(() =>
        {
            RemoveNotification(sdkIdentifier.Name + "/" + id);
            RefreshNotifications();
        });

        private void RemoveNotification(string key)
        {
            if (mNotifications.TryGetValue(key, out var entry))
            {
                mNotifications.Remove(key);
                (entry.Notification.ViewModel as IScreenState)?.Deactivate();
            }
        }

        private void RefreshNotifications()
        {
            foreach (Border border in mNotificationPanel.Children)
            {
                ((Panel)border.Child).Children.Clear();
            }

            mNotificationPanel.Children.Clear();
            foreach (var entry in mNotifications.Values.OrderByDescending(e => e.Notification.Severity))
            {
                var panel = new DockPanel();
                panel.Children.Add(new TextBlock { Text = entry.Notification.Severity.ToString(), Width = 120 });
                panel.Children.Add(entry.View);
                mNotificationPanel.Children.Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Margin = new Thickness(4), Child = panel });
            }
        }

        public void ShowConsoleWindowPage(ConsoleWindowPage page) => Ui(ShowConsole);

        public void ShowSettingsTab(SdkIdentifier sdkIdentifier) => WithTile(sdkIdentifier, tile =>
        {
            ShowConsole();
            ShowSettings(tile);
        });

        private void ShowConsole()
        {
            if (!mConsoleOpened)
            {
                mConsoleOpened = true;
                FirstActivation?.Invoke();
            }

            if (!mConsole.IsVisible)
            {
                mConsole.Show();
                ConsoleActivated?.Invoke();
            }

            mConsole.Activate();
        }

        private void ShowSettings(Tile tile)
        {
            if (tile.SettingsWindow != null)
            {
                tile.SettingsWindow.Activate();
                return;
            }

            var viewModel = tile.Module.SettingsViewModel;
            var window = new Window { Title = tile.Title.Text, Owner = mConsole, SizeToContent = SizeToContent.WidthAndHeight };
            window.Content = new ScrollViewer { Content = mViewManager.CreateAndBindViewForModelIfNecessary(viewModel), MaxHeight = 700 };
            window.Closed += (_, _) =>
            {
                ((ScrollViewer)window.Content).Content = null;
                tile.SettingsWindow = null;
                (viewModel as IScreenState)?.Deactivate();
            };
            tile.SettingsWindow = window;
            (viewModel as IScreenState)?.Activate();
            window.Show();
        }

        public string SuiteDisplayName
        {
            get => mSuiteDisplayName;
            set
            {
                mSuiteDisplayName = value;
                Ui(() => mConsole.Title = value);
            }
        }

        public void Enable(SuiteFeatureFlags feature) => SetFeatures(mFeatures | feature);

        public void Disable(SuiteFeatureFlags feature) => SetFeatures(mFeatures & ~feature);

        private void SetFeatures(SuiteFeatureFlags features)
        {
            mFeatures = features;
            Ui(() =>
            {
                mFeaturesText.Text = "Features: " + features;
                mSaveReportButton.Visibility = features.HasFlag(SuiteFeatureFlags.ShowSaveReportButton) ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private async Task SaveReport()
        {
            var reports = new List<string>();
            foreach (var collector in mModules.OfType<ILogCollector>())
            {
                reports.Add(await collector.CollectLogs());
            }

            MessageBox.Show("Report saved to:\n" + string.Join("\n", reports), mSuiteDisplayName);
        }

        public void OpenUrl(Uri url) => Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });

        public void UpdateAlerts(SdkIdentifier sdkIdentifier, IEnumerable<IAlert> alerts)
        {
            var list = alerts.ToList();
            Ui(() =>
            {
                mAlerts[sdkIdentifier] = list;
                mAlertsButton.Content = $"Alerts ({mAlerts.Values.Sum(a => a.Count)})";
            });
        }

        public void RegisterAlertViewModel<TAlert, TViewModel>() where TAlert : IAlert =>
            mAlertViewModels[typeof(TAlert)] = typeof(TViewModel);

        private void ShowAlerts()
        {
            var list = new StackPanel();
            foreach (var alert in mAlerts.Values.SelectMany(a => a).OrderByDescending(a => a.DateTime))
            {
                list.Children.Add(new TextBlock { Text = $"{alert.DateTime:g}  {alert.Source?.Name}  {alert.Type}", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 0) });
                var alertType = alert.GetType();
                while (alertType != null && !mAlertViewModels.ContainsKey(alertType))
                {
                    alertType = alertType.BaseType;
                }

                if (alertType != null)
                {
                    var viewModel = mContainer.Resolve(mAlertViewModels[alertType], new TypedParameter(alertType, alert));
                    list.Children.Add(mViewManager.CreateAndBindViewForModelIfNecessary(viewModel));
                }
            }

            new Window { Title = "Alerts", Owner = mConsole, Width = 600, Height = 500, Content = new ScrollViewer { Content = list } }.Show();
        }

        // The dashboard's elevated side, run in this process: the API of the module that has one for the id.
        public Task<string> Invoke(BaseApiDataIn dataIn) => Task.Run(() =>
        {
            var api = mModules.OfType<IElevatedModule>().Select(m => m.GetModuleApi().GetApi(dataIn.ApiId)).FirstOrDefault(a => a != null)
                ?? throw new InvalidOperationException($"No elevated module has the API {dataIn.ApiId}");
            return api(dataIn.GetData());
        });
    }
}
