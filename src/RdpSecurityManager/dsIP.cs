/*
 * A typed data set with one table, IP, whose single text column ip is unique, so adding an address
 * that is already there throws ConstraintException. The table overrides NewRowFromBuilder, so each
 * row it creates, through NewRow or through Rows.Add with values, is an IPRow, whose ip property
 * reads and writes that column.
 */
using System.Data;

namespace RdpSecurityManager
{
    /// <summary>
    /// A list of addresses, each held once, as the whitelist and blacklist files are saved.
    /// </summary>
    public class dsIP : DataSet
    {
        public dsIP()
        {
            DataSetName = "dsIP";
            IP = new IPDataTable();
            Tables.Add(IP);
        }

        public IPDataTable IP { get; private set; }

        public class IPDataTable : DataTable
        {
            public IPDataTable() : base("IP")
            {
                Columns.Add("ip").Unique = true;
            }

            public void AddIPRow(IPRow row)
            {
                Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new IPRow(builder);
            }
        }

        public class IPRow : DataRow
        {
            internal IPRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string ip
            {
                get { return (string)this["ip"]; }
                set { this["ip"] = value; }
            }
        }
    }
}
