/*
 * Chooses colors for WPF dialogs from the Windows accessibility and personalization settings. High
 * contrast is checked first and always wins over dark mode. Dark mode comes from a per-user
 * registry value, and any failure to read it counts as light mode. The two Set methods write
 * brushes and a border thickness under fixed string keys into a dictionary the caller supplies.
 * When no branch applies they write nothing, so existing entries stay as they were.
 * RequiresThemeChange filters preference-change categories so callers know when to run the Set
 * methods again.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Media;

namespace ValneMex
{
    public static class ThemeHelper
    {
        /// <summary>
        ///     If we are in high contrast mode in the Windows accessibility options.
        /// </summary>
        public static bool IsHighContrastMode()
        {
            // Read fresh on every call with no caching, so a toggle in the accessibility options
            // is seen the next time any method here runs.
            return System.Windows.Forms.SystemInformation.HighContrast;
        }

        /// <summary>
        /// Returns true only when high contrast is off and the registry value is an int equal to 0.
        /// </summary>
        public static bool IsWindowsDarkMode()
        {
            // in high contrast mode, just set the colors only as the regular color scheme
            // completely fails to be applied in high contrast mode.
            if (IsHighContrastMode()) { return false; }

            // Any exception from the registry lookup is swallowed and treated as light mode, so
            // theme detection never stops a dialog from opening.
            try
            {
                // The is-int pattern fails on null or any non-int result, giving false. For
                // example, a stored 0 yields true, while 1 or a missing value yields false.
                return Utils.GetHKCUValue(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme") is int value &&
                    value == 0;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Determines if a change in a given user preference category requires a theme change.
        /// </summary>
        /// <param name="category">The user preference category that has changed.</param>
        /// <returns>True if the preference category requires a theme change, otherwise false.</returns>
        public static bool RequiresThemeChange(UserPreferenceCategory category)
        {
            // Every other category, such as Color or Desktop, returns false and does not cause a
            // restyle.
            return category == UserPreferenceCategory.Accessibility ||
                   category == UserPreferenceCategory.General;
        }

        /// <summary>
        /// Fills the keys used by Windows-style dialogs, including the alternative button set. In
        /// light mode, with neither high contrast nor dark mode, the dictionary is left untouched.
        /// </summary>
        public static void SetWindowsDialogStyles(ResourceDictionary resources)
        {
            if (IsHighContrastMode())
            {
                // high contrast mode
                resources["PopupBgColor"] = SystemColors.WindowBrush;
                // The SystemColors properties give brushes for the colors in effect when read.
                // Later system color changes only show up if this method is called again.
                resources["PopupTitleColor"] = SystemColors.WindowTextBrush;
                resources["PopupTextColor"] = SystemColors.WindowTextBrush;
                resources["ButtonBgColor"] = SystemColors.ControlBrush;
                resources["ButtonMouseOverBgColor"] = SystemColors.ControlBrush;
                resources["ButtonPressedBgColor"] = SystemColors.ControlBrush;
                resources["ButtonFgColor"] = SystemColors.ControlTextBrush;
                resources["ButtonBorderColor"] = SystemColors.ControlTextBrush;
                // The mouse-over and pressed backgrounds equal the normal background, so the gray
                // border is the only hover and press feedback in high contrast.
                resources["ButtonMouseOverBorderColor"] = SystemColors.GrayTextBrush;
                resources["ButtonPressedBorderColor"] = SystemColors.GrayTextBrush;
                resources["AlternativeButtonBgColor"] = SystemColors.ControlBrush;
                resources["AlternativeButtonMouseOverBgColor"] = SystemColors.ControlBrush;
                resources["AlternativeButtonPressedBgColor"] = SystemColors.ControlBrush;
                resources["AlternativeButtonFgColor"] = SystemColors.ControlTextBrush;
                resources["AlternativeButtonMouseOverFgColor"] = SystemColors.ControlTextBrush;
                resources["AlternativeButtonPressedFgColor"] = SystemColors.ControlTextBrush;
                resources["AlternativeButtonBorderColor"] = SystemColors.ControlTextBrush;
                resources["AlternativeButtonMouseOverBorderColor"] = SystemColors.GrayTextBrush;
                resources["AlternativeButtonPressedBorderColor"] = SystemColors.GrayTextBrush;
                resources["CheckboxColor"] = SystemColors.ControlTextBrush;
                resources["CheckboxMouseOverColor"] = SystemColors.GrayTextBrush;
                resources["CheckboxPressedColor"] = SystemColors.GrayTextBrush;
                // Both branches set a one-unit border so buttons stay visible against a background
                // of the same color.
                resources["ButtonBorderThickness"] = new Thickness(1);
            }
            else if (IsWindowsDarkMode())
            {

                // dark mode colors
                resources["PopupBgColor"] = System.Windows.Media.Brushes.Black;
                // Dark mode uses fixed WPF brushes rather than system colors, so it is the same on
                // every machine whatever the accent or palette.
                resources["PopupTitleColor"] = System.Windows.Media.Brushes.White;
                resources["PopupTextColor"] = System.Windows.Media.Brushes.White;

                // button new style
                resources["ButtonBgColor"] = System.Windows.Media.Brushes.Black;
                resources["ButtonMouseOverBgColor"] = System.Windows.Media.Brushes.Black;
                resources["ButtonPressedBgColor"] = System.Windows.Media.Brushes.Black;
                resources["ButtonFgColor"] = System.Windows.Media.Brushes.White;
                resources["ButtonBorderColor"] = System.Windows.Media.Brushes.White;
                // As in high contrast, only the border changes on hover and press, here from White
                // to DarkGray, while the background stays Black.
                resources["ButtonMouseOverBorderColor"] = System.Windows.Media.Brushes.DarkGray;
                resources["ButtonPressedBorderColor"] = System.Windows.Media.Brushes.DarkGray;


                // alternative button style
                resources["AlternativeButtonBgColor"] = System.Windows.Media.Brushes.Black;
                resources["AlternativeButtonMouseOverBgColor"] = System.Windows.Media.Brushes.Black;
                resources["AlternativeButtonPressedBgColor"] = System.Windows.Media.Brushes.Black;
                resources["AlternativeButtonFgColor"] = System.Windows.Media.Brushes.White;
                resources["AlternativeButtonMouseOverFgColor"] = System.Windows.Media.Brushes.White;
                resources["AlternativeButtonPressedFgColor"] = System.Windows.Media.Brushes.White;
                resources["AlternativeButtonBorderColor"] = System.Windows.Media.Brushes.White;
                resources["AlternativeButtonMouseOverBorderColor"] = System.Windows.Media.Brushes.DarkGray;
                // The alternative buttons match the normal buttons in every dark mode color, so
                // the two styles look the same in this branch.
                resources["AlternativeButtonPressedBorderColor"] = System.Windows.Media.Brushes.DarkGray;

                // checkbox style
                resources["CheckboxColor"] = System.Windows.Media.Brushes.White;
                resources["CheckboxMouseOverColor"] = System.Windows.Media.Brushes.DarkGray;
                resources["CheckboxPressedColor"] = System.Windows.Media.Brushes.DarkGray;

                // button border thickness
                resources["ButtonBorderThickness"] = new Thickness(1);
            }
        }

        /// <summary>
        /// Writes only in high contrast mode; in both dark and light mode the custom dialog keeps
        /// its own colors. Its key set differs from the Windows set: it adds PopupBorderColor and
        /// the close-button keys, uses ButtonMouseOverColor in place of ButtonMouseOverBgColor, and
        /// has no alternative button keys.
        /// </summary>
        public static void SetCustomDialogStyles(ResourceDictionary resources)
        {
            if (IsHighContrastMode())
            {
                // high contrast mode
                resources["PopupBgColor"] = SystemColors.WindowBrush;
                // PopupBorderColor is written only here, so high contrast gives the custom popup
                // an outline in the window text color.
                resources["PopupBorderColor"] = SystemColors.WindowTextBrush;
                resources["PopupTitleColor"] = SystemColors.WindowTextBrush;
                resources["PopupTextColor"] = SystemColors.WindowTextBrush;
                resources["ButtonBgColor"] = SystemColors.ControlBrush;
                resources["ButtonMouseOverColor"] = SystemColors.ControlBrush;
                resources["ButtonPressedColor"] = SystemColors.ControlBrush;
                resources["ButtonFgColor"] = SystemColors.ControlTextBrush;
                resources["ButtonBorderColor"] = SystemColors.ControlTextBrush;
                resources["ButtonMouseOverBorderColor"] = SystemColors.GrayTextBrush;
                resources["ButtonPressedBorderColor"] = SystemColors.GrayTextBrush;
                resources["CheckboxColor"] = SystemColors.ControlTextBrush;
                resources["CheckboxMouseOverColor"] = SystemColors.GrayTextBrush;
                resources["CheckboxPressedColor"] = SystemColors.GrayTextBrush;
                // The close button follows the checkbox pattern: ControlText at rest, GrayText on
                // hover and press.
                resources["CloseButtonColor"] = SystemColors.ControlTextBrush;
                resources["CloseButtonMouseOverColor"] = SystemColors.GrayTextBrush;
                resources["CloseButtonPressedColor"] = SystemColors.GrayTextBrush;
                // Set again here because this dictionary is separate from the one
                // SetWindowsDialogStyles fills.
                resources["ButtonBorderThickness"] = new Thickness(1);
            }
        }
    }
}
