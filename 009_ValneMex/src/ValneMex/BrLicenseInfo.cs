/*
 * Turns a native license struct into values for display: it copies the license flags, derives a
 * days-until-expiry count that goes negative during grace, and maps the SKU number to a localized
 * type label, hiding some licenses. Every property has a private setter, so only the constructor
 * fills them in.
 */
namespace ValneMex
{
    public class BrLicenseInfo
    {
        public bool BaseFeaturesLicensed { get; private set; } = false;
        public bool DeveloperKeyLicensed { get; private set; } = false;
        public bool Perpetual { get; private set; } = false;
        public int DaysUntilExpiry { get; private set; } = 0;
        public int GraceDurationDays { get; private set; } = 0;
        public bool Hidden { get; private set; } = false;
        public string LicenseKey { get; private set; } = null;
        public string LicenseType { get; private set; } = null;
        public BrLicenseInfo(ManageabilityLib.LicenseInformation info)
        {
            LicenseKey = info.mainLicenseKey;
            // The base-features and developer flags are true only for exactly 1, while perpetual
            // is true for any nonzero value.
            BaseFeaturesLicensed = info.baseFeaturesLicensed == 1;
            DeveloperKeyLicensed = info.developerKeyLicensed == 1;
            Perpetual = info.perpetual != 0;
            GraceDurationDays = info.graceDurationDays;

            //VBT-10381: Delta between remaining license days and days grace are confusing for users.
            //During grace, daysLeftUntilDisabled becomes negative to indicate how much longer until deactivate.
            //This should be positive for perpetual licenses.  UI Lies.
            if (info.daysLeftUntilDisabled == 0 && !this.BaseFeaturesLicensed)
            {
                // With a 30-day grace period this stores -31, one more day than the grace length.
                DaysUntilExpiry = 0 - (GraceDurationDays + 1); //Knew we were in perpetual grace, UI end days left by 1.  Command Center (VBT-11094) is now doing this as well.
            }
            else
            {
                // With 40 days left and 30 days of grace this gives 10; with 20 days left it gives
                // -10, so a negative value means the license is in grace.
                DaysUntilExpiry = info.daysLeftUntilDisabled - info.graceDurationDays; //Base IdM logic is in grace perpetual or not.
            }

            // An empty key hides the license and skips the SKU mapping; a null key is not equal to
            // "" and goes on to the switch.
            if (LicenseKey == "")
            {
                Hidden = true;
                LicenseType = "";
                return;
            }
            Hidden = false;
            // The raw SKU number is cast to the enum, so any number without a named case lands in
            // the default Unknown label.
            switch((LicenseSku)info.mainLicenseSku)
            {
                // This SKU gets an empty label but, unlike the empty-key case, stays visible.
                case LicenseSku.DevelopmentLicense: LicenseType = ""; break;
                case LicenseSku.vSentryEvalLicense:
                case LicenseSku.EnterpriseEvalLicense:
                case LicenseSku.McAfeeEvalLicense:
                    LicenseType = Properties.Resources.LicenseType_Evaluation;
                    break;

                case LicenseSku.vSentryLicense:
                case LicenseSku.EnterpriseLicense:
                case LicenseSku.McAfeeLicense:
                    LicenseType = Properties.Resources.LicenseType_Perpetual;
                    break;
                case LicenseSku.DeveloperDebugLicense:
                    LicenseType = Properties.Resources.LicenseType_DeveloperDebug;
                    break;
                case LicenseSku.vSentrySubscriptionLicense:
                case LicenseSku.vSentryCloudHostedSubscriptionLicense:
                    LicenseType = Properties.Resources.LicenseType_Subscription;
                    break;
                // These SKUs are hidden even though a key is present.
                case LicenseSku.HpSureClick:
                case LicenseSku.HpSureClickDaaS:
                case LicenseSku.HpInstall:
                    Hidden = true;
                    LicenseType = Properties.Resources.LicenseType_Unknown;
                    break;
                case LicenseSku.ChannelPartnerNFRSubscriptionLicense:
                    LicenseType = Properties.Resources.LicenseType_ChannelPartnerNFR;
                    break;
                case LicenseSku.DevelopmentPartnerNFRSubscriptionLicense:
                    LicenseType = Properties.Resources.LicenseType_DevelopmentPartnerNFR;
                    break;
                default:
                    LicenseType = Properties.Resources.LicenseType_Unknown;
                    break;
            }
        }
    }
}
