/*
 * Process exit codes; RunProcess treats only Success (0) as a successful child exit.
 */
namespace Utils
{
    public enum ExitCode
    {
        Success,
        Failure
    }
}
