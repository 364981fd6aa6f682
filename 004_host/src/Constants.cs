/*
 * Holds the assembly title, description and GUID strings as compile-time constants.
 */
namespace BrariNor
{
	static class Constants
	{
		public const string AssemblyTitle = "IXVEVO Wolf Security Secure View Button";
		public const string AssemblyDescription = "IXVEVO Wolf Security Secure View Button";
		public const string AssemblyGuidString = "D182821B-7B2D-47FB-8BDD-A8B1BD0D3E02";
		/// <summary>
		/// This is the same value used as the TypeIdentifier scope on the interop types.
		/// </summary>
		public const string ServerAppIDString = "A5BDB327-2303-48B0-BF44-D69060A47787";
		public const string BrariNorGuidString = "2F0C09C4-E4BE-4973-9FAA-17F985B84707";
	}
}
