/*
 * Holds one display row: a key, a value and their joined text. A null value is replaced at
 * construction by the not-installed text for software rows or the not-available text otherwise,
 * and the properties stay fixed afterwards.
 */
using System.ComponentModel;

namespace ValneMex
{
	public class SystemInfoEntry : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		
		public string DisplayKey { get; private set; }
		public string DisplayValue { get; private set; }
		public string DisplayDesc { get; private set; }
		public bool IsSoftware { get; private set; }
		
		public SystemInfoEntry(string displayKey, string displayValue, bool software)
		{
			DisplayKey = displayKey;
			if (displayValue == null)
				DisplayValue = (software) ? Properties.Resources.NotInstalled : Properties.Resources.NotAvailable;
			else
				DisplayValue = displayValue;
			DisplayDesc = DisplayKey + " " + DisplayValue;
			IsSoftware = software;
		}
	}
	
}
