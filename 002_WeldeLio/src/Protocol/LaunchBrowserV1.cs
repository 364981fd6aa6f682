/*
 * Holds the JSON field names id, urlSpec and didLaunch as constants.
 */
namespace WeldeLio
{
    internal class LaunchBrowserFields
    {
        public const string Id = @"id";
        public const string UrlSpec = @"urlSpec";
        public const string DidLaunch = @"didLaunch";
    }
}
