/*
 * Merges an ordered list of configuration sources into one IConfig, where each setting comes from
 * the earliest source that has a value for it. Every property passes a getter lambda and a key
 * name to ReadConfigValue. That method asks the sources in list order and stops at the first
 * Optional that HasValue. If no source supplies the setting, or a getter throws, the failure is
 * logged under the key from ConfigKeys and an empty Optional is returned. Values are never cached,
 * so every property read queries the sources again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace WeldeLio
{
  /// <summary>
  /// A IConfig implementation that manages several config sources in sequence.
  /// </summary>
  public class Config : IConfig
  {
    /// <summary>
    /// The list is stored by reference, so sources added, removed or reordered later affect every
    /// later read. Order is priority: index 0 outranks everything after it.
    /// </summary>
    public Config(List<IConfig> configSources)
    {
      ConfigSources = configSources;
    }

    /// <summary>
    /// Shared by all properties and only read, never changed, inside this class.
    /// </summary>
    private List<IConfig> ConfigSources { get; }

    /// <summary>
    /// Each property is expression-bodied, so the lookup runs on every access. For example, with
    /// sources [A, B] where A.ProtectLinks is None and B.ProtectLinks holds true, A's result is
    /// filtered out and B's true is returned.
    /// </summary>
    public Optional<IsEnabledDataV1> IsEnabledV1 => ReadConfigValue(ConfigSources, config => config.IsEnabledV1, ConfigKeys.IsEnabledV1);
    public Optional<IsEnabledDataV1> IsEnabledV11 => ReadConfigValue(ConfigSources, config => config.IsEnabledV11, ConfigKeys.IsEnabledV11);
    public Optional<IsEnabledDataV12> IsEnabledV12 => ReadConfigValue(ConfigSources, config => config.IsEnabledV12, ConfigKeys.IsEnabledV12);
    public Optional<IsEnabledDataV14> IsEnabledV14 => ReadConfigValue(ConfigSources, config => config.IsEnabledV14, ConfigKeys.IsEnabledV14);
    public Optional<IsEnabledDataV21> IsEnabledV21 => ReadConfigValue(ConfigSources, config => config.IsEnabledV21, ConfigKeys.IsEnabledV21);
    public Optional<IsEnabledDataV22> IsEnabledV22 => ReadConfigValue(ConfigSources, config => config.IsEnabledV22, ConfigKeys.IsEnabledV22);
    public Optional<PhishingSourceSitesData> PhishingSourceSites => ReadConfigValue(ConfigSources, config => config.PhishingSourceSites, ConfigKeys.PhishingSourceSites);
    public Optional<SerializedPhishingNavSeqData> PhishingNavigationSequences => ReadConfigValue(ConfigSources, config => config.PhishingNavigationSequences, ConfigKeys.PhishingNavigationSequences);
    public Optional<string[]> TrustedSites => ReadConfigValue(ConfigSources, config => config.TrustedSites, ConfigKeys.TrustedSites);
    public Optional<string[]> UntrustedSites => ReadConfigValue(ConfigSources, config => config.UntrustedSites, ConfigKeys.UntrustedSites);
    public Optional<string[]> UserTrustedOrigins => ReadConfigValue(ConfigSources, config => config.UserTrustedOrigins, ConfigKeys.UserTrustedOrigins);
    public Optional<string[]> UserUntrustedOrigins => ReadConfigValue(ConfigSources, config => config.UserUntrustedOrigins, ConfigKeys.UserUntrustedOrigins);
    public Optional<bool> OpenPhishingLinksInSecureBrowser => ReadConfigValue(ConfigSources, config => config.OpenPhishingLinksInSecureBrowser, ConfigKeys.OpenPhishingLinksInSecureBrowser);
    public Optional<bool> PrioritiseTrustedSites => ReadConfigValue(ConfigSources, config => config.PrioritiseTrustedSites, ConfigKeys.PrioritiseTrustedSites);
    public Optional<bool> PromptForUncategorized => ReadConfigValue(ConfigSources, config => config.PromptForUncategorized, ConfigKeys.PromptForUncategorized);
    public Optional<SerializedIntranetSitesV20> IntranetSitesV20 => ReadConfigValue(ConfigSources, config => config.IntranetSitesV20, ConfigKeys.IntranetSitesV20);
    public Optional<bool> ProtectLinks => ReadConfigValue(ConfigSources, config => config.ProtectLinks, ConfigKeys.ProtectLinks);
    public Optional<bool> ProtectFileURLs => ReadConfigValue(ConfigSources, config => config.ProtectFileURLs, ConfigKeys.ProtectFileURLs);
    public Optional<bool> ProtectPDFs => ReadConfigValue(ConfigSources, config => config.ProtectPDFs, ConfigKeys.ProtectPDFs);
    public Optional<bool> WaitForDebugger => ReadConfigValue(ConfigSources, config => config.WaitForDebugger, ConfigKeys.WaitForDebugger);
    public Optional<SerializedNewTabPageUrlsV7> NewTabPageUrlsV7 => ReadConfigValue(ConfigSources, config => config.NewTabPageUrlsV7, ConfigKeys.NewTabPageUrlsV7);
    public Optional<SerializedNewTabPageUrlsV12> NewTabPageUrlsV12 => ReadConfigValue(ConfigSources, config => config.NewTabPageUrlsV12, ConfigKeys.NewTabPageUrlsV12);
    public Optional<string> BlockedPageLearnMoreURL => ReadConfigValue(ConfigSources, config => config.BlockedPageLearnMoreURL, ConfigKeys.BlockedPageLearnMoreURL);
    public Optional<bool> BecomeUnresponsive => ReadConfigValue(ConfigSources, config => config.BecomeUnresponsive, ConfigKeys.BecomeUnresponsive);
    public Optional<bool> SecureBrowserRedirectTrustedSites => ReadConfigValue(ConfigSources, config => config.SecureBrowserRedirectTrustedSites, ConfigKeys.SecureBrowserRedirectTrustedSites);
    /// <summary>
    /// The winning source's enum value is returned as is. This class never checks it against the
    /// defined SureClickStatuses members.
    /// </summary>
    public Optional<ConfigChangedV11Message.SureClickStatuses> SureClickStatus => ReadConfigValue(ConfigSources, config => config.SureClickStatus, ConfigKeys.SureClickStatus);
    public Optional<bool> CloseLaunchedPageTabs => ReadConfigValue(ConfigSources, config => config.CloseLaunchedPageTabs, ConfigKeys.CloseLaunchedPageTabs);
    public Optional<SerializedIPConfigV22> IdentityProtectionConfigV22 => ReadConfigValue(ConfigSources, config => config.IdentityProtectionConfigV22, ConfigKeys.IdentityProtectionConfigV22);
    public Optional<SerializedIPConfigV28> IdentityProtectionConfigV28 => ReadConfigValue(ConfigSources, config => config.IdentityProtectionConfigV28, ConfigKeys.IdentityProtectionConfigV28);
    public Optional<SerializedIPConfigV33> IdentityProtectionConfigV33 => ReadConfigValue(ConfigSources, config => config.IdentityProtectionConfigV33, ConfigKeys.IdentityProtectionConfigV33);
    public Optional<string[]> UFBlockedCategories => ReadConfigValue(ConfigSources, config => config.UFBlockedCategories, ConfigKeys.UFBlockedCategories);
    public Optional<bool> UFDomainAgeCheckEnabled => ReadConfigValue(ConfigSources, config => config.UFDomainAgeCheckEnabled, ConfigKeys.UFDomainAgeCheckEnabled);
    /// <summary>
    /// No range check happens here, so a zero or negative day count from the first source that has
    /// one passes straight through.
    /// </summary>
    public Optional<int> UFDomainAgeCheckMinDays => ReadConfigValue(ConfigSources, config => config.UFDomainAgeCheckMinDays, ConfigKeys.UFDomainAgeCheckMinDays);
    public Optional<bool> UFStatusCodeCheckEnabled => ReadConfigValue(ConfigSources, config => config.UFStatusCodeCheckEnabled, ConfigKeys.UFStatusCodeCheckEnabled);

    /// <summary>
    /// Generic over the setting type, so one method serves every property. The key string is used
    /// only to label the log entry and plays no part in the lookup.
    /// </summary>
    private static Optional<T> ReadConfigValue<T>(List<IConfig> configSources, Func<IConfig, Optional<T>> readConfigValue, string configKey)
    {
      // The try covers the whole query. A null source list, an empty list, an exception from any
      // source's getter, and the case where no source has a value all end up in the catch.
      try
      {
        // Select is deferred and First stops at the first match, so sources after the winning one
        // are never queried. If an earlier source's getter throws, later sources are never
        // reached, even if one of them holds a value.
        return configSources
          .Select(readConfigValue)
          .Where(maybeValue => maybeValue.HasValue)
          .First();
      }
      catch (Exception e)
      {
        // First throws InvalidOperationException when no source has a value, so this error is also
        // logged for a setting that is merely unset everywhere, not only for real failures.
        LogUtils.LogError($"Failed to find config key {configKey}", e);
        // Callers cannot tell an unset value from a failed lookup, because both return an empty
        // Optional.
        return Optional<T>.None();
      }
    }
  }

  /// <summary>
  /// Holds the key names for the settings. Inside Config they serve only as labels in the error log
  /// written by ReadConfigValue.
  /// </summary>
  public class ConfigKeys
  {
    /// <summary>
    /// Each value is a const string, so it is compiled into any code that references it. Changing a
    /// value therefore requires recompiling the code that uses it.
    /// </summary>
    public const string IsEnabledV1 = "isEnabledV1";
    public const string IsEnabledV11 = "isEnabledV11";
    public const string IsEnabledV12 = "isEnabledV12";
    public const string IsEnabledV14 = "isEnabledV14";
    public const string IsEnabledV21 = "isEnabledV21";
    public const string IsEnabledV22 = "isEnabledV22";
    public const string PhishingSourceSites = "phishingSourceSites";
    public const string PhishingNavigationSequences = "phishingNavigationSequences";
    public const string TrustedSites = "trustedSites";
    public const string UntrustedSites = "untrustedSites";
    public const string UseBralaraConfig = "useBralaraConfig";
    public const string UserTrustedOrigins = "userTrustedOrigins";
    public const string UserUntrustedOrigins = "userUntrustedOrigins";
    public const string OpenPhishingLinksInSecureBrowser = "openPhishingLinksInSecureBrowser";
    public const string PrioritiseTrustedSites = "prioritiseTrustedSites";
    public const string PromptForUncategorized = "promptForUncategorized";
    public const string IntranetSitesV20 = "intransetSitesV20";
    public const string ProtectLinks = "protectLinks";
    public const string ProtectFileURLs = "protectFileURLs";
    public const string ProtectPDFs = "protectPDFs";
    public const string WaitForDebugger = "waitForDebugger";
    public const string NewTabPageUrlsV7 = "newTabPageUrlsV7";
    public const string NewTabPageUrlsV12 = "newTabPageUrlsV12";
    public const string BlockedPageLearnMoreURL = "blockedPageLearnMoreURL";
    public const string BecomeUnresponsive = "becomeUnresponsive";
    public const string SecureBrowserRedirectTrustedSites = "secureBrowserRedirectTrustedSites";
    public const string SureClickStatus = "sureClickStatus";
    public const string CloseLaunchedPageTabs = "closeLaunchedPageTabs";
    public const string IdentityProtectionConfigV22 = "identityProtectionConfigV22";
    public const string IdentityProtectionConfigV28 = "identityProtectionConfigV28";
    public const string IdentityProtectionConfigV33 = "identityProtectionConfigV33";
    public const string UFBlockedCategories = "ufBlockedCategories";
    public const string UFDomainAgeCheckEnabled = "ufDomainAgeCheckEnabled";
    public const string UFDomainAgeCheckMinDays = "ufDomainAgeCheckMinDays";
    public const string UFStatusCodeCheckEnabled = "ufStatusCodeCheckEnabled";
  }
}
