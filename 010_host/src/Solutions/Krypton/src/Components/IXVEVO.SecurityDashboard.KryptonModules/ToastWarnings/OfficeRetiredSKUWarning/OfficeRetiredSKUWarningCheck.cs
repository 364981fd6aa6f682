/*
 * Decides on each call whether to raise a persistent Windows toast warning about a retired Office
 * SKU, using boolean properties read through CppLibs. Check reads the notification setting, the
 * retired-SKU state, the vSentry setting and a shown flag. It shows the toast and sets the flag
 * when a warning is due but not yet shown, and clears the flag when no warning is due. Any
 * exception is logged and swallowed.
 */
using System;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using Microsoft.Toolkit.Uwp.Notifications;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.OfficeRetiredSKUWarning;

public class OfficeRetiredSKUWarningCheck
{
  private readonly ISureClickService mSureClickService;

  private bool mFinished;

  public OfficeRetiredSKUWarningCheck(ISureClickService sureClickService)
  {
    this.mSureClickService = sureClickService;
    // In retail demo mode the check is marked finished at construction, so every Check call
    // returns at once.
    this.mFinished = CppLibs.IsRetailDemoMode();
  }

  public void Check()
  {
    if (this.mFinished)
      return;

    try
    {
      if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowOfficeRetiredSKUNotifications"))
        return;
      bool isOfficeRetired = CppLibs.IsOfficeRetired();
      Log.Verbose("Office retired SKU detected: " + isOfficeRetired.ToString());
      bool shouldBeShown = isOfficeRetired && CppLibs.GetPropertyBoolean("vSentry.Enabled");
      bool isShown = CppLibs.GetPropertyBoolean("UserInteraction.OfficeRetiredSKUMessageShown");
      // Example: retired with vSentry on and the flag false gives a toast and sets the flag to
      // true. Later, with Office no longer retired and the flag true, the flag is cleared so a
      // future retirement warns again.
      if (shouldBeShown && !isShown)
      {
        this.ShowOfficeRetiredSKUWarning();
        // The flag is set even when the toast was skipped or failed, because
        // ShowOfficeRetiredSKUWarning handles those cases itself.
        CppLibs.SetProperty("UserInteraction.OfficeRetiredSKUMessageShown", true);
      }
      else
      {
        if (shouldBeShown || !isShown)
          return;
        CppLibs.SetProperty("UserInteraction.OfficeRetiredSKUMessageShown", false);
      }
    }
    catch (Exception ex)
    {
      Log.Error("Exception updating Office retired SKU warning state: " + ex.Message);
    }
  }

  private void ShowOfficeRetiredSKUWarning()
  {
    if (!CppLibs.AllowReminderPopups())
    {
      return;
    }
    else
    {
      Log.Event("Showing office retired SKU warning toast");
      try
      {
        ToastContentBuilder permanentToast = WindowsNotification.MakePermanentToast("officeRetiredSKUWarning", Resources.Toast_OfficeRetiredSKUDetail);
        // Enterprise products get the admin text line, and others get the non-admin text.
        if (CppLibs.IsEnterpriseProduct())
          permanentToast.AddText(Resources.Toast_OfficeRetiredSKUAdminText, new AdaptiveTextStyle?(), new bool?(), new int?(), new int?(), new AdaptiveTextAlign?(), (string) null);
        else
          permanentToast.AddText(Resources.Toast_OfficeRetiredSKUNonAdminText, new AdaptiveTextStyle?(), new bool?(), new int?(), new int?(), new AdaptiveTextAlign?(), (string) null);
        WindowsNotification.ShowToast(permanentToast, "officeRetiredSKUWarning", true);
      }
      catch (Exception ex)
      {
        Log.Error("Failed to show windows notification: " + ex.Message);
      }
    }
  }
}
