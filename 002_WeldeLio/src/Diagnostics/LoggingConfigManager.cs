/*
 * Keeps the logger's redaction switch in line with the config property
 * "Log.RemoveSensitiveInformation". It reads the property once at startup, and again whenever the
 * observer reports a changed id that is in BralaraProperties.LoggingPropertyHashSet.
 */
namespace WeldeLio
{
    using System.Linq;
    using Utils;

    /// <summary>
    /// Config manager for Logging.
    /// </summary>
    internal class LoggingConfigManager
    {
        /// <summary>
        /// Initialize relevant configs.
        /// </summary>
        /// <param name="configObsLib">Config Observer Library instance.</param>
        public static void Initialize(IConfigObserverLib configObsLib)
        {
            var updateConfigValues = new System.Action(() =>
            {
                Optional<bool> removeSensitiveInformation = configObsLib.GetBoolProperty("Log.RemoveSensitiveInformation");
                // When the property has no value, the logger keeps its current setting instead of
                // being reset.
                if (removeSensitiveInformation.HasValue)
                {
                    LogUtils.Logger.RemoveSensitiveInformation = removeSensitiveInformation.Value;
                }
            });
            configObsLib.OnUpdatedId += (ids) =>
            {
                if (ids.Any((id) => BralaraProperties.LoggingPropertyHashSet.Contains(id)))
                {
                    updateConfigValues();
                }
            };

            updateConfigValues();
        }
    }
}
