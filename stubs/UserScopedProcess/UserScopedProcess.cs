// Replacement for the RalreNex.Windows.UserScopedProcess library: only the members that
// RalreNex.Daemon.Controller calls, handing on to System.Diagnostics.Process.
using System.Diagnostics;
using System.Threading;
using RalreNex.Windows.UserScopedProcess.Io;
namespace RalreNex.Windows.UserScopedProcess
{
    public class UserScopedProcess
    {
        private readonly Process process = new Process();
        private UserScopedProcessIo io;
        public static UserScopedProcess Create()
        {
            return new UserScopedProcess();
        }
        public void Start(UserScopedProcessStartInfo startInfo)
        {
            process.StartInfo = new ProcessStartInfo(startInfo.fileName, startInfo.arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = startInfo.createNoWindow,
                WorkingDirectory = startInfo.workingDirectory,
                RedirectStandardOutput = startInfo.redirectStandardOutput,
                RedirectStandardError = startInfo.redirectStandardError,
                // On Linux the child runs as this user when the caller is root.
                UserName = startInfo.userName
            };
            process.Start();
            io = new UserScopedProcessIo(process);
        }
        public void EnableWatchForExit()
        {
            process.EnableRaisingEvents = true;
        }
        public void Kill()
        {
            process.Kill();
        }
        /// <summary>
        /// Kill does nothing once the process has exited, so this ends it only if it still runs.
        /// </summary>
        public void Destroy()
        {
            process.Kill();
            process.WaitForExit();
        }
        public bool HasExited()
        {
            return process.HasExited;
        }
        /// <summary>
        /// Null waits without limit, and then also until the redirected streams are read to their end.
        /// </summary>
        public void WaitForExit(int? milliseconds)
        {
            process.WaitForExit(milliseconds ?? Timeout.Infinite);
        }
        public int GetExitCode()
        {
            return process.ExitCode;
        }
        public UserScopedProcessIo GetIo()
        {
            return io;
        }
    }
    public class UserScopedProcessStartInfo
    {
        public string fileName { get; set; }
        public string arguments { get; set; }
        public bool createNoWindow { get; set; }
        public string workingDirectory { get; set; }
        public bool redirectStandardOutput { get; set; }
        public bool redirectStandardError { get; set; }
        public string userName { get; set; }
    }
}
