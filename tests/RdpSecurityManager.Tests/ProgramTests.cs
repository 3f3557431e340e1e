/*
 * Runs the private Program.Main through reflection with one argument and checks what it appends to
 * the history log. The lock file in /tmp holds the process id that the tests treat as the running
 * service's.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Xunit;

namespace RdpSecurityManager.Tests
{
    public class ProgramTests
    {
        private const string Log = "/Sysavel/Rdp Security Manager/Logs/Hystory.log";
        private const string LockFile = "/tmp/RdpSecurityManagerService.lock";

        // What the program logs while Main runs with the given arguments.
        private static string Run(string argument)
        {
            // The log's length before the call marks where this run's text starts; with no log
            // yet, everything read afterwards counts.
            long logLength = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { argument } });
            return File.ReadAllText(Log).Substring((int)logLength);
        }

        [Fact]
        public void InstRunsTheInstallerWhenTheServiceIsNotRegistered()
        {
            File.Delete(LockFile);

            string logged = Run("-inst");

            Assert.Contains("Inst: in", logged);
            Assert.Contains("Inst: out", logged);
        }

        [Fact]
        public void UninstStopsTheRunningServiceAndReturns()
        {
            // A sleep process stands in for the running service. The -uninst call must end it
            // within five seconds, and the finally block kills it if it has not ended.
            Process service = Process.Start("sleep", "60");
            File.WriteAllText(LockFile, service.Id.ToString());
            try
            {
                string logged = Run("-uninst");

                Assert.True(service.WaitForExit(5000));
                Assert.Contains("Uninst: in", logged);
                Assert.Contains("Uninst: out", logged);
                Assert.DoesNotContain("Starting services", logged);
            }
            finally
            {
                File.Delete(LockFile);
                if (!service.HasExited)
                    service.Kill();
            }
        }
    }
}
