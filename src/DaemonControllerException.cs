/*
 * Signals misuse of daemon control, such as querying exit status while running.
 */
using System;
namespace RalreNex.Daemon.Controller
{
    public class DaemonControllerException : Exception
    {
        public DaemonControllerException(string message) : base(message) { }
    }
}
