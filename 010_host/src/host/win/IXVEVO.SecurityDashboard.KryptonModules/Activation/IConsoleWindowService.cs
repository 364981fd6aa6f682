/*
 * Lets other services ask whether the console window is currently open.
 */
namespace IXVEVO.SecurityDashboard.KryptonModules.Activation
{
    public interface IConsoleWindowService
    {
        bool ConsoleOpen();
    }
}
