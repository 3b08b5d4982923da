/*
 * Launches the wrapper jar with java under the configured user and tracks whether a stop was
 * requested. Every member other than Start uses the process object that Start creates, and Start
 * destroys any earlier one first, which resets both flags. The command line is built from
 * ControllerDaemon settings read at each Start, with every argument quoted for Windows parsing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalreNex.Windows.UserScopedProcess;
using RalreNex.Windows.UserScopedProcess.Io;
namespace RalreNex.Daemon.Controller
{
    public class DaemonProcess
    {
        private readonly ControllerDaemon daemon;
        /// <summary>
        /// True only while Kill runs inside Stop; the finally clears it even if Kill throws.
        /// </summary>
        public bool isTerminating { get; private set; }
        /// <summary>
        /// Stays true after Stop until Destroy, which Start calls when replacing the process.
        /// </summary>
        public bool issuedTermination { get; private set; }
        private UserScopedProcess process;
        public DaemonProcess(ControllerDaemon daemon)
        {
            this.daemon = daemon;
        }
        public void Start()
        {
            if (process != null)
            {
                Destroy();
            }
            process = UserScopedProcess.Create();
            process.Start(CreateStartInfo());
            process.EnableWatchForExit();
        }
        public void Stop()
        {
            issuedTermination = true;
            isTerminating = true;
            try
            {
                process.Kill();
            }
            finally
            {
                isTerminating = false;
            }
        }
        public void Destroy()
        {
            process.Destroy();
            isTerminating = false;
            issuedTermination = false;
        }
        public bool IsRunning()
        {
            return !process.HasExited();
        }
        public void WaitForExit()
        {
            process.WaitForExit(null);
        }
        public int GetExitCode()
        {
            return process.GetExitCode();
        }
        public void OnStandardOutput(OnStandardOutput onStandardOutput)
        {
            process.GetIo().OnStandardOutput(onStandardOutput);
        }
        public void OnStandardError(OnStandardError onStandardError)
        {
            process.GetIo().OnStandardError(onStandardError);
        }
        private string FetchWrapperPath()
        {
            if (daemon.wrapperPath != null)
            {
                return daemon.wrapperPath;
            }
            // With no explicit path, directory C:\d gives C:\d\wrapper.jar on Windows.
            return daemon.directory + Path.DirectorySeparatorChar
                + daemon.wrapperFileName;
        }
        /// <summary>
        /// Quotes by the standard Windows command-line rules so each argument reads back whole;
        /// arguments without space, tab, newline, vertical tab or quote pass unchanged, and empty
        /// ones become a pair of quotes.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            if (string.IsNullOrEmpty(argument))
            {
                return "\"\"";
            }
            if (argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return argument;
            }
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char character in argument)
            {
                // Backslashes are only counted here because their escaping depends on what
                // follows: before a quote each is doubled and one more escapes the quote, so a\"b
                // becomes "a\\\"b", elsewhere they stay literal.
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }
                builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they don't escape the closing quote, e.g. C:\My
            // Dir\ becomes "C:\My Dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
        private UserScopedProcessStartInfo CreateStartInfo()
        {
            var startInfo = new UserScopedProcessStartInfo()
            {
                fileName = "java"
            };
            // For memoryLimit 1024 this yields -Xms256M -Xmx1024M -jar, the wrapper path, then
            // -directory and the directory.
            var argumentsList = new List<string>()
            {
                "-Xms" + (daemon.memoryLimit / 4) + "M",
                "-Xmx" + daemon.memoryLimit + "M",
                "-jar",
                FetchWrapperPath(),
                "-directory", daemon.directory,
            };
            if (daemon.daemonPath != null)
            {
                argumentsList.Add("-daemon-path");
                argumentsList.Add(daemon.daemonPath);
            }
            // Null and false both omit the flag.
            if (daemon.ignoreStatusHandshake == true)
            {
                argumentsList.Add("-ignore-node-status-handshake");
            }
            startInfo.arguments = string.Join(" ", argumentsList.ConvertAll(QuoteArgument));
            startInfo.createNoWindow = true;
            startInfo.workingDirectory = daemon.directory;
            startInfo.redirectStandardError = true;
            startInfo.redirectStandardOutput = true;
            startInfo.userName = daemon.userName;
            return startInfo;
        }
    }
}
