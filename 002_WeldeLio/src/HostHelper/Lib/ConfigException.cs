/*
 * Exception for configuration errors, optionally wrapping an inner exception.
 */
using System;

namespace WeldeLio
{
    public class ConfigException : System.Exception
    {
        public ConfigException(string message) : base(message) { }
        public ConfigException(string message, System.Exception e) : base(message, e) { }
    }
}
