using System;
using ConfigNamespace;
using WeldeLio;
using System.Runtime;



namespace WeldeLio
{
    /// <summary>
    /// Fallback for when no native config library is used: every getter returns None, so callers
    /// fall back to their defaults. Setters discard the value, and OnUpdatedId is never raised.
    /// </summary>
    public class DummyConfigObserverLib : IConfigObserverLib
    {
        
        public event UpdatedId OnUpdatedId;
        

        #region Getters
        public Utils.Optional<int> GetIntProperty(string name)
        {
            return Utils.Optional<int>.None();
        }

        public Utils.Optional<bool> GetBoolProperty(string name)
        {
            return Utils.Optional<bool>.None();
        }

        public Utils.Optional<string> GetStringProperty(string name)
        {
            return Utils.Optional<string>.None();
        }

        public Utils.Optional<string[]> GetStringListProperty(string name)
        {
            return Utils.Optional<String[]>.None();
        }
        #endregion

        #region Setters

        public void SetStringListProperty(string name, string[] value)
        {
            return;
        }

        public void AddToStringListProperty(string name, string value)
        {
            return;
        }

        public void RemoveFromStringListProperty(string name, string strToRemove)
        {
            return;
        }


        public void SetStringProperty(string name, string value)
        {
            return;
        }

        public void SetBoolProperty(string name, bool value)
        {
            return;
        }
        #endregion

        // IsBralaraEnabled returns an Optional bool, rather than a bool, so we need a separate function for it
        // We cannot simply convert Optional bool to bool when we retrieve its value, because doing so will lead to 
        // a crash if the underlying bool does not have a value. 
        public Utils.Optional<bool> IsBralaraEnabled(bool ignoreTemplate = false)
        {
            // None, not false, so callers cannot tell this apart from a failed native query.
            return Utils.Optional<bool>.None();
        }

        public Utils.Optional<bool> StartedBySecureBrowser()
        {
            return Utils.Optional<bool>.None();
        }

		public Utils.Optional<string> GenerateThreatCloudAuthQueryParams()
		{
			return Utils.Optional<string>.None();
		}

        public void Dispose()
        {
            return;
        }
    }
}
