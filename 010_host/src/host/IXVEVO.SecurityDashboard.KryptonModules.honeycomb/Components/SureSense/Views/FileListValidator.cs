/*
 * Validates one entry of an editable list of file or folder paths and reports each rejection in a
 * dialog. The abstract base runs its checks in a fixed order (invalid characters, duplicate,
 * ancestor, existence) and stops at the first failure. Subclasses supply the existence test, and
 * the folder subclass also supplies the ancestor test and trailing-separator trimming. Normalize
 * trims and lowercases entries.
 */
using System.IO;
using System.Threading.Tasks;

using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public abstract class FileFolderListValidator : StringListValidator
    {
        // Instance vars
        protected string mCaption;
        protected string mTextInvalid;
        protected string mTextDoesNotExist;
        protected string mTextDuplicateValue;
        protected char[] mInvalidChars;
        protected readonly IChildWindowManager mChildWindowManager;

        // Constructor
        public FileFolderListValidator(string caption, string textInvalid, string textDoesNotExist, string textDuplicateValue, IChildWindowManager childWindowManager)
        {
            mCaption = caption;
            mTextInvalid = textInvalid;
            mTextDoesNotExist = textDoesNotExist;
            mTextDuplicateValue = textDuplicateValue;
            // The invalid characters come from the platform's path rules and are read once per
            // validator.
            mInvalidChars = Path.GetInvalidPathChars();
            mChildWindowManager = childWindowManager;
        }

        // Validate the specified path
        public override async Task<bool> Validate(string v, string[] values, int index)
        {
            if (v.IndexOfAny(mInvalidChars) >= 0)
            {
                // This is an invalid path
                await mChildWindowManager.ShowMessageDialog(mCaption, mTextInvalid, MessageDialogParameters.SimpleError());
                return false;
            }

            if (IsDuplicate(v, values, index))
            {
                // This is a duplicate path
                await mChildWindowManager.ShowMessageDialog(mCaption, mTextDuplicateValue, MessageDialogParameters.SimpleError());
                return false;
            }

            // An ancestor conflict reuses the duplicate message, so the user sees the same text
            // for both cases.
            if (HasAncestor(v, values, index))
            {
                // This path has an ancestor
                await mChildWindowManager.ShowMessageDialog(mCaption, mTextDuplicateValue, MessageDialogParameters.SimpleError());
                return false;
            }

            // A missing path is not a hard failure: it only raises a warning, and a Yes answer
            // lets the entry pass.
            if (!CheckExists(v))
            {
                // This path does not exist and the user does not want to use it
                if (!await mChildWindowManager.WarnYesNo(mCaption, mTextDoesNotExist))
                {
                    return false;
                }
            }

            // Everything passed
            return true;
        }

        // Normalize
        public override string Normalize(string v)
        {
            return v.Trim().ToLowerInvariant();
        }

        // Default "no ancestor" code
        public virtual bool HasAncestor(string path, string[] values, int index)
        {
            // Base default with no ancestor check; FileListValidator keeps it and
            // FolderListValidator overrides it.
            return false;
        }

        // File/Folder check
        public abstract bool CheckExists(string path);
    }

    public class FileListValidator : FileFolderListValidator
    {
        // Constructor
        public FileListValidator(string caption, string textInvalid, string textDoesNotExist, string textDuplicateValue, IChildWindowManager childWindowManager)
            : base(caption, textInvalid, textDoesNotExist, textDuplicateValue, childWindowManager) { }

        // File exist check
        public override bool CheckExists(string path)
        {
            return File.Exists(path);
        }
    }

    public class FolderListValidator : FileFolderListValidator
    {
        // Constructor
        public FolderListValidator(string caption, string textInvalid, string textDoesNotExist, string textDuplicateValue, IChildWindowManager childWindowManager)
            : base(caption, textInvalid, textDoesNotExist, textDuplicateValue, childWindowManager) { }

        // Normalize
        public override string Normalize(string v)
        {
            // Path.TrimEndingDirectorySeparator (not in net48): one trailing separator off, unless it is the root ("\\", "c:\\").
            string n = base.Normalize(v);
            // Examples after base normalization: "c:\temp\" becomes "c:\temp"; "c:\" stays as the
            // drive root; "\" stays because its length is 1. Only one separator is removed, so
            // "c:\temp\\" becomes "c:\temp\".
            return n.Length > 1 && (n.EndsWith("\\") || n.EndsWith("/")) && !(n.Length == 3 && n[1] == ':') ? n.Substring(0, n.Length - 1) : n;
        }

        // Ancestor check
        public override bool HasAncestor(string path, string[] values, int index)
        {
            if (values == null)
            {
                return false;
            }

            // Every other entry is tested as a possible ancestor of path; the entry at index is
            // skipped so it cannot match itself.
            for (int loop = 0; loop < values.Length; loop++)
            {
                if ((loop != index) && IsAncestor(values[loop], path))
                {
                    return true;
                }
            }

            return false;
        }

        // Is ancestor_path an ancestor of this_path?
        private bool IsAncestor(string ancestor_path, string this_path)
        {
            // Check for trailing '\' for folders
            if (ancestor_path.EndsWith("\\") == false)
            {
                ancestor_path += @"\";
            }
            if (this_path.EndsWith("\\") == false)
            {
                this_path += @"\";
            }

            // Adding a separator to both sides makes the prefix test respect folder boundaries:
            // "c:\temp" is an ancestor of "c:\temp\sub" but not of "c:\temporary", and an equal
            // path counts as an ancestor. The match is case-sensitive.
            return this_path.StartsWith(ancestor_path);
        }

        // Folder exist check
        public override bool CheckExists(string path)
        {
            // A folder entry passes the existence test only when Directory.Exists finds a
            // directory; a file at that path does not count.
            return Directory.Exists(path);
        }
    }
}
