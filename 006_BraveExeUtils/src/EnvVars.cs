using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Utils
{
    // A copy of the process environment (names case-insensitive, as on Windows) that callers may add to.
    public class EnvVars
    {
        private readonly Dictionary<String, String> vars = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public EnvVars()
        {
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                vars[(String)entry.Key] = (String)entry.Value;
            }
        }

        // Throws KeyNotFoundException when the variable is not set.
        public String this[String name]
        {
            get { return vars[name]; }
            set { vars[name] = value; }
        }

        // Expands %NAME% from these variables (an unknown name stays as written, like ExpandEnvironmentStrings)
        // and uses the platform's directory separator.
        public String ExpandPath(String path)
        {
            String expanded = Regex.Replace(path, "%([^%]+)%",
                match => vars.TryGetValue(match.Groups[1].Value, out String value) ? value : match.Value);
            return expanded.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public static String ResolveEnvVar(String name)
        {
            String value = Environment.GetEnvironmentVariable(name);
            if (value == null)
            {
                throw new KeyNotFoundException($"Environment variable {name} is not set");
            }
            return value;
        }
    }
}
