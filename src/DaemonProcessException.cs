/*
 * Derives from DaemonControllerException, so catching that also catches this.
 */
namespace RalreNex.Daemon.Controller
{
    public class DaemonProcessException : DaemonControllerException
    {
        public DaemonProcessException(string message) : base(message) { }
    }
}
