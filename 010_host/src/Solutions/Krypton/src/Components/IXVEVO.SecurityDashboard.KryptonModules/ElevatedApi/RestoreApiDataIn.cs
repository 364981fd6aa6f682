/*
 * Carries a hash string as the data payload of an API request, bound to the API identifier passed
 * to the base class.
 */
using System;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;

public sealed class RestoreApiDataIn : BaseApiDataIn
{
  private string mData;

  public RestoreApiDataIn(Guid apiId, string hash)
    : base(apiId)
  {
    this.mData = hash;
  }

  public override string GetData() => this.mData;
}
