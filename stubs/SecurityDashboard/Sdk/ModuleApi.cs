// Stand-in for the Security Dashboard SDK's elevated module API: a module invokes an API by id with
// string data; the dashboard's elevated side finds the API in an IElevatedModule and runs it.
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi
{
    public abstract class BaseApiDataIn
    {
        protected BaseApiDataIn(Guid apiId)
        {
            ApiId = apiId;
        }

        public Guid ApiId { get; }

        public abstract string GetData();
    }

    public interface IModuleApi
    {
        // The API with this id, or null when this module has none.
        Func<string, string> GetApi(Guid apiId);
    }

    public interface IElevatedModule
    {
        IModuleApi GetModuleApi();
    }

    public interface IModuleApiInvoker
    {
        Task<string> Invoke(BaseApiDataIn dataIn);
    }
}
