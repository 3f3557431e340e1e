/*
 * Checks that Utilities.Log sets an oversized Hystory.log aside each time the limit is passed,
 * whether the call comes from a new thread or from the test thread.
 */
using System.IO;
using System.Threading;

using RdpSecurityManager.Classes;
using Xunit;

namespace RdpSecurityManager.Tests
{
    public class UtilitiesTests
    {
        private const string Logs = "/Sysavel/Rdp Security Manager/Logs";

        // Makes the log larger than its 150 MB limit, without writing the bytes.
        private static void Grow()
        {
            using (FileStream log = new FileStream(Logs + "/Hystory.log", FileMode.OpenOrCreate))
                log.SetLength(151L * 1048576);
        }

        [Fact]
        public void ALogOverItsLimitIsSetAsideEachTimeFromAnyThread()
        {
            // Any existing log folder is moved here and put back in the finally block, so the test
            // starts empty and leaves the real logs as it found them.
            string aside = Logs + ".test-aside";
            if (Directory.Exists(Logs))
                Directory.Move(Logs, aside);
            try
            {
                Directory.CreateDirectory(Logs);
                Grow();
                // Joining before the second Grow keeps the two rotations in order.
                Thread first = new Thread(() => Utilities.Log("Test", "first"));
                first.Start();
                first.Join();
                Grow();

                Utilities.Log("Test", "second");

                // The test expects the second rotation to produce a file numbered 2, while the new
                // entry goes into a fresh Hystory.log.
                Assert.True(File.Exists(Logs + "/Hystory.2.log"));
                Assert.Contains("> second", File.ReadAllText(Logs + "/Hystory.log"));
            }
            finally
            {
                Directory.Delete(Logs, true);
                if (Directory.Exists(aside))
                    Directory.Move(aside, Logs);
            }
        }
    }
}
