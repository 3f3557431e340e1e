using System;
using System.Data;
using System.Windows.Forms;

using RdpSecurityManager.Classes;

namespace RdpSecurityManager
{
    /// <summary>
    /// Desktop form: shows the blacklist and the attacks, and keeps the whitelist, which the
    /// service only reads.
    /// </summary>
    public partial class Form1 : Form
    {
        private Utilities Utilities = new Utilities();
        private DataSet dsConfig;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            dsConfig = Utilities.Load_Config(true);
            dataGridViewWhitelist.DataSource = dsConfig.Tables["dtWhitelist"];
            dataGridViewBlacklist.DataSource = dsConfig.Tables["dtBlacklist"];
            dataGridViewAttacks.DataSource = dsConfig.Tables["dtAttacks"];
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Commits the row being edited before saving.
            Validate();
            BindingContext[dsConfig.Tables["dtWhitelist"]].EndCurrentEdit();
            Utilities.Save_Config(dsConfig);
        }
    }
}
