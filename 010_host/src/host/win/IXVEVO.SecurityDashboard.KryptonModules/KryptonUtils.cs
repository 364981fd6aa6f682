/*
 * Decides once, when the type initializes, whether the module may run, and holds small UI helpers.
 * The gate combines an entry-assembly version check with
 * Utils.IsProductVersionInstalledAndAllowed. Each dialog helper shows a message dialog with the
 * question split into lines and reduces the response to a bool.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IXVEVO.SecurityDashboard.KryptonModules;

public static class KryptonUtils
{
    // Set this to false to completely disable the module.
    static bool allowModuleToRun = CheckRequiredNeoVersion() && Utils.IsProductVersionInstalledAndAllowed();

    private static bool CheckRequiredNeoVersion()
    {
        try
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                return true;

            var neoVersion = assembly.GetName().Version;
            if (neoVersion == null)
                return true;

            var firstGoodVersion = new Version(11, 0, 18, 0);
            var requiredVersion = new Version(11, 0, 18, 323);
            var result = (neoVersion.CompareTo(firstGoodVersion) == 0 || (neoVersion.CompareTo(requiredVersion) >= 0));
            Log.Info($"Checking Neo version {neoVersion} against required version {requiredVersion} - result = {result}");
            return result;
        }
        catch (Exception e)
        {
            Log.Error("Exception checking Neo version: " + e );
        }

        // Reached only after an exception, so a failed check lets the module run.
        return true;
    }

    /// <summary>
    /// Returns the value fixed at type initialization, so version changes made later are not seen.
    /// </summary>
    public static bool AllowModuleToRun()
    {
        return allowModuleToRun;
    }

    /// <summary>
    /// Unlike the two helpers below, this one is not an extension method. It returns true only for
    /// Ok, and any other response yields false.
    /// </summary>
    public static async Task<bool> ConfirmOkCancel(IChildWindowManager childWindowManager, string title, string question)
    {
        var dialogParams = new MessageDialogParameters
        {
            Buttons = MessageDialogParameters.MessageDialogButtons.OkCancel,
            Image = MessageDialogParameters.MessageDialogImage.Question
        };
        var dialogResult = await childWindowManager.ShowMessageDialog(title, question.SplitStringLines(), dialogParams);

        return dialogResult.Response == MessageDialogResult.MessageDialogResponse.Ok;
    }

    public static async Task<bool> ConfirmYesNo(this IChildWindowManager childWindowManager, string title, string question)
    {
        var dialogParams = new MessageDialogParameters
        {
            Buttons = MessageDialogParameters.MessageDialogButtons.YesNo,
            Image = MessageDialogParameters.MessageDialogImage.Question
        };
        var dialogResult = await childWindowManager.ShowMessageDialog(title, question.SplitStringLines(), dialogParams);

        return dialogResult.Response == MessageDialogResult.MessageDialogResponse.Yes;
    }

    /// <summary>
    /// Same flow as ConfirmYesNo, but shows a warning image instead of a question image.
    /// </summary>
    public static async Task<bool> WarnYesNo(this IChildWindowManager childWindowManager, string title, string question)
    {
        var dialogParams = new MessageDialogParameters
        {
            Buttons = MessageDialogParameters.MessageDialogButtons.YesNo,
            Image = MessageDialogParameters.MessageDialogImage.Warning
        };
        var dialogResult = await childWindowManager.ShowMessageDialog(title, question.SplitStringLines(), dialogParams);

        return dialogResult.Response == MessageDialogResult.MessageDialogResponse.Yes;
    }
        
    /// <summary>
    /// When betaName is empty the name comes back unchanged; otherwise the result is name, " - ",
    /// then betaName.
    /// </summary>
    public static string AboutBoxName(this string name)
    {
        string betaName = "".Trim();
        if (betaName == "")
            return name;
        return name + " - " + betaName;
    }

    /// <summary>
    /// Two nulls match and a single null does not. Otherwise DateTime.Compare compares ticks only
    /// and ignores Kind.
    /// </summary>
    public static bool DateTimeMatches(DateTime? dt1, DateTime? dt2)
    {
        if (dt1 == null && dt2 == null)
            return true;

        if (dt1 == null || dt2 == null)
            return false;

        return DateTime.Compare( (DateTime)dt1, (DateTime)dt2) == 0;
    }

    /// <summary>
    /// Moves keyboard focus to the previous element in tab order. A null element is ignored.
    /// </summary>
    public static void MoveFocusBeforeDisable(FrameworkElement element)
    {
        if (element != null)
        {
            var requestPrevious = new TraversalRequest(FocusNavigationDirection.Previous);
            element.MoveFocus(requestPrevious);
        }
    }
}
