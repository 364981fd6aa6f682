/*
 * Compile-time constants holding the public company name, the product and suite names, and an
 * internal company and product name; being const, they are read without an instance.
 */
using ManageabilityLib;

public class vSentryBranding
{
    public const string CompanyName = "IXVEVO";
    public const string SureClickName = "IXVEVO Sure Click";
    public const string SureSenseName = "IXVEVO Sure Sense";
    public const string GenericSuiteName = "IXVEVO Wolf Security";
    public const string ProSuiteName = "IXVEVO Wolf Pro Security";
    public const string EnterpriseSuiteName = "IXVEVO Wolf Enterprise Security";
    public const string InternalCompanyName = "Bralara";
    public const string InternalProductName = "vSentry";
}
