/*
 * Drives Form1 as a user would. Lists are first written through Save_Config, and the form is shown
 * so that its Load handler binds the three grids. A whitelist row is then added or deleted in the
 * bound DataTable and the Save button is clicked, and the result is read back with Load_Config.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

using RdpSecurityManager.Classes;
using Xunit;

namespace RdpSecurityManager.Tests
{
    public class Form1Tests : ConfigFolder
    {
        private static string[] Addresses(Form form, string grid)
        {
            // The whitelist grid lets users add rows, so its last row is the empty new-row
            // placeholder, which is skipped here.
            return ((DataGridView)form.Controls[grid]).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[0].Value.ToString()).ToArray();
        }

        [Fact]
        public void TheFormShowsTheListsAndSavesAnAddressAddedToTheWhitelist()
        {
            Save(new[] { "127.0.0.7" }, new[] { "127.0.0.8", "127.0.0.9" });

            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.Equal(new[] { "127.0.0.7" }, Addresses(form, "dataGridViewWhitelist"));
                Assert.Equal(new[] { "127.0.0.8", "127.0.0.9" }, Addresses(form, "dataGridViewBlacklist"));

                DataGridView whitelist = (DataGridView)form.Controls["dataGridViewWhitelist"];
                ((System.Data.DataTable)whitelist.DataSource).Rows.Add("127.0.0.9");
                ((Button)form.Controls["buttonSave"]).PerformClick();
            }

            // The raw file must not hold the address as plain text, yet Load_Config must return
            // it. The loaded blacklist must also lose the address that is now whitelisted.
            Assert.DoesNotContain("127.0.0.9", File.ReadAllText(Config + "/whitelist.dat"));
            System.Data.DataSet loaded = new Utilities().Load_Config(true);
            Assert.Equal(new[] { "127.0.0.7", "127.0.0.9" }, Column(loaded, "dtWhitelist", 0));
            Assert.Equal(new[] { "127.0.0.8" }, Column(loaded, "dtBlacklist", 0));
        }

        [Fact]
        public void AWhitelistEmptiedInTheFormIsSavedEmpty()
        {
            Save(new[] { "127.0.0.7" }, new string[0]);

            using (Form1 form = new Form1())
            {
                form.Show();
                ((System.Data.DataTable)((DataGridView)form.Controls["dataGridViewWhitelist"]).DataSource).Rows[0].Delete();
                ((Button)form.Controls["buttonSave"]).PerformClick();
            }

            Assert.Empty(Column(new Utilities().Load_Config(true), "dtWhitelist", 0));
        }
    }
}
