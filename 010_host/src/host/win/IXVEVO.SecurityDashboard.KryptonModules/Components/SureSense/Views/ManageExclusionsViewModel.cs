/*
 * Holds the state behind the exclusions dialog: one path list for folders and one for processes,
 * the selected entry in each, and enable flags for four buttons. Adding shows an AddItemView in a
 * loop until the entry passes a list validator or the user cancels, then asks the service to add
 * it. Removing asks for yes/no confirmation first. After a successful service call the list is
 * fetched again, and each change of list or selection recomputes which buttons are enabled.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public class ManageExclusionsViewModel : Screen
    {
        private readonly ISureSenseService mService;
        private readonly IChildWindowManager mChildWindowManager;

        private List<string> mExcludedFolders;
        private List<string> mExcludedProcesses;
        private string mSelectedFolderExclusion;
        private string mSelectedProcessExclusion;

        private bool mAddFolderButtonEnabled;
        private bool mRemoveFolderButtonEnabled;
        private bool mAddProcessButtonEnabled;
        private bool mRemoveProcessButtonEnabled;

        /// <summary>
        /// The lists are stored as passed in until a refresh replaces them.
        /// </summary>
        public ManageExclusionsViewModel(ISureSenseService service, List<string> folders, List<string> processes, IChildWindowManager childWindowManager)
        {
            mService = service;
            // Folders
            mExcludedFolders = folders;
            // Setting the selection through the property runs UpdateExclusionEnableStates, which
            // calls mService, so mService must be assigned before these lines. An empty list gives
            // a null selection and a disabled Remove button.
            SelectedFolderExclusion = ExcludedFolders.FirstOrDefault();
            // Processes
            mExcludedProcesses = processes;
            SelectedProcessExclusion = ExcludedProcesses.FirstOrDefault();
            // Manager
            mChildWindowManager = childWindowManager;
        }

        /// <summary>
        /// Returns the normalized, validated text, or an empty string if the user cancels or
        /// confirms an empty box. Each failed validation shows the dialog again, so the loop ends
        /// on success or cancel.
        /// </summary>
        private async Task<string> GetNewItem(string title, string description, string placeholder, AddItemView.ItemBrowserType itemBrowserType, string[] values, StringListValidator validator)
        {
            string input = placeholder;
            string validatedInput = null;
            while (validatedInput is null)
            {
                // Show dialog and get changes
                var view = new AddItemView(description, input, itemBrowserType);
                // ConfigureAwait(true) resumes on the UI thread, which the next pass needs in
                // order to create another AddItemView control.
                var result = await mChildWindowManager.ShowCustomDialog(title, view).ConfigureAwait(true);
                if (result is not string inputResult || string.IsNullOrEmpty(inputResult))
                {
                    // User cancelled
                    return "";
                }
                // Validate
                validatedInput = await Validate(inputResult, values, -1, validator).ConfigureAwait(true);
            }
            return validatedInput;
        }

        /// <summary>
        /// Normalizes before validating, so the check and the returned value both use the
        /// normalized form; null means the value was rejected.
        /// </summary>
        private async Task<string> Validate(string value, string[] values, int valueIndex, StringListValidator validator)
        {
            value = validator.Normalize(value);
            if (!await validator.Validate(value, values, valueIndex))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Add buttons depend only on whether the service supports exclusions, while Remove buttons
        /// also need a non-empty selection. For example, with exclusions supported and no folder
        /// selected, Add Folder is enabled and Remove Folder is disabled.
        /// </summary>
        private void UpdateExclusionEnableStates()
        {
            // See if SureSense can support exclusions
            bool exclusionsSupported = mService.CanManageExclusions();
            // Setup button enable/disable
            // Folder
            AddFolderButtonEnabled = exclusionsSupported;
            RemoveFolderButtonEnabled = exclusionsSupported && !string.IsNullOrEmpty(mSelectedFolderExclusion);
            // Process
            AddProcessButtonEnabled = exclusionsSupported;
            RemoveProcessButtonEnabled = exclusionsSupported && !string.IsNullOrEmpty(mSelectedProcessExclusion);
        }

        #region Folder Exclusions

        public List<string> ExcludedFolders
        {
            get => mExcludedFolders;
            // Replacing the list raises a change notification; the selection is not touched here.
            set => SetAndNotify(ref mExcludedFolders, value);
        }

        public string SelectedFolderExclusion
        {
            get => mSelectedFolderExclusion;
            set
            {
                // The enable states are recomputed on every set, even when SetAndNotify finds the
                // value unchanged.
                SetAndNotify(ref mSelectedFolderExclusion, value);
                UpdateExclusionEnableStates();
            }
        }

        public bool AddFolderButtonEnabled
        {
            get => mAddFolderButtonEnabled;
            set => SetAndNotify(ref mAddFolderButtonEnabled, value);
        }

        public bool RemoveFolderButtonEnabled
        {
            get => mRemoveFolderButtonEnabled;
            set => SetAndNotify(ref mRemoveFolderButtonEnabled, value);
        }

        /// <summary>
        /// Reloads the folder list from the service. A null result keeps the current list, and any
        /// exception is logged and not rethrown, so callers do not see a refresh failure.
        /// </summary>
        private async Task UpdateFolderExclusions()
        {
            try
            {
                var result = await mService.ExcludedFolders().ConfigureAwait(true);
                if (result is null)
                {
                    return;
                }
                ExcludedFolders = result;
                // Recomputes the button states with a fresh CanManageExclusions answer from the
                // service.
                UpdateExclusionEnableStates();
            }
            catch (Exception e)
            {
                Log.Error("Get folder exclusions failed: " + e);
            }
        }

        public async Task AddFolderExclusion()
        {
            // The same title resource is used for the dialog and passed to the validator, along
            // with messages for invalid, missing and duplicated folders.
            var validator = new FolderListValidator(
                Resources.Resources.Exclusions_AddFolderTitle,
                Resources.Resources.Exclusions_FolderInvalid,
                Resources.Resources.Exclusions_FolderDoesNotExist,
                Resources.Resources.Exclusions_FolderDuplicated,
                mChildWindowManager);
            var newFolder = await GetNewItem(
                Resources.Resources.Exclusions_AddFolderTitle,
                Resources.Resources.Exclusions_AddFolderDescription,
                "c:\\example",
                AddItemView.ItemBrowserType.Folder,
                mExcludedFolders.ToArray(),
                validator).ConfigureAwait(true);
            // An empty result means the user cancelled.
            if (string.IsNullOrEmpty(newFolder))
            {
                return;
            }
            // Folder added to the list
            if (await mService.AddFolderExclusion(newFolder).ConfigureAwait(true))
            {
                await UpdateFolderExclusions().ConfigureAwait(true);
            }
        }

        public async Task RemoveFolderExclusion()
        {
            if (string.IsNullOrEmpty(SelectedFolderExclusion))
            {
                return;
            }
            // The confirmation text is formatted with the selected path, and the dialog title
            // reuses the Remove button's label.
            var confirmation = string.Format(Resources.Resources.Exclusions_Remove_Confirm, SelectedFolderExclusion);
            if (!await KryptonUtils.ConfirmYesNo(mChildWindowManager, Resources.Resources.Exclusions_RemoveFolderButton, confirmation).ConfigureAwait(true))
            {
                return;
            }
            // Folder removed from the list
            if (await mService.RemoveFolderExclusion(SelectedFolderExclusion).ConfigureAwait(true))
            {
                await UpdateFolderExclusions().ConfigureAwait(true);
            }
        }

        #endregion

        #region Process Exclusions

        public List<string> ExcludedProcesses
        {
            get => mExcludedProcesses;
            set => SetAndNotify(ref mExcludedProcesses, value);
        }

        public string SelectedProcessExclusion
        {
            get => mSelectedProcessExclusion;
            set
            {
                SetAndNotify(ref mSelectedProcessExclusion, value);
                UpdateExclusionEnableStates();
            }
        }

        public bool AddProcessButtonEnabled
        {
            get => mAddProcessButtonEnabled;
            set => SetAndNotify(ref mAddProcessButtonEnabled, value);
        }

        public bool RemoveProcessButtonEnabled
        {
            get => mRemoveProcessButtonEnabled;
            set => SetAndNotify(ref mRemoveProcessButtonEnabled, value);
        }

        private async Task UpdateProcessExclusions()
        {
            try
            {
                var result = await mService.ExcludedProcesses().ConfigureAwait(true);
                if (result is null)
                {
                    return;
                }
                // Same refresh rules as UpdateFolderExclusions: null keeps the list, and
                // exceptions are only logged.
                ExcludedProcesses = result;
                UpdateExclusionEnableStates();
            }
            catch (Exception e)
            {
                Log.Error("Get process exclusions failed: " + e);
            }
        }

        public async Task AddProcessExclusion()
        {
            // Same flow as AddFolderExclusion, but with a file validator, the .exe file picker and
            // a placeholder of c:\example.exe.
            var validator = new FileListValidator(
                Resources.Resources.Exclusions_AddProcessTitle,
                Resources.Resources.Exclusions_ProcessInvalid,
                Resources.Resources.Exclusions_ProcessDoesNotExist,
                Resources.Resources.Exclusions_ProcessDuplicated,
                mChildWindowManager);
            var newProcess = await GetNewItem(
                Resources.Resources.Exclusions_AddProcessTitle,
                Resources.Resources.Exclusions_AddProcessDescription,
                "c:\\example.exe",
                AddItemView.ItemBrowserType.File,
                mExcludedProcesses.ToArray(),
                validator).ConfigureAwait(true);
            if (string.IsNullOrEmpty(newProcess))
            {
                return;
            }
            // Process added to the list
            if (await mService.AddProcessExclusion(newProcess).ConfigureAwait(true))
            {
                await UpdateProcessExclusions().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Same flow as RemoveFolderExclusion, using the process selection and messages.
        /// </summary>
        public async Task RemoveProcessExclusion()
        {
            if (string.IsNullOrEmpty(SelectedProcessExclusion))
            {
                return;
            }
            var confirmation = string.Format(Resources.Resources.Exclusions_Remove_Confirm, SelectedProcessExclusion);
            if (!await KryptonUtils.ConfirmYesNo(mChildWindowManager, Resources.Resources.Exclusions_RemoveProcessButton, confirmation).ConfigureAwait(true))
            {
                return;
            }
            // Process removed from the list
            if (await mService.RemoveProcessExclusion(SelectedProcessExclusion).ConfigureAwait(true))
            {
                await UpdateProcessExclusions().ConfigureAwait(true);
            }
        }

        #endregion
    }
}
