/*
 * Shows the details of a Sure Sense alert and the actions a user can take on it. The view only
 * sets its three button icons. The view model reads the alert once in its constructor: it copies
 * the file path, hash and process list, looks up a threat name, and decides which of the delete,
 * restore, view-securely and add-exclusion buttons to show. The button methods then hand the
 * stored path and hash, or the culprit process names, to the Sure Sense or Sure Click service;
 * only adding exclusions asks for confirmation first.
 */
using ValneMex;
using ValneMex.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using Stylet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Alerts
{
    /// <summary>
    /// Interaction logic for SureSenseAlertView.xaml
    /// </summary>
    public partial class SureSenseAlertView : UserControl
    {
        public SureSenseAlertView()
        {
            InitializeComponent();

            // All three buttons get the same 16x16 icon, and each one is loaded by its own call.
            DeleteButtonIcon.Source = IconHelper.LoadIconBitmapSource(IconHelper.IconType.VISTA, IconHelper.IconSize._16x16);
            RestoreButtonIcon.Source = IconHelper.LoadIconBitmapSource(IconHelper.IconType.VISTA, IconHelper.IconSize._16x16);
            AddExclusionButtonIcon.Source = IconHelper.LoadIconBitmapSource(IconHelper.IconType.VISTA, IconHelper.IconSize._16x16);
        }
    }

    class SureSenseAlertViewModel : Screen
    {
        readonly ISureSenseService mSureSenseService;
        readonly SureClick.ISureClickService mSureClickService;
        readonly IChildWindowManager mChildWindowManager;

        /// <summary>
        /// Starts collapsed. This is the only visibility with a backing field and change
        /// notification; the others are plain properties set once in the constructor.
        /// </summary>
        Visibility mAddExclusionVisibility = Visibility.Collapsed;

        // Class vars
        SecurityAlert.DetectionType AlertDetectionType;

        // Properties
        public List<ProcessInfo> ProcessInfos { get; set; }
        public bool HasProcesses { get; set; }
        public List<string> ProcessNames { get; set; } = [];
        public string FilePath { get; set; }
        public string FileHash { get; set; }
        public string ThreatName { get; set; }
        public Visibility DeleteFileVisibility { get; set; }
        public Visibility RestoreFileVisibility { get; set; }
        public Visibility ViewSecurelyVisibility { get; set; }
        public Visibility AddExclusionVisibility 
        { 
            get => mAddExclusionVisibility; 
            set => SetAndNotify(ref mAddExclusionVisibility, value); 
        }

        // Constructor
        public SureSenseAlertViewModel(SureSenseAlert alert, ISureSenseService sureSenseService, SureClick.ISureClickService sureClickService, KryptonModules.Alerts.IKryptonAlertService kryptonAlertService, IChildWindowManager childWindowManager)
        {
            mSureSenseService = sureSenseService;
            mSureClickService = sureClickService;
            mChildWindowManager = childWindowManager;

            AlertDetectionType = alert.Details.AlertDetectionType;

            ProcessInfos = alert.Details.AlertProcesses;
            // ProcessNames is built in the same order as ProcessInfos, with the suspect suffix
            // added to each culprit, so a culprit "a.exe" is listed as "a.exe" followed by a space
            // and the suffix text.
            HasProcesses = (ProcessInfos.Count > 0);
            foreach (ValneMex.ProcessInfo info in ProcessInfos)
            {
                string name = info.ProcessName;
                if (info.IsCulprit == true)
                {
                    name += " " + Resources.Resources.AlertDetails_SuspectSuffix;
                }
                ProcessNames.Add(name);
            }

            FilePath = alert.Details.AlertFilePath;
            FileHash = alert.Details.AlertFileHash;
            // The threat name is looked up by the file hash, not by the path.
            ThreatName = kryptonAlertService.GetThreatName(FileHash);

            // A file action needs both a File detection and a path; a File alert with an empty
            // path hides delete, restore and view securely alike.
            bool is_file = ((AlertDetectionType == SecurityAlert.DetectionType.File) && (string.IsNullOrEmpty(FilePath) == false));

            // Setup the visibilities
            DeleteFileVisibility = Helpers.BoolToVisiblity(is_file);

            // Show the optional Restore buttons
            bool can_restore = CppLibs.GetPropertyBoolean("SureSense.Restore.AllowLocal");
            // Restore needs the local-restore property in addition to the file test.
            RestoreFileVisibility = Helpers.BoolToVisiblity(is_file && can_restore);

            // Show View Securely, if the service is operational
            ViewSecurelyVisibility = Helpers.BoolToVisiblity(is_file && mSureClickService.CanViewSecurely(FilePath));

            // Show Add Exclusion
            bool can_add_exclusion = (AlertDetectionType == SecurityAlert.DetectionType.Behavior) && HasProcesses && AnyCulpritProcesses() && mSureSenseService.ShowExclusions();
            // Add exclusion shows only for a Behavior detection that has processes, at least one
            // of them a culprit, and only when the Sure Sense service allows exclusions; a File
            // detection never shows it.
            AddExclusionVisibility = Helpers.BoolToVisiblity(can_add_exclusion);
        }

        public void DeleteFile()
        {
            mSureSenseService.DeleteFile(FilePath, FileHash);
        }

        public void RestoreFile()
        {
            mSureSenseService.RestoreFile(FilePath, FileHash);
        }

        public void ViewSecurely()
        {
            mSureClickService.ViewQuarantinedFile(FilePath, FileHash);
        }

        /// <summary>
        /// Stops at the first process flagged as a culprit; an empty list returns false.
        /// </summary>
        private bool AnyCulpritProcesses()
        {
            foreach (ValneMex.ProcessInfo info in ProcessInfos)
            {
                // Is this the one that is considered to be the cause of the alert?
                if (info.IsCulprit == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After a Yes, asks the service to exclude each culprit process in list order, awaiting
        /// one request before the next, and tallies the results; processes that are not culprits
        /// are skipped.
        /// </summary>
        public async Task AddExclusions()
        {
            bool confirmed = await mChildWindowManager.ConfirmYesNo(Resources.Resources.AlertActions_AddExclusion, Resources.Resources.AlertActions_AddExclusion_Confirm);
            if (confirmed == false)
            {
                return;
            }

            bool exclusionAdded = false;
            bool exclusionExists = false;
            bool exclusionFailed = false;

            // Step through the process list
            foreach (ValneMex.ProcessInfo info in ProcessInfos)
            {
                // Is this the one that is considered to be the cause of the alert?
                if (info.IsCulprit == true)
                {
                    // Add exclusion for this process
                    ISureSenseService.AddExclusionResult result = await mSureSenseService.AddProcessExclusionIfRequired(info.ProcessName);
                    switch (result)
                    {
                        case ISureSenseService.AddExclusionResult.Added:
                            exclusionAdded = true;
                            break;

                        case ISureSenseService.AddExclusionResult.Exists:
                            exclusionExists = true;
                            break;

                        case ISureSenseService.AddExclusionResult.Failed:
                            exclusionFailed = true;
                            break;
                    }
                }
            }

            // The information dialog appears only when every culprit came back as Exists. With two
            // culprits, Added plus Exists shows nothing, and any Failed result also shows nothing.
            if ((exclusionAdded == false) && (exclusionExists == true) && (exclusionFailed == false))
            {
                // All requested exclusions already exist
                await mChildWindowManager.ShowMessageDialog(ValneMex.Properties.Resources.DisplayName_SureSense, Resources.Resources.AlertActions_AddExclusion_Exists, Sdk.UI.ChildWindow.MessageDialogParameters.SimpleInformation());
            }
        }
    }
}
