using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;
using WeldeLio;
using Xunit;

namespace Program.Tests.P002_WeldeLio
{
    // Runs the built WeldeLio.exe from 002_WeldeLio/bin (the config store stand-in sits one folder above it) the way
    // the browser does, through stubs/BrowserHost, with a private store seeded from stubs/ConfigurationObserverLib/
    // seed.txt and a private Mono registry holding the reputation data (HKCU under $HOME/.mono/registry).
    public class WeldeLioHost : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory; // tests/Program.Tests/bin/<cfg>/net48
        private static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "..", "..", "..", "..", ".."));
        private static readonly string Exe = Path.Combine(Root, "002_WeldeLio", "bin",
            Path.GetFileName(Path.GetDirectoryName(Bin.TrimEnd(Path.DirectorySeparatorChar))), "net48", "WeldeLio.exe");

        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly List<string> Replies = new List<string>();
        public readonly StringBuilder Log = new StringBuilder();
        public int ExitCode;

        public string Store => File.ReadAllText(Path.Combine(Dir, "store.txt"));

        private Dictionary<string, string> Env => new Dictionary<string, string>
        {
            ["CONFIG_OBSERVER_STORE"] = Path.Combine(Dir, "store.txt"), ["HOME"] = Dir, ["MONO_TRACE_LISTENER"] = "Console.Error"
        };

        public WeldeLioHost()
        {
            File.Copy(Path.Combine(Root, "stubs", "ConfigurationObserverLib", "seed.txt"), Path.Combine(Dir, "store.txt"));
            var key = Directory.CreateDirectory(Path.Combine(Dir, ".mono", "registry", "CurrentUser",
                "software", "classes", "local settings", "software", "bralara", "vsentry", "reputabledomains"));
            File.WriteAllText(Path.Combine(key.FullName, "values.xml"), "<values><value name=\"example.com\" type=\"qword\">4102444800</value>" +
                "<value name=\"expired.example\" type=\"qword\">1000</value></values>");
        }

        public void Dispose() => Directory.Delete(Dir, true);

        public static string Msg(int type, object payload) =>
            new JObject { ["type"] = type, ["payload"] = JObject.FromObject(payload) }.ToString(Formatting.None);

        public static string Handshake(params string[] versions) => Msg(0, new { versions });

        public static readonly string ConfigRequest =
            Msg(4, new { phishingSourceSitesVersion = 1, phishingNavigationSequencesVersion = 1, browserInfo = new { browser = "chrome", urlHostname = "abcdefghijklmnopabcdefghijklmnop" } });

        public WeldeLioHost Run(params string[] lines)
        {
            ExitCode = BrowserHost.Program.Run(Exe, lines, Replies.Add, 300, Env, line => { lock (Log) Log.AppendLine(line); });
            return this;
        }

        public JObject[] Of(int type) =>
            Replies.Select(JObject.Parse).Where(m => (int)m["type"] == type).Select(m => (JObject)m["payload"]).ToArray();

        // Raw bytes on stdin, a pause after each chunk: the exit code and the number of frames on stdout.
        public (int Code, int Frames) RunRaw(params byte[][] chunks)
        {
            var start = new ProcessStartInfo("mono", $"\"{Exe}\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var variable in Env.Where(variable => variable.Key != "MONO_TRACE_LISTENER"))
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var host = Process.Start(start))
            {
                foreach (var chunk in chunks)
                {
                    host.StandardInput.BaseStream.Write(chunk, 0, chunk.Length);
                    host.StandardInput.BaseStream.Flush();
                    System.Threading.Thread.Sleep(300);
                }
                host.StandardInput.Close();
                var output = new MemoryStream();
                host.StandardOutput.BaseStream.CopyTo(output);
                host.WaitForExit();
                var bytes = output.ToArray();
                int frames = 0;
                for (int offset = 0; offset + 4 <= bytes.Length; frames++)
                {
                    offset += 4 + BitConverter.ToInt32(bytes, offset);
                }
                return (host.ExitCode, frames);
            }
        }
    }

    // One browser session with every job, in the order a browser would send them.
    public sealed class JobsSession : WeldeLioHost
    {
        public JobsSession() => Run(
            ConfigRequest, // before the handshake
            Handshake(Protocol.Version.V21, Protocol.Version.V33),
            Msg(50, new { id = 1 }),
            Msg(999, new { }),
            ConfigRequest,
            Msg(26, new { id = 7, respondImmediately = true }),
            Msg(1, new { id = 3, urlSpec = "https://www.example.com/page" }),
            Msg(1, new { id = 4, urlSpec = "not a url" }),
            Msg(99, new { urlSpec = "https://dl.example.com/a.zip", fileSpec = "/tmp/a.zip" }),
            Msg(7, new { urlSpec = "https://dl.example.com/a.zip", fileSpec = "/tmp/a.zip" }),
            Msg(16, new { id = 5, fileUrlSpec = "file:///tmp/a.pdf" }),
            Msg(9, new { origin = "https://trusted.example.com" }),
            Msg(10, new { origin = "https://untrusted.example.com" }),
            Msg(28, new { origin = "https://trusted.example.com", type = 0 }),
            Msg(12, new { isDormant = true }),
            Msg(8, new { level = 1, message = "extension says hello" }),
            Msg(74, new { id = 11, url = "https://phish.example.com" }),
            Msg(101, new { id = 12, url = "https://phish.example.com", screenshotBase64 = "iVBORw0KGgo=" }),
            Msg(77, new { url = "https://phish.example.com", screenshotBase64 = "" }),
            Msg(93, new { url = "https://phish.example.com", screenshotBase64 = "" }),
            Msg(104, new { url = "https://phish.example.com", screenshotBase64 = "" }),
            Msg(78, new { action = "reported" }),
            Msg(79, new { url = "https://phish.example.com" }),
            Msg(76, new { hostnames = new[] { "phish.example.com" }, allowInput = true }),
            Msg(86, new { running = true }),
            Msg(90, new { url = "https://casino.example.com", category = "gambling" }),
            Msg(92, new { url = "https://casino.example.com", category = "gambling" }),
            Msg(96, new { url = "https://new.example.com", reason = "domainAge" }),
            Msg(50, new { id = 2 }));
    }

    public class WeldeLioJobsTests : IClassFixture<JobsSession>
    {
        private readonly JobsSession s;
        private string Log => s.Log.ToString();

        public WeldeLioJobsTests(JobsSession session) => s = session;

        [Fact]
        public void HandshakeTakesTheHighestVersionAndHeartbeatsAreEchoed()
        {
            Assert.Equal(Protocol.Version.V33, (string)s.Of(0).Single()["versions"].Single());
            Assert.Equal(new[] { 1, 2 }, s.Of(50).Select(p => (int)p["id"]));
            Assert.Equal(0, s.ExitCode);
        }

        [Fact]
        public void MessageBeforeHandshakeIsDroppedWithALogLine()
        {
            Assert.Equal(0, (int)JObject.Parse(s.Replies[0])["type"]);
            Assert.Contains("Message received before handshaken: ConfigRequestV1", Log);
        }

        [Fact]
        public void UnknownTypeIsDroppedAndTheSessionGoesOn()
        {
            Assert.Contains("The given key '999' was not present", Log);
            Assert.Single(s.Of(27));
        }

        [Fact]
        public void EveryFrameOnStdoutIsAMessage()
        {
            Assert.All(s.Replies, reply => Assert.Equal(JTokenType.Integer, JObject.Parse(reply)["type"].Type));
            Assert.Contains("WeldeLio.exe has started", Log);
        }

        [Fact]
        public void ConfigDeliverySendsTheSeededStoreAndTheReputation()
        {
            var config = s.Of(105).First();
            Assert.Equal(new[] { "gambling", "malware" }, config["ufBlockedCategories"].ToObject<string[]>());
            Assert.Equal(new[] { "*://bad.example.net" }, config["untrustedSites"].ToObject<string[]>());
            Assert.Equal(14, (int)config["ufDomainAgeCheckMinDays"]);
            Assert.Equal(15, (int)config["isEnabled"]["chrome"]);
            Assert.Equal("https://bms.example.com", (string)config["identityProtection"]["customerBecUrl"]);
            var reputation = s.Of(32).Single();
            Assert.Equal(1, (int)reputation["total"]);
            Assert.Equal("[[\"example.com\",4102444800]]", reputation["reputableSites"].ToString(Formatting.None));
        }

        [Fact]
        public void EnabledFeaturesAnswerFromTheStore()
        {
            var features = s.Of(27).Single();
            Assert.Equal(7, (int)features["id"]);
            Assert.True((bool)features["linkProtection"]);
            Assert.False((bool)features["pdfProtection"]);
        }

        [Fact]
        public void LaunchBrowserAnswersAndRefusesAnInvalidUrl()
        {
            Assert.Equal(new[] { "3:True", "4:False" }, s.Of(2).Select(p => $"{p["id"]}:{p["didLaunch"]}"));
            Assert.Equal(2, (int)s.Of(11).Single()["errorType"]);
        }

        [Fact]
        public void DownloadsGoToTheDeviceService()
        {
            Assert.Contains("Download created. File: \"/tmp/a.zip\"", Log);
            Assert.Contains("Download complete. File: \"/tmp/a.zip\"", Log);
            Assert.DoesNotContain(s.Of(11), error => (int)error["errorType"] == 3);
        }

        [Fact]
        public void FileUrlTrustIsAnswered()
        {
            var answer = s.Of(17).Single();
            Assert.Equal("5 file:///tmp/a.pdf False", $"{answer["id"]} {answer["fileUrlSpec"]} {answer["isTrusted"]}");
        }

        [Fact]
        public void RememberedDecisionsComeBackInTheNextConfigChanged()
        {
            var configs = s.Of(105);
            Assert.Equal(new[] { "", "https://trusted.example.com", "https://trusted.example.com", "" },
                configs.Take(4).Select(c => string.Join(",", c["userTrustedOrigins"])));
            Assert.Equal("https://untrusted.example.com", string.Join(",", configs[3]["userUntrustedOrigins"]));
            Assert.Contains("Browser.SBX.State.UserUntrustedOrigins[]=https://untrusted.example.com", s.Store);
        }

        [Fact]
        public void DormantStateIsStored() => Assert.Contains("Browser.SBX.State.HasError=true", s.Store);

        [Fact]
        public void LogMessageGoesToTheLog() => Assert.Contains("Error: extension says hello", Log);

        [Fact]
        public void PhishingCategoryIsUnknownWithoutTheHostService() =>
            Assert.Equal("11:2", s.Of(75).Select(p => $"{p["id"]}:{p["category"]}").Single());

        [Fact]
        public void ScreenshotAnalysisFailsWithoutTheHostService()
        {
            var answer = s.Of(102).Single();
            Assert.Equal("12 0 https://phish.example.com", $"{answer["id"]} {answer["result"]} {answer["url"]}");
        }

        [Theory]
        [InlineData("PreparePhishingReportV22", "PreparePhishingReportV28", "PreparePhishingReportV32", "AddPhishingReportActionV22", "SendPhishingReportV22")]
        [InlineData("MakeUrlFilteringAlertV26", "MakeUrlFilteringAlertV27", "MakeUrlFilteringAlertV28")]
        public void NotificationsAreHandedToTheChannel(params string[] types) => Assert.All(types, type =>
        {
            Assert.Contains($"\"type\": \"{type}\"", Log);
            Assert.DoesNotContain($"Unhandled message type: {type}", Log);
        });

        [Fact]
        public void HostStatusChangeUpdatesTheAllowList() =>
            Assert.Contains("phish.example.com", s.Of(105).Last()["identityProtection"]["userAllowedHosts"].ToObject<string[]>());

        // Status updates (heartbeat, exit) need the extension's report: only the heartbeat before it lacks one.
        [Fact]
        public void IdentityProtectionRunningIsTakenForStatusUpdates() =>
            Assert.Single(Log.Split('\n'), line => line.Contains("Extension hasn't reported if Identity Protection is running"));
    }

    public class WeldeLioRulesTests
    {
        [Theory]
        [InlineData(Protocol.Version.V1, 5, false)]
        [InlineData(Protocol.Version.V15, 56, true)]
        [InlineData(Protocol.Version.V21, 64, true)]
        [InlineData(Protocol.Version.V33, 105, true)]
        public void HandshakeAtVersion(string version, int configChanged, bool heartbeat)
        {
            using (var host = new WeldeLioHost())
            {
                host.Run(WeldeLioHost.Handshake(version), WeldeLioHost.ConfigRequest, WeldeLioHost.Msg(50, new { id = 9 }));
                Assert.Equal(version, (string)host.Of(0).Single()["versions"].Single());
                Assert.Single(host.Of(configChanged));
                Assert.Equal(heartbeat, host.Of(50).Any());
            }
        }

        [Theory]
        [InlineData(Protocol.Version.V33, Protocol.Version.V21, Protocol.Version.V33)]
        [InlineData(Protocol.Version.V1, "tag:other", Protocol.Version.V1)]
        [InlineData(null, "tag:other", "tag:another")]
        public void NegotiationTakesTheHighestCommonVersion(string expected, params string[] offered)
        {
            using (var host = new WeldeLioHost())
            {
                host.Run(WeldeLioHost.Handshake(offered), WeldeLioHost.ConfigRequest);
                Assert.Equal(expected, (string)host.Of(0).SingleOrDefault()?["versions"].Single());
                Assert.Equal(expected != null, host.Replies.Count > 1);
            }
        }

        private sealed class Receiver : IHandshakeReceiver
        {
            public event OnHandshakeReceived OnHandshakeReceived;
            public void Offer(string version) => OnHandshakeReceived(new[] { version });
        }

        // A MessageWriter on a pipe over memory streams, handshaken at |version| (none when null).
        private static void WithWriter(string version, Action<MessageWriter, MessagePipe, List<Message>> test)
        {
            using (var pipe = new MessagePipe(new MemoryStream(), new MemoryStream(), Dispatcher.CurrentDispatcher))
            {
                var receiver = new Receiver();
                var writer = new MessageWriter(pipe, receiver);
                var sent = new List<Message>();
                writer.OnMessageSent += sent.Add;
                if (version != null)
                {
                    receiver.Offer(version);
                }
                test(writer, pipe, sent);
            }
        }

        private sealed class MalformedChannel : IBrChannel
        {
            public void LaunchSecureBrowserFromHostSvr(string url) { }
            public void HandleBrowserExtensionRequest(string jsonRequest, out string jsonResponse) => jsonResponse = "{not json";
            public void HandleBrowserExtensionNotification(string jsonEvent) { }
        }

        // An answer of the host service that is not JSON still gets the extension its answer: category Unknown.
        [Fact]
        public void MalformedPhishingCategoryAnswerIsUnknown() => WithWriter(Protocol.Version.V33, (writer, pipe, sent) =>
        {
            var store = new DummyConfigObserverLib();
            var router = new MessageRouter(new MessageDecoder(new MessageReader(pipe)));
            using (var handler = new IdentityProtectionMessageHandler(new BrowserInfoHandler(store, false), new MalformedChannel(), store,
                new ConfigReader(new EnvVars(), store, false), router, writer, pipe, Dispatcher.CurrentDispatcher))
            {
                Assert.False(handler.HandleMessage(new PhishingCategoryRequestV22Message(11, "https://phish.example.com")));
            }
            var answer = (PhishingCategoryResponseV22Message)sent.Last();
            Assert.Equal("11 Unknown", $"{answer.Id} {answer.Category}");
        });

        [Theory]
        [InlineData(Protocol.Version.V1, Message.Types.ConfigChangedV1)]
        [InlineData(Protocol.Version.V3, Message.Types.ConfigChangedV3)]
        [InlineData(Protocol.Version.V4, Message.Types.ConfigChangedV4)]
        [InlineData(Protocol.Version.V5, Message.Types.ConfigChangedV5)]
        [InlineData(Protocol.Version.V7, Message.Types.ConfigChangedV7)]
        [InlineData(Protocol.Version.V8, Message.Types.ConfigChangedV8)]
        [InlineData(Protocol.Version.V10, Message.Types.ConfigChangedV9)]
        [InlineData(Protocol.Version.V11, Message.Types.ConfigChangedV11)]
        [InlineData(Protocol.Version.V12, Message.Types.ConfigChangedV12)]
        [InlineData(Protocol.Version.V13, Message.Types.ConfigChangedV13)]
        [InlineData(Protocol.Version.V14, Message.Types.ConfigChangedV14)]
        [InlineData(Protocol.Version.V16, Message.Types.ConfigChangedV15)]
        [InlineData(Protocol.Version.V17, Message.Types.ConfigChangedV17)]
        [InlineData(Protocol.Version.V19, Message.Types.ConfigChangedV19)]
        [InlineData(Protocol.Version.V20, Message.Types.ConfigChangedV20)]
        [InlineData(Protocol.Version.V21, Message.Types.ConfigChangedV21)]
        [InlineData(Protocol.Version.V22, Message.Types.ConfigChangedV22)]
        [InlineData(Protocol.Version.V23, Message.Types.ConfigChangedV23)]
        [InlineData(Protocol.Version.V25, Message.Types.ConfigChangedV24)]
        [InlineData(Protocol.Version.V27, Message.Types.ConfigChangedV26)]
        [InlineData(Protocol.Version.V28, Message.Types.ConfigChangedV28)]
        [InlineData(Protocol.Version.V32, Message.Types.ConfigChangedV29)]
        [InlineData(Protocol.Version.V33, Message.Types.ConfigChangedV33)]
        public void ConfigChangedIsTheNewestTheVersionHas(string version, Message.Types expected) => WithWriter(version, (writer, pipe, sent) =>
        {
            var store = new DummyConfigObserverLib();
            var router = new MessageRouter(new MessageDecoder(new MessageReader(pipe)));
            new ConfigRequestHandler(new DummyDeviceServicePerUser(), new ConfigReader(new EnvVars(), store, false), writer, router, new BrowserInfoHandler(store, false))
                .HandleMessage(new ConfigRequestV1Message(1, 1, new BrowserInfo { Browser = "chrome", URLHostname = "x" }));
            Assert.Equal(expected, sent[1].MessageType);
        });

        [Theory]
        [InlineData(null, typeof(MessageSentBeforeHandshakenException))]
        [InlineData(Protocol.Version.V9, typeof(UnsupportedMessageException))]
        [InlineData(Protocol.Version.V10, null)]
        public void WriterRefusesTypesTheVersionLacks(string version, Type refusal) => WithWriter(version, (writer, pipe, sent) =>
        {
            Assert.Equal(refusal, Record.Exception(() => writer.WriteMessage(new HeartbeatV10Message(1)))?.GetType());
            Assert.Equal(refusal == null, sent.Any(message => message.MessageType == Message.Types.HeartbeatV10));
        });

        [Theory]
        [InlineData(0, new[] { 0 })]
        [InlineData(2000, new[] { 2000 })]
        [InlineData(4001, new[] { 2000, 2000, 1 })]
        public void ReputationIsSentInChunksOf2000(int count, int[] sizes)
        {
            var sites = Enumerable.Range(0, count).Select(i => new Pair<string, ulong>($"s{i}.example", 1)).ToArray();
            var chunks = ReputationChunker.Chunk(sites).ToArray();
            Assert.Equal(sizes, chunks.Select(chunk => chunk.ReputableSites.Length));
            Assert.Equal(sizes.Select((_, i) => i * 2000), chunks.Select(chunk => chunk.Index));
            Assert.All(chunks, chunk => Assert.Equal(count, chunk.Total));
        }

        private static byte[] Frame(string json) => Frame(Encoding.UTF8.GetByteCount(json), json);

        private static byte[] Frame(int length, string body) => BitConverter.GetBytes(length).Concat(Encoding.UTF8.GetBytes(body)).ToArray();

        // Undecodable JSON is logged and dropped; a frame cut short is the end of input; a negative length kills the reader.
        [Theory]
        [InlineData("{not json", 0, 0)]
        [InlineData(null, 100, 0)]
        [InlineData(null, -5, 1)]
        public void FramingErrors(string json, int length, int exitCode)
        {
            using (var host = new WeldeLioHost())
            {
                var handshake = Frame(WeldeLioHost.Handshake(Protocol.Version.V21));
                var result = json != null ? host.RunRaw(Frame(json), handshake) : host.RunRaw(handshake, Frame(length, "{\"ty"));
                Assert.Equal((exitCode, 1), result);
            }
        }
    }
}
