/// <summary>
/// Holds compile-time string constants for the public company, product and suite display names,
/// plus the internal company and product names.
/// </summary>
public class vSentryBranding
{
  public const string CompanyName = "HP";
  public const string SureClickName = "HP Sure Click";
  public const string SureSenseName = "HP Sure Sense";
  public const string GenericSuiteName = "HP Wolf Security";
  public const string ProSuiteName = "HP Wolf Pro Security";
  public const string EnterpriseSuiteName = "HP Wolf Enterprise Security";
  public const string InternalCompanyName = "Bralara";
  public const string InternalProductName = "vSentry";
}
