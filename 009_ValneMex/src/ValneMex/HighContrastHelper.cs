/*
 * Replaces the app's theme brushes with a fixed black, white and gray palette when Windows high
 * contrast is on. IsHighContrastMode reads the system setting through Windows Forms. Callers then
 * pass a ResourceDictionary to one or more of the three setters, and each setter adds or
 * overwrites string keys in place. The shared and Windows-dialog setters overlap on button and
 * checkbox keys with identical values, so the order of those two calls does not matter. No setter
 * saves earlier values, so leaving high contrast means reloading the original resources.
 */
using System.Windows;
using System.Windows.Media;

namespace ValneMex
{
  public static class HighContrastHelper
  {
    public static bool IsHighContrastMode()
    {
      // The setting is queried fresh on each call and nothing is cached, so the result reflects
      // the setting at that moment; the assembly must reference System.Windows.Forms.
      return System.Windows.Forms.SystemInformation.HighContrast;
    }

    /// <summary>
    /// A null dictionary throws at the first assignment, before anything is written. Otherwise keys
    /// are added or overwritten one by one, and only elements that resolve these keys dynamically,
    /// or that load after this call, show the new brushes.
    /// </summary>
    public static void SetHighContrastSharedStyles(ResourceDictionary resources)
    {
      // Brushes members are frozen shared instances, so the same one can be assigned to many keys
      // and dictionaries.
      resources["HeaderTabColor"] = Brushes.Black;
      resources["HeaderTextColor"] = Brushes.White;
      resources["BgColor"] = Brushes.Black;
      resources["TitleTextColor"] = Brushes.White;
      resources["TextColor"] = Brushes.White;
      resources["DisabledListItemTextColor"] = Brushes.DimGray;
      resources["LineColor"] = Brushes.DimGray;
      resources["ButtonBgColor"] = Brushes.Black;
      resources["ButtonMouseOverBgColor"] = Brushes.Black;
      resources["ButtonPressedBgColor"] = Brushes.Black;
      resources["ButtonDisabledBgColor"] = Brushes.Black;
      resources["ButtonFgColor"] = Brushes.White;
      resources["ButtonDisabledFgColor"] = Brushes.DimGray;
      resources["ButtonBorderColor"] = Brushes.White;
      resources["ButtonMouseOverBorderColor"] = Brushes.DarkGray;
      resources["ButtonPressedBorderColor"] = Brushes.DarkGray;
      resources["ButtonDisabledBorderColor"] = Brushes.DimGray;
      resources["AlternativeButtonBgColor"] = Brushes.Black;
      resources["AlternativeButtonMouseOverBgColor"] = Brushes.Black;
      resources["AlternativeButtonPressedBgColor"] = Brushes.Black;
      resources["AlternativeButtonFgColor"] = Brushes.White;
      resources["AlternativeButtonMouseOverFgColor"] = Brushes.White;
      resources["AlternativeButtonPressedFgColor"] = Brushes.White;
      resources["AlternativeButtonBorderColor"] = Brushes.White;
      resources["AlternativeButtonMouseOverBorderColor"] = Brushes.DarkGray;
      resources["AlternativeButtonPressedBorderColor"] = Brushes.DarkGray;
      resources["ComboOpenColor"] = Brushes.Black;
      resources["ComboPopupColor"] = Brushes.Black;
      // Green is the only non-grayscale color here, and it marks the highlighted combo item.
      resources["ComboHighlightColor"] = Brushes.Green;
      resources["ComboArrowColor"] = Brushes.White;
      resources["ComboArrowMouseOverColor"] = Brushes.White;
      resources["ComboArrowPressedColor"] = Brushes.White;
      resources["ComboArrowDisabledColor"] = Brushes.DimGray;
      resources["CheckboxColor"] = Brushes.White;
      resources["CheckboxMouseOverColor"] = Brushes.DarkGray;
      resources["CheckboxPressedColor"] = Brushes.DarkGray;
      resources["CheckboxDisabledColor"] = Brushes.DimGray;
      // Uniform one-pixel borders on all four sides keep edges visible against the black
      // background.
      resources["ButtonBorderThickness"] = new Thickness(1);
      resources["ComboPopupBorderThickness"] = new Thickness(1);
    }
    
    /// <summary>
    /// Writes only popup, button and checkbox keys; unlike the shared set, it leaves disabled-state
    /// and combo keys untouched.
    /// </summary>
    public static void SetHighContrastWindowsDialogStyles(ResourceDictionary resources)
    {
      resources["PopupBgColor"] = Brushes.Black;
      resources["PopupTitleColor"] = Brushes.White;
      resources["PopupTextColor"] = Brushes.White;
      resources["ButtonBgColor"] = Brushes.Black;
      resources["ButtonMouseOverBgColor"] = Brushes.Black;
      resources["ButtonPressedBgColor"] = Brushes.Black;
      resources["ButtonFgColor"] = Brushes.White;
      resources["ButtonBorderColor"] = Brushes.White;
      resources["ButtonMouseOverBorderColor"] = Brushes.DarkGray;
      resources["ButtonPressedBorderColor"] = Brushes.DarkGray;
      resources["AlternativeButtonBgColor"] = Brushes.Black;
      resources["AlternativeButtonMouseOverBgColor"] = Brushes.Black;
      resources["AlternativeButtonPressedBgColor"] = Brushes.Black;
      resources["AlternativeButtonFgColor"] = Brushes.White;
      resources["AlternativeButtonMouseOverFgColor"] = Brushes.White;
      resources["AlternativeButtonPressedFgColor"] = Brushes.White;
      resources["AlternativeButtonBorderColor"] = Brushes.White;
      resources["AlternativeButtonMouseOverBorderColor"] = Brushes.DarkGray;
      resources["AlternativeButtonPressedBorderColor"] = Brushes.DarkGray;
      resources["CheckboxColor"] = Brushes.White;
      resources["CheckboxMouseOverColor"] = Brushes.DarkGray;
      resources["CheckboxPressedColor"] = Brushes.DarkGray;
      resources["ButtonBorderThickness"] = new Thickness(1);
    }
    
    /// <summary>
    /// Uses ButtonMouseOverColor and ButtonPressedColor for hover and press backgrounds instead of
    /// the Bg-suffixed keys the other two methods set, and adds popup border and close-button keys.
    /// </summary>
    public static void SetHighContrastCustomDialogStyles(ResourceDictionary resources)
    {
      resources["PopupBgColor"] = Brushes.Black;
      resources["PopupBorderColor"] = Brushes.White;
      resources["PopupTitleColor"] = Brushes.White;
      resources["PopupTextColor"] = Brushes.White;
      resources["ButtonBgColor"] = Brushes.Black;
      resources["ButtonFgColor"] = Brushes.White;
      resources["ButtonMouseOverColor"] = Brushes.Black;
      resources["ButtonPressedColor"] = Brushes.Black;
      resources["ButtonBorderColor"] = Brushes.White;
      resources["ButtonMouseOverBorderColor"] = Brushes.DarkGray;
      resources["ButtonPressedBorderColor"] = Brushes.DarkGray;
      resources["CheckboxColor"] = Brushes.White;
      resources["CheckboxMouseOverColor"] = Brushes.DarkGray;
      resources["CheckboxPressedColor"] = Brushes.DarkGray;
      resources["CloseButtonColor"] = Brushes.White;
      resources["CloseButtonMouseOverColor"] = Brushes.DarkGray;
      resources["CloseButtonPressedColor"] = Brushes.DarkGray;
      resources["ButtonBorderThickness"] = new Thickness(1);
    }
  }
}
