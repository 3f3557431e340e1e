using System.Data;

namespace RdpSecurityManager
{
    /// <summary>
    /// The program's configuration tables: whitelist, blacklist, attacks, tokens and ini values,
    /// each of text columns named as in the header of its file.
    /// </summary>
    public class dsConfig : DataSet
    {
        public dsConfig()
        {
            DataSetName = "dsConfig";
            AddTable("dtWhitelist", "ip");
            AddTable("dtBlacklist", "ip");
            AddTable("dtAttacks", "id", "ip", "description", "time");
            AddTable("dtTokens", "UUID", "ip", "expirationTime");
            AddTable("dtIni", "identifier", "value");
        }

        private void AddTable(string name, params string[] columns)
        {
            DataTable table = Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column);
        }
    }
}
