/// <summary>
/// Holds the product version string and build type as compile-time constants.
/// </summary>
public class vSentryVersion
{
    public const string version = "4.4.34.927";
    public const string type = "";
}
