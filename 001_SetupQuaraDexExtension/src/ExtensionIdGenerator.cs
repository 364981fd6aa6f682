/*
 * Computes the extension ID that a development copy of the extension will have. Chrome and Edge
 * Chromium derive it by hashing the install path, while Firefox returns a fixed ID that the
 * manifest writer later stamps into the copied manifest.
 */
using Utils;
using System.Security.Cryptography;
using System.Text;
using System;

namespace SetupQuaraDexExtension
{
    public class ExtensionIdGeneratorFactory
    {
        public static IExtensionIdGenerator Get(ExtensionUtils.Browser browser)
        {
            return
                ExtensionUtils.BrowserSwitch<IExtensionIdGenerator>(
                    browser,
                    new ChromeExtensionIdGenerator(),
                    new FirefoxExtensionIdGenerator(),
                    new EdgeChromiumExtensionIdGenerator());
        }
    }

    public class ChromeExtensionIdGenerator : IExtensionIdGenerator
    {
        const int extensionIdLengthBytes = 128 / 8;
        const int extensionIdLengthNibbles = extensionIdLengthBytes * 2;
        const string hexCharacters = "0123456789abcdef";

        private string HexEncode(byte[] buffer)
        {
            var builder = new StringBuilder();
            foreach (var current in buffer)
            {
                builder.AppendFormat("{0:X2}", current);
            }
            return builder.ToString();
        }

        private int HexNibbleToInt(char hexNibble)
        {
            return hexCharacters.IndexOf(hexNibble);
        }

        /// <summary>
        /// Maps each of the first 32 hex digits to a letter from 'a' to 'p' by adding its value to
        /// 'a'. For example, a hash beginning 0x3F gives "3F", lowered to "3f", which becomes "dp";
        /// the remaining 32 digits of the 64-digit hash are ignored.
        /// </summary>
        private string TranslateHashToExtensionId(string hexEncodedHash)
        {
            // HexEncode emits uppercase digits, but hexCharacters holds only lowercase ones, so
            // without this IndexOf would return -1 for A–F.
            hexEncodedHash = hexEncodedHash.ToLower();
            var buffer = new byte[extensionIdLengthNibbles];
            for (var i = 0; i < extensionIdLengthNibbles; i++)
            {
                var hexNibble = hexEncodedHash[i];
                var lowerNibble = (int)'a' + HexNibbleToInt(hexNibble);
                buffer[i] = (byte)lowerNibble;
            }
            return new string(Encoding.ASCII.GetChars(buffer));
        }

        public string GenerateExtensionId(string extensionPath)
        {
            // The path is encoded as UTF-16 little-endian before SHA-256, so the same folder
            // spelled with different casing or separators yields a different ID.
            var extensionIdBuffer = Encoding.Unicode.GetBytes(extensionPath);
            var hashedExtensionId = SHA256.Create().ComputeHash(extensionIdBuffer);
            var hexEncodedHash = HexEncode(hashedExtensionId);
            return TranslateHashToExtensionId(hexEncodedHash);
        }
    }

    public class FirefoxExtensionIdGenerator : IExtensionIdGenerator
    {
        const string firefoxDevExtensionId = "DEV.firefoxsecurebrowsing@bralara.com";

        public string GenerateExtensionId(string extensionPath)
        {
            // Ignore parameter and return the ID in the manifest for Development
            return firefoxDevExtensionId;
        }
    }

    public class EdgeChromiumExtensionIdGenerator : ChromeExtensionIdGenerator
    {
    }
}
