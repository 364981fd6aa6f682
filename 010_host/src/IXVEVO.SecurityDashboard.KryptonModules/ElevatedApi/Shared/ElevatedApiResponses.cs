/*
 * Result shapes for elevated calls, each carrying Success, with subclasses adding an optional
 * Existing flag or a list of exclusion strings. Parameterless constructors and setters let them be
 * filled from JSON.
 */
using System.Collections.Generic;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public class ElevatedApiResponse
    {
        public ElevatedApiResponse() { }

        public bool Success { get; set; }
    }

    public class ElevatedApiAddProcessExclusionResponse : ElevatedApiResponse
    {
        public ElevatedApiAddProcessExclusionResponse() { }

        /// <summary>
        /// Nullable, so a response that omits the value reads as null rather than false.
        /// </summary>
        public bool? Existing { get; set; }
    }

    public class ElevatedApiGetExclusionsResponse : ElevatedApiResponse
    {
        public ElevatedApiGetExclusionsResponse() { }

        public List<string> Exclusions { get; set; }
    }

}
