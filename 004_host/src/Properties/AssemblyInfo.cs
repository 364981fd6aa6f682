using System.Reflection;
using System.Runtime.InteropServices;
using BrariNor;

[assembly: AssemblyTitle(Constants.AssemblyTitle)]
[assembly: AssemblyDescription(Constants.AssemblyDescription)]
[assembly: ComVisible(true)]
[assembly: Guid(Constants.AssemblyGuidString)]
