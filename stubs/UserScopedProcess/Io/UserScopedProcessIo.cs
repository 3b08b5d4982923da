// Replacement for the RalreNex.Windows.UserScopedProcess library: the standard output and error
// of a started process, handed on line by line from System.Diagnostics.Process.
using System.Diagnostics;
namespace RalreNex.Windows.UserScopedProcess.Io
{
    public delegate void OnStandardOutput(string line);
    public delegate void OnStandardError(string line);
    public class UserScopedProcessIo
    {
        private readonly Process process;
        private OnStandardOutput standardOutputReceivers;
        private OnStandardError standardErrorReceivers;
        public UserScopedProcessIo(Process process)
        {
            this.process = process;
        }
        /// <summary>
        /// Reading begins with the first receiver; the pipe holds what came before, so no line is lost.
        /// </summary>
        public void OnStandardOutput(OnStandardOutput onStandardOutput)
        {
            bool first = standardOutputReceivers == null;
            standardOutputReceivers += onStandardOutput;
            if (first)
            {
                // The null that marks the end of the stream is not handed on.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        standardOutputReceivers(e.Data);
                    }
                };
                process.BeginOutputReadLine();
            }
        }
        public void OnStandardError(OnStandardError onStandardError)
        {
            bool first = standardErrorReceivers == null;
            standardErrorReceivers += onStandardError;
            if (first)
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        standardErrorReceivers(e.Data);
                    }
                };
                process.BeginErrorReadLine();
            }
        }
    }
}
