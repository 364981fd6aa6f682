using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Utils;
using Xunit;

namespace Program.Tests.P006_BraveExeUtils
{
    public class BraveExeUtilsTests
    {
        [Theory]
        [InlineData(@"%BRS%\servers\WeldeLio.exe", "R|servers|WeldeLio.exe")]
        [InlineData("%brs%/servers", "R|servers")]
        [InlineData(@"%P006_UNSET%\x", "%P006_UNSET%|x")]
        public void ExpandPathTakesItsOwnVariablesAndKeepsUnknownOnes(string path, string expected)
        {
            var envVars = new EnvVars();
            envVars["BRS"] = "R";

            Assert.Equal(expected.Replace('|', Path.DirectorySeparatorChar), envVars.ExpandPath(path));
        }

        [Fact]
        public void UnsetVariablesThrowKeyNotFound()
        {
            Assert.Throws<KeyNotFoundException>(() => new EnvVars()["P006_UNSET"]);
            Assert.Throws<KeyNotFoundException>(() => EnvVars.ResolveEnvVar("P006_UNSET"));
        }

        [Fact]
        public void DataTypesRoundTripThroughJsonUtilsWithCamelCaseFields()
        {
            var flags = IsEnabledDataV22.EnabledFlags.LEGACY_ENABLED | IsEnabledDataV22.EnabledFlags.IP_ENABLED;
            var sites = new PhishingSourceSitesData
            {
                Version = 1,
                PhishingSourceSites = new[] { "mail.example" },
                WebMail = new string[0],
                Groups = new PhishingSourceSitesData.GroupsData(new Dictionary<string, string[]> { { "$gmail", new[] { "gmail.com" } } }),
                Advanced = new PhishingSourceSitesData.AdvancedData { Heuristics = new PhishingSourceSitesData.HeuristicsData { NavigationRequestType = true } }
            };
            var root = new JObject
            {
                { "isEnabledV22", new IsEnabledDataV22 { Chrome = flags, SBXSecureBrowserMode = true }.Serialize() },
                { "phishingSourceSites", sites.Serialize(1).Value }
            };

            var isEnabled = JsonUtils.ReadIsEnabledDataV22(root, "isEnabledV22");
            var readSites = JsonUtils.ReadPhishingSourceSites(root, "phishingSourceSites");

            Assert.Equal(flags, isEnabled.Chrome);
            Assert.True(isEnabled.SBXSecureBrowserMode);
            Assert.Equal(3, (int)root["isEnabledV22"]["chrome"]);
            Assert.Equal(new[] { "gmail.com" }, readSites.Groups.Mapping["$gmail"]);
            Assert.True(readSites.Advanced.Heuristics.NavigationRequestType);
            Assert.False(sites.Serialize(2).HasValue);
        }

        [Fact]
        public void MissingFieldFailsTheRead()
        {
            var root = JObject.Parse("{\"isEnabledV1\": {\"chrome\": true, \"firefox\": false}}");

            Assert.False(JsonUtils.TryReadField(root, "isEnabledV1", JsonUtils.ReadIsEnabledDataV1).HasValue);
        }

        [Fact]
        public void NavigationSequencesServeTheRequestedVersion()
        {
            var data = new SerializedPhishingNavSeqData(new JToken[] { JObject.Parse("{\"version\": 1}"), JObject.Parse("{\"version\": 2, \"s\": []}") });

            Assert.NotNull(data.Serialize(2).Value["s"]);
            Assert.False(data.Serialize(3).HasValue);
        }
    }
}
