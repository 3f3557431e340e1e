/*
 * Checks that Utilities writes the config dataset to files under the Config folder and reads it
 * back, and that loading an oversized attacks file archives it instead of filling the table.
 */
using System.Data;
using System.IO;
using System.Linq;

using RdpSecurityManager.Classes;
using Xunit;

namespace RdpSecurityManager.Tests
{
    public class UtilitiesConfigTests : ConfigFolder
    {
        [Fact]
        public void SaveThenLoadGivesBackTheListsWithTheWhitelistEncryptedAndOutOfTheBlacklist()
        {
            dsConfig config = new dsConfig();
            config.Tables["dtWhitelist"].Rows.Add("10.0.0.1");
            config.Tables["dtBlacklist"].Rows.Add("10.0.0.2");
            config.Tables["dtBlacklist"].Rows.Add("10.0.0.1");
            config.Tables["dtBlacklist"].Rows.Add("10.0.0.2");
            config.Tables["dtTokens"].Rows.Add("UUID-1", "10.0.0.3", "2030-01-01 00:00:00");
            config.Tables["dtIni"].Rows.Add("account_id", "42");
            new Utilities().Save_Config(config);

            string whitelistFile = File.ReadAllText(Config + "/whitelist.dat");
            Assert.DoesNotContain("10.0.0.1", whitelistFile);
            // Three blacklist rows were added, yet the saved file holds only two lines.
            Assert.Equal(2, File.ReadAllLines(Config + "/blacklist.dat").Length);

            // Loading reads the files written just above, so this step depends on the save running
            // first.
            DataSet loaded = new Utilities().Load_Config(true);
            Assert.Equal(new[] { "10.0.0.1" }, Column(loaded, "dtWhitelist", 0));
            Assert.Equal(new[] { "10.0.0.2" }, Column(loaded, "dtBlacklist", 0));
            // Each token row is joined with ";" so that all three columns are compared, in order,
            // as one string.
            Assert.Equal(new[] { "UUID-1;10.0.0.3;2030-01-01 00:00:00" }, loaded.Tables["dtTokens"].Rows.Cast<DataRow>().Select(r => string.Join(";", r.ItemArray)));
            Assert.Equal(new[] { "42" }, Column(loaded, "dtIni", 1));
        }

        [Fact]
        public void LoadMovesALargeAttackFileToTheHistory()
        {
            Directory.CreateDirectory(Config);
            // A header line plus 200 identical data rows makes the file large enough for loading
            // to move it aside.
            File.WriteAllText(Config + "/attacks.dat", "id;ip;description;time\n" + string.Concat(Enumerable.Repeat(";10.0.0.9;;12/13/2026 10:00:00\n", 200)));

            DataSet loaded = new Utilities().Load_Config(true);

            // The archived copy is named with a five-digit, zero-padded index in front of the
            // original file name.
            Assert.True(File.Exists(Config + "/attacksHistory/00000_attacks.dat"));
            Assert.False(File.Exists(Config + "/attacks.dat"));
            Assert.Empty(loaded.Tables["dtAttacks"].Rows);
        }
    }
}
