/*
 * Fixed interaction name strings: one for the button click and four for menu item clicks.
 */
namespace BrariNor
{
	static class Interaction
	{
		public const string ButtonClick = "svbutton_click";
		public const string MenuLearnMoreClick = "menu_learn_more_click";
		public const string MenuRemoveProtectionClick = "menu_remove_protection_click";
		public const string MenuDashboardClick = "menu_dashboard_click";
		public const string MenuHideClick = "menu_hide_click";
	}
}
