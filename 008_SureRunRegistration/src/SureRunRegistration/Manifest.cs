/*
 * Reads an XML manifest for two values: the first non-empty guid attribute on a watchedItem
 * element, and a service executable path from the first srvc element that has a path child. That
 * path is the element text, or, when readFromRegistry is "true", the registry value named by
 * registryValueName under the key given in the text. An ImagePath value is a command line, so
 * CommandToPath strips its quotes and arguments. Either field stays null when nothing matches.
 */
using System.Xml;
using Microsoft.Win32;

/// <summary>
/// Parser for HPSureRun watch list manifests.
/// </summary>
class Manifest
{
    /// <summary>
    /// Null when no watchedItem has a non-empty guid attribute; Program treats that as an invalid
    /// manifest.
    /// </summary>
    public string ItemGuid;
    public string ServicePath;

    public Manifest(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(path);

        foreach (XmlElement item in doc.GetElementsByTagName("watchedItem"))
        {
            var guid = item.GetAttribute("guid");
            if (guid != "")
            {
                ItemGuid = guid;
                break;
            }
        }

        // Only the first srvc element with a path child counts, because every branch below ends
        // the loop. A missing registry value also ends it, leaving ServicePath null.
        foreach (XmlElement item in doc.GetElementsByTagName("srvc"))
        {
            var paths = item.GetElementsByTagName("path");
            if (paths.Count == 0)
            {
                continue;
            }

            var pathElement = (XmlElement)paths[0];
            var location = pathElement.InnerText;
            if (pathElement.GetAttribute("readFromRegistry") == "true")
            {
                var name = pathElement.GetAttribute("registryValueName");
                var registry_entry = Registry.GetValue(location, name, null) as string;
                if (registry_entry == null)
                {
                    break;
                }
                if (name == "ImagePath")
                {
                    ServicePath = CommandToPath(registry_entry);
                    break;
                }
                ServicePath = registry_entry;
                break;
            }
            ServicePath = location;
            break;
        }
    }

    /// <summary>
    /// Example: "\"C:\\A B\\x.exe\" -k" gives C:\A B\x.exe, and "C:\\x.exe -k" is cut at its first
    /// space to C:\x.exe. A leading quote with no closing quote falls through to the space rule.
    /// </summary>
    protected string CommandToPath(string command)
    {
        const char pathQuote = '"';
        const char termination = ' ';
        const string pathQuotes = "\"";
        if (command.StartsWith(pathQuotes, System.StringComparison.Ordinal))
        {
            int end = command.IndexOf(pathQuote, 1);
            if (end != -1)
            {
                return command.Substring(1, end - 1);
            }
        }
        int terminationIndex = command.IndexOf(termination);
        if (terminationIndex != -1)
        {
            return command.Substring(0, terminationIndex);
        }
        return command;
    }
}
