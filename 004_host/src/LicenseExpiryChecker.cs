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
}
