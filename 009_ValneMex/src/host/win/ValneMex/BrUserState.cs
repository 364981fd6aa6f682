/*
 * Two abstract bases of BrUserState sort user states into blocked ones and checking ones. A
 * blocked state uses the ActionRequired tray type and is never temporary. Subclasses write its
 * status and help text into the protected fields, and it carries expected and irrelevant flags. A
 * checking state uses SystemConfiguring, is always temporary and may carry a progress object.
 */
using System;

namespace ValneMex
{
    public abstract class BrUserStateBlocked : BrUserState
    {
        public override String StatusString {
            get { return mStatusString; }
        }
        public override String HelpString {
            get { return mHelpString; }
        }

        public bool IsExpected { get; protected set; } = false;
        public bool IsIrrelevant { get; protected set; } = false;
        public override bool Temporary { get { return false; } }

        protected string mStatusString = "";
        protected string mHelpString = "";

        public BrUserStateBlocked(ManageabilityLib.UserState state) : base(state, TrayStateType.ActionRequired) { }
        public BrUserStateBlocked() {}

        public override string ToString()
        {
            return base.ToString() + "[IsExpected: " + IsExpected.ToString() + ", IsIrrelevant: " + IsIrrelevant.ToString() + "]";
        }
    }

    public abstract class BrUserStateChecking : BrUserState
    {
        public BrStateProgress Progress { get; protected set; } = null;
        public override bool Temporary { get { return true; } }
        public BrUserStateChecking(ManageabilityLib.UserState state) : base(state, TrayStateType.SystemConfiguring) { }
        public BrUserStateChecking() {}

        public override string ToString()
        {
            // When Progress is null, the null-conditional gives null, so the progress part of the
            // text comes out empty.
            return base.ToString() + "[Progress: " + Progress?.ToString() + "]";
        }
    }
}
