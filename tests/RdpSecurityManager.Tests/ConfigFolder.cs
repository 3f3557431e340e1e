/*
 * Keeps tests away from the real configuration. xUnit creates a fresh instance of a test class
 * that inherits this type for each test and disposes it afterwards. The constructor moves any
 * existing Config folder to a sibling .test-aside path and deletes the firewall and central server
 * files. Dispose deletes them again, removes whatever Config the test left, and moves the
 * set-aside folder back. Save writes lists through the program's own Save_Config, and Column reads
 * a loaded table back as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using RdpSecurityManager.Classes;

namespace RdpSecurityManager.Tests
{
    /// <summary>
    /// Sets the program's Config folder aside for a test and puts it back afterwards; also clears
    /// the firewall and central server stand-ins' files.
    /// </summary>
    public class ConfigFolder : IDisposable
    {
        public const string Config = "/Sysavel/Rdp Security Manager/Config";
        private const string Aside = Config + ".test-aside";
        public static readonly string FirewallRules = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall.rules");
        public static readonly string Central = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "central");

        public ConfigFolder()
        {
            if (Directory.Exists(Config))
                Directory.Move(Config, Aside);
            Clear();
        }

        public void Dispose()
        {
            Clear();
            // Config must be gone before the move back, because Directory.Move fails when its
            // destination exists.
            if (Directory.Exists(Config))
                Directory.Delete(Config, true);
            if (Directory.Exists(Aside))
                Directory.Move(Aside, Config);
        }

        private static void Clear()
        {
            File.Delete(FirewallRules);
            if (Directory.Exists(Central))
                Directory.Delete(Central, true);
        }

        // Saves the lists through the program's Save_Config.
        internal static void Save(string[] whitelist, string[] blacklist, params string[][] ini)
        {
            dsConfig config = new dsConfig();
            foreach (string ip in whitelist)
                config.Tables["dtWhitelist"].Rows.Add(ip);
            foreach (string ip in blacklist)
                config.Tables["dtBlacklist"].Rows.Add(ip);
            foreach (string[] row in ini)
                config.Tables["dtIni"].Rows.Add(row);
            new Utilities().Save_Config(config);
        }

        internal static List<string> Column(DataSet config, string table, int column)
        {
            // Columns are taken by index, and a DBNull cell gives an empty string.
            return config.Tables[table].Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToList();
        }
    }
}
