/*
 * Counts the VMs of one snapshot by basic state and by the kind of application they display, then
 * formats the state counts into a one-line summary. The constructor does all the counting in a
 * single pass over the VmDetail sequence, and every counter is a public field that is filled only
 * there. Each VM adds one to mVmsTotal and exactly one basic-state counter, so those counters sum
 * to the total. Kind counters grow only for VMs with ShowThumbnail set and a recognised
 * ActiveType, and mVmsKindInUse is computed last from four of them. VmStateSummary reads the state
 * counters and lists only those above zero.
 */
using System.Collections.Generic;
using ManageabilityLib;

namespace BellaLia
{
    public class OverallStat
    {
        /// <summary>
        /// Total number of microVMs.
        /// </summary>
        public int mVmsTotal; 

        /// <summary>
        /// Actively used microVMs. Includes the following kinds:
        ///  - mVmsKindBrowser
        ///  - mVmsKindDocument
        ///  - mVmsKindPreview
        ///  - mVmsKindExternal (this means LAVA containing an eTrust)
        /// </summary>
        public int mVmsKindInUse;
        
        /// <summary>
        /// BHOST_SYNC_PROXY_TYPE_BROWSER_KEYBOARD_CLIPBOARD_REALM. Displaying a Web site.
        /// </summary>
        public int mVmsKindBrowser;

        /// <summary>
        /// BHOST_SYNC_PROXY_TYPE_DOCUMENT_READ_WRITE_REALM. Displaying a document (either read-only or
        /// read/write document).
        /// </summary>
        public int mVmsKindDocument;

        /// <summary>
        /// BHOST_SYNC_PROXY_TYPE_PREVIEW_REALM. Displaying read-only document (e.g., PDF).
        /// </summary>
        public int mVmsKindPreview;
        /// <summary>
        /// BHOST_SYNC_PROXY_TYPE_EXTERNAL_APP_CLIPBOARD_REALM. Displaying a container file (e.g., ZIP).
        /// </summary>
        public int mVmsKindExternal;
        /// <summary>
        /// BHOST_SYNC_PROXY_TYPE_LUANCHER_APP_CLIPBOARD_REALM or
        /// BHOST_SYNC_PROXY_TYPE_EXPLORER_APP_CLIPBOARD_REALM (running the launcher, which is protected
        /// mode).
        /// </summary>
        public int mVmsKindProtected;
        /// <summary>
        /// VMs in an unknown basic state.
        /// </summary>
        public int mVmsUnknown;

        /// <summary>
        /// One counter per VMBasicState value handled in the constructor; states it does not handle
        /// go to mVmsUnknown instead.
        /// </summary>
        public int mVmsInit;
        public int mVmsRunning;
        public int mVmsCPUThrottling;
        public int mVmsLowPriority;
        public int mVmsPaused;
        public int mVmsSuspended;
        public int mVmsAborted;
        public int mVmsDestroyed;


        /// <summary>
        /// Count all microVMs in a given application state.
        /// </summary>
        /// <param name="vmDetails">All currently running VM's set.</param>
        /// <returns>A "statistics" class.</returns>
        public OverallStat(IEnumerable<VmDetail> vmDetails)
        {
            // Trace for three VMs, running with a browser thumbnail, paused with a protected
            // terminal, and init without a thumbnail: total 3, running 1, paused 1, init 1,
            // browser 1, protected 1, in use 1.
            foreach (var vmdet in vmDetails)
            {
                mVmsTotal++;
                switch (vmdet.BasicState)
                {
                    case VMBasicState.VM_BASIC_STATE_INIT:
                    {
                        mVmsInit++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_RUNNING:
                    {
                        mVmsRunning++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_THROTTLING:
                    {
                        mVmsCPUThrottling++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_LOW_PRIORITY:
                    {
                        mVmsLowPriority++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_PAUSED:
                    {
                        mVmsPaused++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_SUSPENDED:
                    {
                        mVmsSuspended++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_ABORTED:
                    {
                        mVmsAborted++;
                        break;
                    }
                    case VMBasicState.VM_BASIC_STATE_DESTROYED:
                    {
                        mVmsDestroyed++;
                        break;
                    }
                        
                    default:
                    {
                        // unknown state - something we don't know about
                        mVmsUnknown++;
                        break;
                    }
                }

                // VMs without a thumbnail, and thumbnailed ones whose type is not listed below,
                // count in no kind counter, so the kind counters can add up to less than
                // mVmsTotal.
                if (vmdet.ShowThumbnail)
                {
                    switch (vmdet.ActiveType)
                    {
                        case ManageabilityLib.AppType.APP_TYPE_SYS_FIREFOX:
                        case ManageabilityLib.AppType.APP_TYPE_SYS_BRIST:
                        {
                            mVmsKindBrowser++;
                            break;
                        }
                        case ManageabilityLib.AppType.APP_TYPE_DOCUMENT:
                        {
                            mVmsKindDocument++;
                            break;
                        }
                        case ManageabilityLib.AppType.APP_TYPE_PREVIEW:
                        {
                            mVmsKindPreview++;
                            break;
                        }
                        // A terminal app counts as protected or external, depending on the VM's
                        // Protected flag, never as both.
                        case ManageabilityLib.AppType.APP_TYPE_POOR_MANS_TERMINAL:
                        {
                            if (vmdet.Protected)
                            {
                                mVmsKindProtected++;
                            }
                            else
                            {
                                mVmsKindExternal++;
                            }

                            break;
                        }
                    }
                }
            }

            // Protected VMs are left out of the in-use sum.
            mVmsKindInUse = mVmsKindBrowser + mVmsKindDocument + mVmsKindPreview + mVmsKindExternal;
        }

        /// <summary>
        /// Adds a "key: value" entry only for counts above zero, so empty states never appear in
        /// the summary.
        /// </summary>
        private static void AddNonZeroValue(ref List<string> details, string key, int value)
        {
            if (value > 0)
            {
                details.Add(string.Format("{0}: {1}", key, value.ToString()));
            }
        }

        /// <summary>
        /// Produces the total label, a colon and the total, followed by the non-zero states in
        /// parentheses, e.g. "&lt;total&gt;: 3 (&lt;running&gt;: 1, &lt;paused&gt;: 1,
        /// &lt;init&gt;: 1)"; kind counters are not included.
        /// </summary>
        public string VmStateSummary()
        {
            string val = string.Format("{0}: {1}", Properties.Resources.TotalMicroVMs, mVmsTotal);
            List<string> withData = new List<string>();
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateRunningText, mVmsRunning);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStatePausedText, mVmsPaused);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateSuspendedText, mVmsSuspended);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateAbortedText, mVmsAborted);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateDestroyedText, mVmsDestroyed);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateInitText, mVmsInit);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateUnknownText, mVmsUnknown);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateCPUThrottling, mVmsCPUThrottling);
            AddNonZeroValue(ref withData, Properties.InvariantResources.VmBasicStateLowPriority, mVmsLowPriority);
            // With no VMs, or with every state counter at zero, only the total part is returned,
            // with no parentheses.
            if (withData.Count > 0)
            {
                val += " (";
                val += string.Join(", ", withData.ToArray());
                val += ")";
            }

            return val;
        }
    }
}
