/*
 * Fixed status strings, one for success and one for failure.
 */
namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;

public static class ElevatedApiResponses
{
  public static readonly string Success = "SUCCESS";
  public static readonly string Failure = "FAILURE";
}
