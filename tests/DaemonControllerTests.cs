/*
 * Runs the controller end to end against a wrapper.jar copied into a fresh temp folder and checks
 * what the service reports back on its output lines: JVM options ("jvm: "), arguments ("arg: "),
 * working directory ("dir: ") and user ("user: "). Run starts a service, attaches queue receivers,
 * waits for the directory line, then stops and awaits it. The other tests drive Start, Stop,
 * Restart, Destroy and Await directly and check IsRunning, HasTerminatedAbnormally and the exit
 * code.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using RalreNex.Daemon.Controller;
using Xunit;
namespace RalreNex.Daemon.Controller.Tests
{
    public class DaemonControllerTests
    {
        // A fresh folder under the temp folder, readable by other users, holding the stand-in jar.
        private static string CreateFolder(string name = "service")
        {
            // The GUID, formatted without hyphens, gives each call its own parent folder, so the
            // name can repeat across tests without a clash.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "wrapper.jar"),
                Path.Combine(folder, "wrapper.jar"));
            return folder;
        }

        // Starts the service, takes its lines until it has reported its directory, then stops it.
        private static (string[] output, string[] errors) Run(ControllerDaemon daemon)
        {
            var controller = DaemonController.Create(daemon);
            var output = new ConcurrentQueue<string>();
            var errors = new ConcurrentQueue<string>();
            controller.Start();
            // Receivers are attached after Start; the thread-safe queues take lines from the
            // process's reader threads.
            daemon.process.OnStandardOutput(output.Enqueue);
            daemon.process.OnStandardError(errors.Enqueue);
            // The "dir: " line serves as the sign that startup output is complete; without it
            // within 30 seconds the test fails instead of hanging.
            Assert.True(SpinWait.SpinUntil(() => output.Any(line => line.StartsWith("dir: ")), 30000));
            controller.Stop();
            controller.Await();
            return (output.ToArray(), errors.ToArray());
        }

        [Fact]
        public void StartPassesTheSettingsToTheService()
        {
            // The space, quote and trailing backslash check that the directory reaches the service
            // as one unchanged argument.
            var directory = CreateFolder("a b\"c\\");
            var daemon = ControllerDaemon.Create(directory);
            daemon.memoryLimit = 64;
            daemon.daemonPath = Path.Combine(directory, "wrapper.jar");
            daemon.ignoreStatusHandshake = true;
            var output = Run(daemon).output;
            // Only these two options are expected for a limit of 64, in this order.
            Assert.Equal(new[] { "jvm: -Xms16M", "jvm: -Xmx64M" },
                output.Where(line => line.StartsWith("jvm: -Xm")));
            // Each flag is expected right before its value, followed by the handshake flag because
            // ignoreStatusHandshake is true.
            Assert.Equal(new[] { "arg: -directory", "arg: " + directory,
                "arg: -daemon-path", "arg: " + daemon.daemonPath,
                "arg: -ignore-node-status-handshake" },
                output.Where(line => line.StartsWith("arg: ")));
            Assert.Contains("dir: " + directory, output);
        }

        [Fact]
        public void StartUsesAnExplicitWrapperPathInsteadOfTheDirectory()
        {
            // This folder holds no wrapper.jar, so the service can only start through wrapperPath.
            var directory = Directory.CreateTempSubdirectory().FullName;
            var daemon = ControllerDaemon.Create(directory);
            daemon.wrapperPath = Path.Combine(CreateFolder(), "wrapper.jar");
            daemon.ignoreStatusHandshake = false;
            var output = Run(daemon).output;
            // With no daemonPath and the handshake not ignored, only the directory pair is
            // expected.
            Assert.Equal(new[] { "arg: -directory", "arg: " + directory },
                output.Where(line => line.StartsWith("arg: ")));
        }

        [Fact]
        public void ReceiversGetTheServiceOutputAndErrorLines()
        {
            var (output, errors) = Run(ControllerDaemon.Create(CreateFolder()));
            Assert.Contains("user: " + Environment.UserName, output);
            // The service is expected to write exactly one error line.
            Assert.Single(errors);
        }

        [Fact]
        public void StoppedServiceHasNotTerminatedAbnormally()
        {
            var controller = DaemonController.Create(ControllerDaemon.Create(CreateFolder()));
            controller.Start();
            // Asking for the outcome while the service still runs throws.
            Assert.Throws<DaemonControllerException>(() => controller.HasTerminatedAbnormally());
            controller.Stop();
            controller.Await();
            Assert.False(controller.IsRunning());
            Assert.False(controller.HasTerminatedAbnormally());
        }

        [Fact]
        public void ServiceExitingWithAnErrorHasTerminatedAbnormally()
        {
            var daemon = ControllerDaemon.Create(CreateFolder());
            // A daemon path of "missing" makes the service exit by itself with code 1, so Run is
            // not used, since it would wait for a "dir: " line.
            daemon.daemonPath = "missing";
            var controller = DaemonController.Create(daemon);
            controller.Start();
            controller.Await();
            Assert.True(controller.HasTerminatedAbnormally());
            Assert.Equal(1, daemon.process.GetExitCode());
        }

        [Fact]
        public void RestartStartsANewRunWithTheCurrentSettings()
        {
            var daemon = ControllerDaemon.Create(CreateFolder());
            var controller = DaemonController.Create(daemon);
            controller.Start();
            // Restart is called on a running service and leaves it running.
            controller.Restart();
            Assert.True(controller.IsRunning());
            controller.Stop();
            controller.Await();
            daemon.daemonPath = "missing";
            // The path changed after Stop applies to this new run, which then ends abnormally.
            controller.Restart();
            controller.Await();
            Assert.True(controller.HasTerminatedAbnormally());
        }

        [Fact]
        public void DestroyEndsARunningService()
        {
            var controller = DaemonController.Create(ControllerDaemon.Create(CreateFolder()));
            controller.Start();
            controller.Destroy();
            // IsRunning is false right after Destroy, with no Await.
            Assert.False(controller.IsRunning());
        }

        [Fact]
        public void ServiceRunsAsTheConfiguredUser()
        {
            var daemon = ControllerDaemon.Create(CreateFolder());
            daemon.userName = "nobody";
            Assert.Contains("user: nobody", Run(daemon).output);
        }
    }
}
