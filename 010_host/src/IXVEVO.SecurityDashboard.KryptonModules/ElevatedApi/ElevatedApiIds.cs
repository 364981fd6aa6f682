/*
 * Holds fixed GUIDs that callers pass as apiId to the ElevatedApiDataIn constructors, so the
 * receiving side can tell which operation a payload belongs to. The fields are static readonly and
 * are created once, when the class is first used. Each value must stay distinct and must match
 * what the receiver expects, so editing a GUID breaks that pairing even though everything still
 * compiles. Nothing here ties an id to a payload type; the caller chooses which ElevatedApiDataIn
 * subclass goes with each id.
 */
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public static class ElevatedApiIds
    {
        /// <summary>
        /// Enable and disable are separate ids rather than one id carrying a bool.
        /// </summary>
        public static readonly Guid SureClickEnableId = new Guid("419579B8-645A-4BEC-ABF1-37B299E23D9B");
        public static readonly Guid SureClickDisableId = new Guid("594EF32F-5659-4214-B701-15F6FD1FB82E");

        public static readonly Guid SureSenseEnableId = new Guid("4D667B5F-ACFB-490C-B9AB-C5ECC1FBECD8");
        public static readonly Guid SureSenseDisableId = new Guid("CEF751B1-839C-4674-A222-D4F62082B21D");
        public static readonly Guid SureSenseDeleteId = new Guid("34EEC403-BA51-40CD-B7AD-1362D0BDA8CF");
        public static readonly Guid SureSenseRestoreId = new Guid("C4279F17-30CF-4145-9169-5DBCB25979ED");
        public static readonly Guid SureSenseStopFullScanId = new Guid("37CC5807-E91F-4205-8D45-D714FC78623F");
        public static readonly Guid SureSenseStopQuickScanId = new Guid("697328A0-FB8F-463B-8FC2-C3C0E42CA7A3");
        /// <summary>
        /// This id and the next differ only by the plural "Scans" in their names but have different
        /// GUIDs, so choosing the wrong one targets a different operation.
        /// </summary>
        public static readonly Guid SureSenseStopDriveInsertionScanId = new Guid("99C0F6A5-6E3E-461D-B20B-38D84BF17FE2"); 
        public static readonly Guid SureSenseStopDriveInsertionScansId = new Guid("B6D067B5-6C75-44FA-846F-F26C440F14E5");

        /// <summary>
        /// Unlike the groups above, this one has an Enable id but no matching Disable id.
        /// </summary>
        public static readonly Guid SureSenseBehaviouralProtectionEnableId = new Guid("91944F7A-7CB4-41CB-9C25-739A576A5FAF");

        /// <summary>
        /// These ids address individual scheduled-scan settings, one id per setting, so each
        /// setting is changed by its own call.
        /// </summary>
        public static readonly Guid SureSenseScheduledScanEnableId = new Guid("05935058-8D62-4D8C-817C-8FB64EA8C7E7");
        public static readonly Guid SureSenseScheduledScanDailyNotWeeklyId = new Guid("BB4D8F6B-493C-4515-BE66-410E06D72800");
        public static readonly Guid SureSenseScheduledScanTimeId = new Guid("FCD18606-2134-4560-AD8F-258C8FA980B4");
        public static readonly Guid SureSenseScheduledScanDayId = new Guid("3FCE4263-5861-4270-85FA-25CC0A70C4FC");
        public static readonly Guid SureSenseScheduledScanReducedSpeedId = new Guid("41427568-9554-4015-8B99-70E03F588881");
        public static readonly Guid SureSenseScheduledScanPluggedInOnlyId = new Guid("D8289EF3-F430-43A5-B372-892351BD501B");

        public static readonly Guid SureSenseDriveInsertionScanEnableId = new Guid("ED4FA88A-217C-4726-A6F1-8C4F91554BB6");
        public static readonly Guid SureSenseDriveInsertionAutoScanId = new Guid("03FCCB93-DADF-46F1-A84A-CE6E67211626");

        /// <summary>
        /// Folder and process exclusions each have an Add, Remove and Get id. The set for one kind
        /// cannot be used for the other.
        /// </summary>
        public static readonly Guid SureSenseAddFolderExclusionId = new Guid("BDAA54C5-1620-434C-9446-192C1264BDAE");
        public static readonly Guid SureSenseRemoveFolderExclusionId = new Guid("75760DE8-771E-4511-AB93-DF209A3C4D93");
        public static readonly Guid SureSenseGetFolderExclusionId = new Guid("F112B77B-17D5-483C-9596-A1A9681E20BE");

        public static readonly Guid SureSenseAddProcessExclusionId = new Guid("170DA2AF-929E-4CAB-8756-0AE93F9B0A52");
        public static readonly Guid SureSenseRemoveProcessExclusionId = new Guid("01853560-6693-41B3-8ABF-2EDFBC0568EB");
        public static readonly Guid SureSenseGetProcessExclusionId = new Guid("26F53A19-6DCD-443B-A2D6-54D735BFAB53");

        /// <summary>
        /// Credential protection uses its own enable/disable pair, kept apart from the ids above.
        /// </summary>
        public static readonly Guid CredentialProtectionEnableId = new Guid("C6BAD0F9-0EFB-4109-AFE9-411A540FB2D9");
        public static readonly Guid CredentialProtectionDisableId = new Guid("5A42DC19-5910-40AF-8740-A97F5E530D3C");
    }
}
