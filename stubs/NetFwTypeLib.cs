// Stand-in for the Windows Firewall (its NetFwTypeLib interop types and the HNetCfg.FwPolicy2 and
// HNetCfg.FWRule COM classes), which Mono lacks. It keeps its rules in firewall.rules in the
// program's folder, one rule a line, and blocks no packets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string RemoteAddresses { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        int Protocol { get; set; }
        int Profiles { get; set; }
    }

    public interface INetFwRule2 : INetFwRule
    {
    }

    public interface INetFwRules : IEnumerable
    {
        INetFwRule Item(string name);
        void Add(INetFwRule rule);
    }

    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        INetFwRules Rules { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ProgId("HNetCfg.FwPolicy2")]
    public class FwPolicy2 : INetFwPolicy2, INetFwRules
    {
        private static readonly string rulesFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall.rules");
        private readonly List<FwRule> rules = new List<FwRule>();

        /// <summary>
        /// Rules are read from the file only here, so a policy created earlier never sees rules
        /// that another policy object saves later, whereas on Windows every policy object reads the
        /// firewall's current rules. A line with fewer than six tab-separated fields, or with
        /// fields that do not parse, makes this constructor throw.
        /// </summary>
        public FwPolicy2()
        {
            if (!File.Exists(rulesFile))
                return;
            foreach (string line in File.ReadAllLines(rulesFile))
            {
                string[] fields = line.Split('\t');
                FwRule rule = new FwRule();
                rule.Name = fields[0];
                rule.RemoteAddresses = fields[1];
                rule.Enabled = bool.Parse(fields[2]);
                rule.Action = (NET_FW_ACTION_)int.Parse(fields[3]);
                rule.Protocol = int.Parse(fields[4]);
                rule.Profiles = int.Parse(fields[5]);
                rule.policy = this;
                rules.Add(rule);
            }
        }

        // Domain, private and public.
        public int CurrentProfileTypes { get { return 7; } }

        public INetFwRules Rules { get { return this; } }

        public INetFwRule Item(string name)
        {
            FwRule rule = rules.FirstOrDefault(r => r.Name == name);
            if (rule == null)
                throw new FileNotFoundException("No firewall rule named " + name);
            return rule;
        }

        public void Add(INetFwRule rule)
        {
            FwRule added = (FwRule)rule;
            added.policy = this;
            rules.Add(added);
            Save();
        }

        public IEnumerator GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        internal void Save()
        {
            File.WriteAllLines(rulesFile, rules.Select(r => string.Join("\t", r.Name, r.RemoteAddresses, r.Enabled, (int)r.Action, r.Protocol, r.Profiles)));
        }
    }

    [ProgId("HNetCfg.FWRule")]
    public class FwRule : INetFwRule2
    {
        internal FwPolicy2 policy;
        private string name;
        private string remoteAddresses = "*";
        private bool enabled;
        private NET_FW_ACTION_ action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
        private int protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
        private int profiles = int.MaxValue;

        public string Name { get { return name; } set { name = value; Changed(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public NET_FW_ACTION_ Action { get { return action; } set { action = value; Changed(); } }
        public int Protocol { get { return protocol; } set { protocol = value; Changed(); } }
        public int Profiles { get { return profiles; } set { profiles = value; Changed(); } }

        // As on Windows, each address reads back with its mask, and once.
        public string RemoteAddresses
        {
            get { return remoteAddresses; }
            set
            {
                remoteAddresses = string.Join(",", value.Split(',').Select(a => a.Trim()).Select(a => a == "*" || a.Contains("/") ? a : a + "/255.255.255.255").Distinct());
                Changed();
            }
        }

        private void Changed()
        {
            if (policy != null)
                policy.Save();
        }
    }
}
