using System;
using System.Runtime.InteropServices;

namespace ManageabilityLib
{
	/// <summary>
	/// Kinds of activation request.
	/// </summary>
	[Guid("9894EB1E-3152-494C-93C8-051F46BC3388")]
	public enum ActivationRequestType
	{
		/// <summary>
		/// Values start at 1, so ActivateIfApplicationsInstalled is 2 and zero names no member.
		/// </summary>
		ActivateIfNotInFactory = 1,
		ActivateIfApplicationsInstalled
	}
}
