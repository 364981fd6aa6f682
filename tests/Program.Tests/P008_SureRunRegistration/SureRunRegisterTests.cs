using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.P008_SureRunRegistration
{
    // SureRunRegister's Program and Manifest are internal to the exe: reached by reflection.
    public class SureRunRegisterTests : IDisposable
    {
        private static readonly Assembly Exe = Assembly.Load("SureRunRegister");
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p008-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Write(string xml)
        {
            var path = Path.Combine(dir, "manifest.xml");
            File.WriteAllText(path, xml);
            return path;
        }

        private static int Run(params string[] args)
        {
            try
            {
                Exe.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
                return Environment.ExitCode;
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        [Theory]
        [InlineData(new object[] { new string[0] })]
        [InlineData(new object[] { new[] { "registering", "m.xml" } })]
        [InlineData(new object[] { new[] { "installing", "" } })]
        public void BadSyntaxExitsMinusOne(string[] args) => Assert.Equal(-1, Run(args));

        [Theory]
        [InlineData("<manifest><srvc><path>C:\\a.exe</path></srvc></manifest>")]
        [InlineData("<manifest><watchedItem guid=\"\" /></manifest>")]
        public void ManifestWithoutGuidExitsTwo(string xml) => Assert.Equal(2, Run("installing", Write(xml)));

        [Theory]
        [InlineData("<path>C:\\Svc\\BemSvc.exe</path>", null, "C:\\Svc\\BemSvc.exe")]
        [InlineData("<path readFromRegistry=\"true\" registryValueName=\"ImagePath\">{0}</path>", "\"C:\\A B\\BemSvc.exe\" -k", "C:\\A B\\BemSvc.exe")]
        [InlineData("<path readFromRegistry=\"true\" registryValueName=\"ImagePath\">{0}</path>", "C:\\Svc\\BemSvc.exe -k", "C:\\Svc\\BemSvc.exe")]
        [InlineData("<path readFromRegistry=\"true\" registryValueName=\"Path\">{0}</path>", "C:\\A B\\BemSvc.exe -k", "C:\\A B\\BemSvc.exe -k")]
        [InlineData("<path readFromRegistry=\"true\" registryValueName=\"Missing\">{0}</path>", null, null)]
        public void ManifestReadsGuidAndServicePath(string path, string registryValue, string expected)
        {
            var key = "HKEY_CURRENT_USER\\Software\\P008-" + Guid.NewGuid();
            Registry.SetValue(key, "ImagePath", registryValue ?? "");
            Registry.SetValue(key, "Path", registryValue ?? "");
            try
            {
                var xml = "<manifest><watchedItem /><watchedItem guid=\"6f1c2b9e-1d3a-4c55-9a0e-2b7d3c4e5f60\"><srvc /><srvc>"
                    + string.Format(path, key) + "</srvc></watchedItem><watchedItem guid=\"00000000-0000-0000-0000-000000000001\" /></manifest>";
                var manifest = Activator.CreateInstance(Exe.GetType("Manifest"), Write(xml));
                Assert.Equal("6f1c2b9e-1d3a-4c55-9a0e-2b7d3c4e5f60", Exe.GetType("Manifest").GetField("ItemGuid").GetValue(manifest));
                Assert.Equal(expected, Exe.GetType("Manifest").GetField("ServicePath").GetValue(manifest));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key.Substring("HKEY_CURRENT_USER\\".Length));
            }
        }

        // The parent-process check (ntdll/kernel32) cannot run off Windows: it must stop the tool before SureRun is called.
        [Fact]
        public void ParentCheckStandsBeforeSureRun()
        {
            Environment.SetEnvironmentVariable("SURERUN_READY_STORE", dir);
            var manifest = Write("<manifest><watchedItem guid=\"6f1c2b9e-1d3a-4c55-9a0e-2b7d3c4e5f60\" /></manifest>");
            File.WriteAllText(manifest + ".hpsign", "");
            var e = Assert.Throws<TargetInvocationException>(() => Run("activating", manifest));
            Assert.IsType<DllNotFoundException>(e.InnerException);
            Assert.False(File.Exists(Path.Combine(dir, "items.txt")));
        }
    }
}
