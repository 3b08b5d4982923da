using System;
using System.IO;
using RalreNex.Daemon.Controller;

// Usage: example [DIRECTORY] [DAEMON_PATH]; DIRECTORY must hold wrapper.jar, and defaults to the
// folder of the built stand-in.
var daemon = ControllerDaemon.Create(
    args.Length > 0 ? args[0] : Path.GetDirectoryName(AppContext.BaseDirectory));
if (args.Length > 1)
{
    daemon.daemonPath = args[1];
}
var controller = DaemonController.Create(daemon);
controller.Start();
daemon.process.OnStandardOutput(line => Console.WriteLine("[out] " + line));
daemon.process.OnStandardError(line => Console.WriteLine("[err] " + line));
Console.WriteLine("Press Enter to stop the service.");
Console.ReadLine();
if (controller.IsRunning())
{
    controller.Stop();
}
controller.Await();
Console.WriteLine("Terminated abnormally: " + controller.HasTerminatedAbnormally()
    + ", exit code " + daemon.process.GetExitCode());
