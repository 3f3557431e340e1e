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

        [Fact]
        public void UninstStopsTheRunningServiceAndReturns()
        {
            Process service = Process.Start("sleep", "60");
            File.WriteAllText(LockFile, service.Id.ToString());
            long logLength = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "-uninst" } });

                Assert.True(service.WaitForExit(5000));
                string logged = File.ReadAllText(Log).Substring((int)logLength);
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
