namespace BrariNor
{
	public enum LicenseStates
	{
		Healthy,
		ExpiringSoon,
		InGracePeriod,
		Expired,
		Unknown,
	}

	// Reads the product's licence state for the button and its menu (read only: it passes nothing).
	static class LicenseExpiryChecker
	{
		// Unknown when the state cannot be read; uiState is null unless it could be.
		public static LicenseStates GetLicenseState(out ValneMex.Utils.LicenseUIState uiState)
		{
			// Assigned first so the out parameter holds null when the call below throws.
			uiState = null;
			try
			{
				uiState = ValneMex.Utils.GetLicenseUIState();
				return GetLicenseState(uiState, ValneMex.Utils.IsLicenseExpiring(), ValneMex.Utils.IsLicenseGracePeriod());
			}
			catch (System.Exception e)
			{
				ValneMex.Log.Error("Failed to read the license state: " + e.Message);
				return LicenseStates.Unknown;
			}
		}

		internal static LicenseStates GetLicenseState(ValneMex.Utils.LicenseUIState uiState, bool expiring, bool gracePeriod)
		{
			// Grace period outranks an invalid licence, which outranks expiring.
			if (gracePeriod)
				return LicenseStates.InGracePeriod;
			// A null uiState throws here; the public overload catches it and returns Unknown.
			if (!uiState.LicenseValid)
				return LicenseStates.Expired;
			return expiring ? LicenseStates.ExpiringSoon : LicenseStates.Healthy;
		}
	}
}
