/*
 * Each sealed subclass below turns an API id and typed values into a JSON payload for an elevated
 * call. The constructor fills the matching argument class, serializes it with System.Text.Json and
 * stores the text in mData. GetData then returns that stored string unchanged on every call.
 * VoidApiDataIn sets nothing, so its GetData returns the empty string.
 */
using System;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;
using System.Text.Json;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public abstract class ElevatedApiDataIn : BaseApiDataIn
    {
        /// <summary>
        /// Starts as the empty string, so GetData never returns null. Each subclass overwrites it
        /// once, in its constructor.
        /// </summary>
        protected string mData = "";
        
        public ElevatedApiDataIn(Guid apiId) : base(apiId) { }

        public override string GetData()
        {
            return mData;
        }
    }

    public sealed class VoidApiDataIn : ElevatedApiDataIn
    {
        public VoidApiDataIn(Guid apiId) : base(apiId) { }
    }

    public sealed class StringApiDataIn : ElevatedApiDataIn
    {
        public StringApiDataIn(Guid apiId, string data) : base(apiId)
        {
            var arguments = new ElevatedApiStringArg
            {
                Data = data
            };

            // With default serializer options, property names keep their case: data "abc" gives
            // {"Data":"abc"}, and null data gives {"Data":null}.
            mData = JsonSerializer.Serialize(arguments);
        }

    }

    public sealed class BoolApiDataIn : ElevatedApiDataIn
    {
        public BoolApiDataIn(Guid apiId, bool data) : base(apiId)
        {
            var arguments = new ElevatedApiBoolArg
            {
                Data = data
            };

            mData = JsonSerializer.Serialize(arguments);
        }
    }

    public sealed class IntApiDataIn : ElevatedApiDataIn
    {
        public IntApiDataIn(Guid apiId, int data) : base(apiId)
        {
            var arguments = new ElevatedApiIntArg
            {
                Data = data
            };

            mData = JsonSerializer.Serialize(arguments);
        }

    }

    public sealed class DeleteApiDataIn : ElevatedApiDataIn
    {
        public DeleteApiDataIn(Guid apiId, string path, string hash) : base(apiId)
        {
            var arguments = new ElevatedApiDeleteFileArgs
            {
                Path = path,
                Hash = hash
            };

            // Both values are written even when null, e.g. path "C:\x" with a null hash gives
            // {"Path":"C:\x","Hash":null}.
            mData = JsonSerializer.Serialize(arguments);
        }
    }

    public sealed class ProcessExclusionApiDataIn : ElevatedApiDataIn
    {
        public ProcessExclusionApiDataIn(Guid apiId, string path, bool checkExisting) : base(apiId)
        {
            var arguments = new ElevatedApiAddProcessExclusionArgs
            {
                Path = path,
                CheckExisting = checkExisting
            };

            mData = JsonSerializer.Serialize(arguments);
        }
    }
}
