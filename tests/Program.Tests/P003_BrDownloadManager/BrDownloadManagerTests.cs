using System.Linq;
using System.Reflection;
using ValneMex;
using Xunit;

namespace Program.Tests.P003_BrDownloadManager
{
    // Download itself cannot load under Mono (its Visibility fields are WPF types) and reads the registry through
    // advapi32: what of its job runs here are the texts it shows, from 003's resources and 009's size strings.
    public class P003DownloadTextTests
    {
        [Fact]
        public void EveryTextOfTheWindowAndTheRowsIsInTheResources()
        {
            PropertyInfo[] texts = typeof(BrDownloadManager.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.Equal(11, texts.Length);
            Assert.All(texts, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
            Assert.Equal("40% (2.0 KB of 5.0 KB)", string.Format(BrDownloadManager.Properties.Resources.PercentBracketsSizeOf_Fmt, 40, "2.0 KB", "5.0 KB"));
        }

        // The sizes of a row (PrettySize, PrettyTargetSize) and their unit thresholds.
        [Theory]
        [InlineData(-1L, "")]
        [InlineData(2047L, "2047 bytes")]
        [InlineData(2048L, "2.0 KB")]
        [InlineData(1048576L, "1.00 MB")]
        [InlineData(1073741824L, "1.000 GB")]
        public void SizesAreShownInTheirUnit(long bytes, string text)
        {
            Assert.Equal(text, Helpers.SizeBytesUserString(bytes));
        }
    }
}
