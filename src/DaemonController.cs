/*
 * Forwards each lifecycle call to the daemon's shared DaemonProcess, so controllers built on the
 * same daemon drive one process and see the same termination flags.
 */
namespace RalreNex.Daemon.Controller
{
    public class DaemonController
    {
        private readonly ControllerDaemon daemon;
        public DaemonController(ControllerDaemon daemon)
        {
            this.daemon = daemon;
        }
        public void Start()
        {
            daemon.process.Start();
        }
        public void Stop()
        {
            daemon.process.Stop();
        }
        public void Destroy()
        {
            daemon.process.Destroy();
        }
        public void Await()
        {
            daemon.process.WaitForExit();
        }
        /// <summary>
        /// Valid only after exit: an exit caused by Stop counts as normal whatever its code,
        /// otherwise any nonzero code, such as 1, is abnormal.
        /// </summary>
        public bool HasTerminatedAbnormally()
        {
            if (daemon.process.IsRunning())
            {
                throw new DaemonControllerException("Daemon is still running");
            }
            if (daemon.process.issuedTermination)
            {
                return false;
            }
            return daemon.process.GetExitCode() != 0;
        }
        public bool IsRunning()
        {
            return daemon.process.IsRunning();
        }
        /// <summary>
        /// Start already destroys an earlier process and resets its flags, so Stop here only ends a
        /// running one first.
        /// </summary>
        public void Restart()
        {
            if (IsRunning())
            {
                Stop();
            }
            Start();
        }
        public static DaemonController Create(ControllerDaemon controllerDaemon)
        {
            return new DaemonController(controllerDaemon);
        }
    }
}
