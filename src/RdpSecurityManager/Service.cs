/*
 * Windows service that checks every five seconds for established connections on local TCP port
 * 3389. It blocks any remote address that is neither whitelisted nor covered by a valid token by
 * adding it to a single Windows Firewall inbound block rule. Each tick reloads the config DataSet,
 * rebuilds the rule's address list and the blacklist, records attacks, then fetches tokens from
 * the central web service, reports the workstation as alive and saves the config. The DataTable
 * fields are assigned only by CheckActiveRdpConnections, so isWhitelist, isToken and
 * SetMachineName depend on that load having run first. The timer is one-shot and restarted in
 * finally, so ticks never overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

using NetFwTypeLib;

using RdpSecurityManager.Classes;
using System.Net.NetworkInformation;
using System.Net;

namespace RdpSecurityManager
{
    class Service : ServiceBase
    {
        #region Properties
        /// <summary>
        /// Point into dsConfig and are reassigned after every load; they stay null until the first
        /// CheckActiveRdpConnections succeeds.
        /// </summary>
        DataTable dtWhitelist = null;
        DataTable dtBlacklist = null;
        DataTable dtAttacks = null;
        DataTable dtIni = null;
        DataTable dtTokens = null;
        System.Timers.Timer m_mainTimer = null;
        bool m_timerTaskSuccess = false;
        private Classes.Utilities Utilities = new Classes.Utilities();
        /// <summary>
        /// Starting value for the permitted-session counter in CheckActiveRdpConnections.
        /// </summary>
        int maxPermittedRdpSessions = 1;
        /// <summary>
        /// Replaced on every load; Save_Config writes this instance, and the DataTable fields above
        /// are tables inside it.
        /// </summary>
        dsConfig dsConfig = new dsConfig();
        #endregion

        #region Constructor

        public Service()
        {
            InitializeComponent();
        }
        #endregion

        #region Service events
        protected override void OnStart(string[] args)
        {
            Log("Service start: creating main threads");

            // Create new timer object
            // Set the timer delay for 5 seconds
            //do not change it
            m_mainTimer = new System.Timers.Timer();
            // The first tick comes 5 seconds after Start, not immediately.
            m_mainTimer.Interval = 5000;
            m_mainTimer.Elapsed += new ElapsedEventHandler(m_mainTimer_Elapsed);
            // One-shot: the handler restarts it in finally, so the next tick comes 5 seconds after
            // the previous one ends rather than on a fixed schedule.
            m_mainTimer.AutoReset = false;

            // Execute the first time (and start timer)
            m_mainTimer.Start();
            m_timerTaskSuccess = false;

            Log("Service start: started");
            // The event log is set up after the timer starts; this is safe because the first tick
            // cannot fire for 5 seconds.
            serviceEventLog.Source = this.ServiceName;
            serviceEventLog.Log = "Application";

            ((System.ComponentModel.ISupportInitialize)(serviceEventLog)).BeginInit();

            // The source is registered on the machine only once; WriteEntry below needs it to
            // exist.
            if (!System.Diagnostics.EventLog.SourceExists(serviceEventLog.Source))
            {
                System.Diagnostics.EventLog.CreateEventSource(serviceEventLog.Source, serviceEventLog.Log);
            }
            serviceEventLog.WriteEntry("Service started");
        }

        protected override void OnStop()
        {
            try
            {
                // Any exception here, including a null timer, is swallowed, so OnStop itself does
                // not fail.
                m_mainTimer.Stop();
                m_mainTimer.Dispose();
                m_mainTimer = null;
                Log("Service stopped");
                serviceEventLog.WriteEntry("Service stopped");
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Timer Elapsed events

        // Timer Tick event
        // This runs every n seconds (see the timer delay - defaults to 5 seconds)
        private void m_mainTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                //no matter how long it takes, do not execute the timer again until it is finished.
                //the timer is restarted on finally
                m_mainTimer.Stop();

                // Runs first because it reloads dsConfig and assigns dtTokens and dtIni, which the
                // steps below read. If that load fails, those fields stay null or stale, and the
                // inner catches absorb the resulting errors.
                CheckActiveRdpConnections();

                //check for new tokens during each timer
                ServiceReferenceSysavelCentral.wsSoapClient client = new ServiceReferenceSysavelCentral.wsSoapClient();
                try
                {
                    // dtTokens is cleared only after a DataSet arrives, so a failed call leaves
                    // the loaded tokens in place. Imported rows reach disk through Save_Config at
                    // the end of the tick and come back with the next load, which is how isToken
                    // sees them.
                    DataSet dsG = client.GetTokens(Utilities.UUID);
                    dtTokens.Clear();
                    foreach (DataRow r in dsG.Tables[0].Rows)
                    {
                        dtTokens.ImportRow(r);
                    }
                }
                catch
                {

                }

                //warn central Sysavel about the alive workstation
                try
                {
                    // dtIni holds identifier/value pairs, and column 1 is the value.
                    DataRow[] foundRows = dtIni.Select("identifier='machineIDname'");
                    string machineIDname = "";
                    if (foundRows.Length > 0)
                    {
                        machineIDname = foundRows[0][1].ToString();
                    }
                    else
                    {
                        Log("Machine name not found");
                        // The first tick without a name creates and saves one.
                        machineIDname = SetMachineName();
                        Log("Machine name assigned " + machineIDname);
                    }

                    DataRow[] foundRow2 = dtIni.Select("identifier='account_id'");
                    if (foundRow2.Length > 0)
                    {
                        // account_id is sent when configured; otherwise an empty string is sent.
                        client.WorkstationIsAlive(Utilities.UUID, machineIDname, foundRow2[0][1].ToString());
                    }
                    else
                    {
                        client.WorkstationIsAlive(Utilities.UUID, machineIDname, "");
                    }
                }
                catch (Exception x)
                {
                    Log(x.Message);
                }

                // Saved on every tick, which persists the imported tokens along with any rows
                // added during the pass.
                Utilities.Save_Config(dsConfig);

            }
            catch (Exception ex)
            {
                m_timerTaskSuccess = false;
                Log("m_mainTimer error: " + ex.Message + " - " + ex.StackTrace.ToString());
            }
            finally
            {
                // Restarted even after a failed tick, so polling continues.
                m_mainTimer.Start();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns the stored machine name when it is non-empty. Otherwise it adds a new dtIni row
        /// with a generated name and saves the config at once.
        /// </summary>
        private string SetMachineName()
        {
            DataRow[] foundRows = dtIni.Select("identifier='machineIDname'");
            string machineIDname = "";
            bool mustCreate = false;
            if (foundRows.Length == 0)
            {
                mustCreate = true;
            }
            else
            {
                machineIDname = foundRows[0][1].ToString();

                if (machineIDname == "")
                {
                    mustCreate = true;
                }
            }

            if (mustCreate)
            {
                DataRow dr = dtIni.NewRow();
                // The first GUID group is eight hex digits in upper case. For example, machine
                // "PC01" and group "3F2A9C1B" give "PC01-3F2A9C1B".
                string[] guidsplit = System.Guid.NewGuid().ToString().ToUpper().Split('-');
                dr["identifier"] = "machineIDname";
                machineIDname = System.Environment.MachineName + "-" + guidsplit[0];
                dr["value"] = machineIDname;
                dtIni.Rows.Add(dr);
                Utilities.Save_Config(dsConfig);
            }

            return machineIDname;
        }

        /// <summary>
        /// One pass that reloads the config, syncs the firewall block rule with the lists and
        /// blocks every port-3389 connection from an address that is not allowed. Errors anywhere
        /// in the pass are only logged.
        /// </summary>
        public void CheckActiveRdpConnections()
        {

            try
            {
                // Reloaded on every pass, so config changes saved between ticks are used on the
                // next check.
                dsConfig = (dsConfig)Utilities.Load_Config(true);

                dtWhitelist = dsConfig.Tables["dtWhitelist"];
                dtBlacklist = dsConfig.Tables["dtBlacklist"];
                dtAttacks = dsConfig.Tables["dtAttacks"];
                dtTokens = dsConfig.Tables["dtTokens"];
                dtIni = dsConfig.Tables["dtIni"];

                //refresh exclusion list
                List<String> exclusionList = new List<string>();

                // The firewall policy is reached through its COM ProgID.
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                int currentProfiles = firewallPolicy.CurrentProfileTypes;

                //check if exists a block rule for RdpSecrutyManager
                bool ruleAlreadyExists = false;
                // Every rule is scanned, and the name must match exactly.
                foreach (INetFwRule2 cRule in firewallPolicy.Rules)
                {
                    if (cRule.Name == "@RDP Security Manager block") ruleAlreadyExists = true;
                }

                string remoteAddresses = "0.0.0.0";
                INetFwRule2 inboundRule = null;

                if (!ruleAlreadyExists)
                {
                    //create block rule
                    inboundRule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                    inboundRule.RemoteAddresses = "0.0.0.0";
                }
                else
                {
                    inboundRule = (INetFwRule2)firewallPolicy.Rules.Item("@RDP Security Manager block");
                    List<string> ips = inboundRule.RemoteAddresses.Split(',').ToList();

                    // The blacklist is rebuilt from the rule on each pass. An address that is now
                    // whitelisted or holds a valid token drops out of both the rule and the
                    // blacklist, while kept entries are stored with their mask.
                    dtBlacklist.Rows.Clear();

                    foreach (string cIP in ips)
                    {
                        if (!isWhitelist(cIP.Substring(0, cIP.IndexOf("/"))) && !isToken(cIP.Substring(0, cIP.IndexOf("/"))))
                        {
                            remoteAddresses += "," + cIP;

                            DataRow blacklistRow = dtBlacklist.NewRow();
                            blacklistRow[0] = cIP;
                            dtBlacklist.Rows.Add(blacklistRow);
                        }
                    }
                }

                // Contains prevents the same connection entry from being added twice.
                List<TcpConnectionInformation> remoteConnectionsNow = new List<TcpConnectionInformation>();
                //check the RDP port
                foreach (TcpConnectionInformation c in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections())
                {
                    // Only established connections on local port 3389 are considered.
                    if (c.LocalEndPoint.Port == 3389
                        && c.State == TcpState.Established
                        && !remoteConnectionsNow.Contains(c))
                    {
                        //only actives
                        remoteConnectionsNow.Add(c);
                    }
                }

                bool isAttacked = false;
                string logAddedToBlacklist = "";

                int permittedRdp = maxPermittedRdpSessions;
                int forbiddenRdp = 0;

                // There is no threshold: every established connection from an address that is not
                // allowed counts as an attack.
                foreach (TcpConnectionInformation c in remoteConnectionsNow)
                {
                    if (!isWhitelist(c.RemoteEndPoint.Address.ToString()) && !isToken(c.RemoteEndPoint.Address.ToString()))
                    {
                        Log("Attack detected from ip " + c.RemoteEndPoint.Address.ToString());
                        DataRow attackRow = dtAttacks.NewRow();
                        DataRow blacklistRow = dtBlacklist.NewRow();
                        blacklistRow[0] = c.RemoteEndPoint.Address.ToString();

                        // Columns 1 to 3 get the address, an empty string and the detection time;
                        // column 0 is left to the table's default.
                        attackRow[1] = c.RemoteEndPoint.Address.ToString();
                        attackRow[2] = "";
                        attackRow[3] = System.DateTime.Now;
                        dtAttacks.Rows.Add(attackRow);

                        // Added only when no row has this exact ip text. A failure in Add is
                        // logged and the pass continues.
                        if (dtBlacklist.Select("ip='" + c.RemoteEndPoint.Address.ToString() + "'").Count() == 0)
                        {
                            try
                            {
                                dtBlacklist.Rows.Add(blacklistRow);
                            }
                            catch (Exception ex)
                            {
                                Log("Error adding to blacklist: " + ex.Message);
                            }
                        }

                        IPAddress ip;
                        if (IPAddress.TryParse(c.RemoteEndPoint.Address.ToString(), out ip))
                        {
                            // New addresses are appended without a mask.
                            remoteAddresses += "," + c.RemoteEndPoint.Address.ToString();
                            logAddedToBlacklist += System.DateTime.Now.ToString() + ": banned ip " + c.RemoteEndPoint.Address.ToString();
                        }


                        forbiddenRdp++;
                        isAttacked = true;
                    }
                    else
                    {
                        if (isWhitelist(c.RemoteEndPoint.Address.ToString()))
                        {
                            Log("Connection allowed from a whitelisted ip " + c.RemoteEndPoint.Address.ToString());
                        }
                        if (isToken(c.RemoteEndPoint.Address.ToString()))
                        {
                            Log("Connection allowed from a token authorized ip " + c.RemoteEndPoint.Address.ToString());
                        }

                        permittedRdp++;
                    }
                }

                // Saved immediately when an attack is found; the end of the tick saves again
                // anyway.
                if (isAttacked)
                {
                    Log("Is attacked");
                    Log(System.DateTime.Now.ToString() + ": RDP attack detected");
                    Log(logAddedToBlacklist);
                    Utilities.Save_Config(dsConfig);
                }

                // The same settings are applied to a new rule and to an existing one. Changes to
                // an existing rule apply directly, which is why only a new rule needs Rules.Add.
                inboundRule.Enabled = true;
                inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                inboundRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                inboundRule.Name = "@RDP Security Manager block";
                // int.MaxValue sets every profile bit.
                inboundRule.Profiles = int.MaxValue; //in all profiles
                inboundRule.RemoteAddresses = remoteAddresses;

                if (!ruleAlreadyExists)
                {
                    try
                    {
                        // If Add fails, the rule is still missing on the next pass, so creation is
                        // tried again.
                        firewallPolicy.Rules.Add(inboundRule);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// True when any whitelist row has exactly this ip text; the filter is built by string
        /// concatenation.
        /// </summary>
        public bool isWhitelist(string ip)
        {
            DataRow[] foundRowsWL = dtWhitelist.Select("ip='" + ip + "'");
            if (foundRowsWL.Count() > 0) { return true; }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An address passes only when a token row matches this machine's UUID and the ip, and its
        /// expirationTime is later than now; one such row is enough. A value that
        /// Convert.ToDateTime cannot read throws to the caller.
        /// </summary>
        public bool isToken(string ip)
        {
            bool resultado = false;

            DataRow[] foundRows = dtTokens.Select("UUID='" + Utilities.UUID + "' AND ip='" + ip + "'");

            if (foundRows.Count() > 0)
            {
                foreach (DataRow dr in foundRows)
                {
                    if (Convert.ToDateTime(dr["expirationTime"]) > DateTime.Now)
                    {
                        {
                            resultado = true;
                        }
                    }
                }
            }


            return resultado;
        }

        /// <summary>
        /// Service entries carry the "RdpSecurityManagerService" tag.
        /// </summary>
        public static void Log(string msg)
        {
            RdpSecurityManager.Classes.Utilities.Log("RdpSecurityManagerService", msg);
        }

        #endregion

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            notifyIcon1.Text = "notifyIcon1";
            notifyIcon1.Visible = true;
            this.ServiceName = "RdpSecurityManagerService";
        }
        /// <summary>
        /// Used by OnStart and OnStop; its source and log name are set in OnStart.
        /// </summary>
        System.Diagnostics.EventLog serviceEventLog = new System.Diagnostics.EventLog();

        #endregion

        /// <summary>
        /// Created and made visible in InitializeComponent.
        /// </summary>
        private NotifyIcon notifyIcon1;
    }
}
