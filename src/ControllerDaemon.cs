/*
 * Holds the settings for one Java daemon launch, which DaemonProcess reads at each Start; the
 * constructor creates that DaemonProcess bound to this instance.
 */
namespace RalreNex.Daemon.Controller
{
    public class ControllerDaemon
    {
        public string wrapperFileName { get; set; } = "wrapper.jar";
        /// <summary>
        /// In megabytes; becomes the -Xmx value, and a quarter of it, by integer division, the -Xms
        /// value.
        /// </summary>
        public int memoryLimit { get; set; } = 1024;
        public ControllerDaemon(string directory)
        {
            this.directory = directory;
            process = new DaemonProcess(this);
        }
        public DaemonProcess process { get; }
        public string directory { get; set; }
        public string daemonPath { get; set; }
        public string wrapperPath { get; set; }
        public string userName { get; set; }
        public bool? ignoreStatusHandshake { get; set; }
        public static ControllerDaemon Create(string directory)
        {
            return new ControllerDaemon(directory);
        }
    }
}
