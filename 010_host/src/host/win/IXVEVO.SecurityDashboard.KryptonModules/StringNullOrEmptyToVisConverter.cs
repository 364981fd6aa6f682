/*
 * WPF converter that shows an element only when the bound value is a non-empty string. Null and
 * non-string values collapse it. ProvideValue returns the instance itself, so XAML can use it
 * inline, and ConvertBack throws.
 */
using System.Globalization;
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules;
	
public class StringNullOrEmptyToVisibilityConverter : MarkupExtension, IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string str = value as string;
		return string.IsNullOrEmpty(str) ? Visibility.Collapsed : Visibility.Visible;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return this;
	}
}
