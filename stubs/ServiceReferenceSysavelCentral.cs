// Stand-in for the central server, which hands out access tokens to the workstations it manages,
// and for its web service client. Its data is the folder central/ in the program's folder:
// tokens.dat (UUID;ip;expirationTime) and alive.dat, one line a report.
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace RdpSecurityManager.ServiceReferenceSysavelCentral
{
    class wsSoapClient
    {
        private static readonly string centralFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "central");

        public DataSet GetTokens(string UUID)
        {
            // With no tokens.dat this throws, as an unreachable server would.
            string[] lines = File.ReadAllLines(Path.Combine(centralFolder, "tokens.dat"));
            DataTable tokens = new DataTable("Tokens");
            foreach (string column in lines[0].Split(';'))
                tokens.Columns.Add(column);
            foreach (string line in lines.Skip(1).Where(l => l.Split(';')[0] == UUID))
                tokens.Rows.Add(line.Split(';'));
            DataSet result = new DataSet();
            result.Tables.Add(tokens);
            return result;
        }

        public void WorkstationIsAlive(string UUID, string machineIDname, string account_id)
        {
            Directory.CreateDirectory(centralFolder);
            File.AppendAllText(Path.Combine(centralFolder, "alive.dat"), string.Join(";", DateTime.Now.ToString("s"), UUID, machineIDname, account_id) + Environment.NewLine);
        }
    }
}
