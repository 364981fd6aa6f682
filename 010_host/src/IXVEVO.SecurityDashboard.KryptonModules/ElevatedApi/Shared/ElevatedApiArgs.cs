/*
 * Property bags that the ElevatedApiDataIn subclasses fill and serialize to JSON. Each public
 * parameterless constructor and get/set property lets System.Text.Json write these classes and
 * read them back. Property names become JSON keys, so renaming one changes the payload format.
 */
namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    /// <summary>
    /// Has no members; it only groups the argument types under one base.
    /// </summary>
    public abstract class ElevatedApiArg
    {
    }

    public class ElevatedApiStringArg : ElevatedApiArg
    {
        public ElevatedApiStringArg() { }

        public string Data { get; set; }
    }

    public class ElevatedApiBoolArg : ElevatedApiArg
    {
        public ElevatedApiBoolArg() { }

        public bool Data { get; set; }
    }

    public class ElevatedApiIntArg : ElevatedApiArg
    {
        public ElevatedApiIntArg() { }

        public int Data { get; set; }
    }

    public class ElevatedApiDeleteFileArgs : ElevatedApiArg
    {
        public ElevatedApiDeleteFileArgs() { }

        public string Path { get; set; }

        public string Hash { get; set; }
    }

    public class ElevatedApiAddProcessExclusionArgs : ElevatedApiArg
    {
        public ElevatedApiAddProcessExclusionArgs() { }

        public string Path { get; set; }
        public bool CheckExisting { get; set; }
    }

}
