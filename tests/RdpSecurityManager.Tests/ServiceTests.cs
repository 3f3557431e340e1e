using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Timers;

using RdpSecurityManager.Classes;
using Xunit;

namespace RdpSecurityManager.Tests
{
    public class ServiceTests : ConfigFolder
    {
        private readonly string uuid = new Utilities().UUID;

        // Established RDP connections to 127.0.0.1:3389 from the given loopback addresses.
        private static List<IDisposable> Connect(params string[] addresses)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 3389);
            // ReuseAddress lets the port be bound again while connections from an earlier test are
            // still closing.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            List<IDisposable> open = new List<IDisposable>();
            foreach (string address in addresses)
            {
                // Binding to the given address with port 0 makes it the connection's source
                // address with any free port; every 127.x.x.x address is loopback on Linux.
                TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
                client.Connect(IPAddress.Loopback, 3389);
                open.Add(client);
                open.Add(listener.AcceptTcpClient());
            }
            listener.Stop();
            return open;
        }

        private static void Check(params string[] addresses)
        {
            List<IDisposable> connections = Connect(addresses);
            try
            {
                new Service().CheckActiveRdpConnections();
            }
            finally
            {
                connections.ForEach(c => c.Dispose());
            }
        }

        private static void Tick(Service service)
        {
            // The Timer put into the field has no Elapsed handler, so the tick runs only through
            // the direct call below.
            typeof(Service).GetField("m_mainTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new Timer { AutoReset = false });
            typeof(Service).GetMethod("m_mainTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { null, null });
        }

        [Fact]
        public void AConnectionFromAnAddressNotWhitelistedIsRecordedBlacklistedAndBlocked()
        {
            Save(new[] { "127.0.0.3" }, new string[0]);

            Check("127.0.0.2", "127.0.0.3");

            Assert.Contains(";127.0.0.2;", File.ReadAllText(Config + "/attacks.dat"));
            Assert.DoesNotContain("127.0.0.3", File.ReadAllText(Config + "/attacks.dat"));
            List<string> blacklist = Column(new Utilities().Load_Config(true), "dtBlacklist", 0);
            Assert.Contains("127.0.0.2", blacklist);
            Assert.DoesNotContain("127.0.0.3", blacklist);
            string rule = File.ReadAllText(FirewallRules);
            Assert.StartsWith("@RDP Security Manager block\t", rule);
            Assert.Contains("127.0.0.2/255.255.255.255", rule);
            Assert.DoesNotContain("127.0.0.3", rule);
        }

        [Fact]
        public void AValidTokenLetsAConnectionThroughAndAWhitelistedAddressLeavesTheRule()
        {
            Save(new[] { "127.0.0.4" }, new string[0]);
            File.WriteAllText(Config + "/tokens.dat", "UUID;ip;expirationTime\n"
                + uuid + ";127.0.0.2;" + DateTime.Now.AddHours(1).ToString("s") + "\n"
                + uuid + ";127.0.0.3;" + DateTime.Now.AddHours(-1).ToString("s") + "\n");
            // An existing block rule with fields name, addresses, enabled, action 0 (block),
            // protocol 256 (any) and profiles, which already lists the whitelisted 127.0.0.4.
            File.WriteAllText(FirewallRules, "@RDP Security Manager block\t0.0.0.0/255.255.255.255,127.0.0.4/255.255.255.255\tTrue\t0\t256\t2147483647\n");

            Check("127.0.0.2", "127.0.0.3");

            string rule = File.ReadAllText(FirewallRules);
            Assert.Contains("127.0.0.3/255.255.255.255", rule);
            Assert.DoesNotContain("127.0.0.2", rule);
            Assert.DoesNotContain("127.0.0.4", rule);
            List<string> blacklist = Column(new Utilities().Load_Config(true), "dtBlacklist", 0);
            Assert.Contains("127.0.0.3", blacklist);
            Assert.DoesNotContain("127.0.0.2", blacklist);
            Assert.DoesNotContain("127.0.0.4/255.255.255.255", blacklist);
        }

        [Fact]
        public void ATickReplacesTheTokensAndReportsAliveWithTheMachineNameAndAccount()
        {
            Directory.CreateDirectory(Central);
            File.WriteAllText(Path.Combine(Central, "tokens.dat"), "UUID;ip;expirationTime\n"
                + uuid + ";127.0.0.5;2030-01-01T00:00:00\nOTHER-MACHINE;127.0.0.6;2030-01-01T00:00:00\n");
            Service service = new Service();

            Tick(service);

            Assert.Equal(new[] { "UUID;ip;expirationTime", uuid + ";127.0.0.5;2030-01-01T00:00:00" }, File.ReadAllLines(Config + "/tokens.dat"));
            // After the first tick the ini table holds exactly one row, the generated machine
            // name, which starts with the host name and a hyphen.
            string machineName = Column(new Utilities().Load_Config(true), "dtIni", 1).Single();
            Assert.StartsWith(Environment.MachineName + "-", machineName);
            // With no account_id saved, the alive report ends with an empty account field.
            Assert.EndsWith(";" + uuid + ";" + machineName + ";", File.ReadAllLines(Path.Combine(Central, "alive.dat")).Single());

            // Saving again keeps the machine name and adds the account id that the next report
            // must carry.
            Save(new string[0], new string[0], new[] { "machineIDname", machineName }, new[] { "account_id", "ACCOUNT-7" });
            Tick(service);

            Assert.EndsWith(";" + uuid + ";" + machineName + ";ACCOUNT-7", File.ReadAllLines(Path.Combine(Central, "alive.dat")).Last());
        }
    }
}
