/*
 * WPF binding converters that turn booleans into Visibility values. The converters work only one
 * way: ConvertBack always throws NotSupportedException. A bound value that is not a bool makes the
 * cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValneMex
{
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The bool value that makes the element visible. A subclass flips it to invert the
        /// mapping.
        /// </summary>
        protected bool mVisibleForValue = true;

        public object Convert(object value, Type targetType, 
                              object parameter, CultureInfo culture)
        {
            // Worked example: with the default of true, a true value gives Visible and false gives
            // Collapsed.
            return Helpers.BoolToVisiblity((bool)value == mVisibleForValue);
        }

        public object ConvertBack(object value, Type targetType, 
                                  object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Inverts VisibilityConverter: false gives Visible and true gives Collapsed.
    /// </summary>
    public class InvisibilityConverter : VisibilityConverter
    {
        public InvisibilityConverter()
        {
            mVisibleForValue = false;
        }
    }

    /// <summary>
    /// Combines several bound bools with a logical OR. An empty array, or all false, gives Hidden,
    /// which keeps the element's layout space.
    /// </summary>
    public class VisibilityCombiner : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                              object parameter, CultureInfo culture)
        {
            bool visible = false;
            foreach (var value in values)
            {
                visible |= (bool)value;
            }

            return Helpers.BoolToVisiblityHidden(visible);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                              object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
