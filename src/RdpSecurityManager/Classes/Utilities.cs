using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Threading;
using System.ServiceProcess;
using System.Management;
using System.Linq;
using NetFwTypeLib;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using RSACryptography;
using Newtonsoft.Json;

namespace RdpSecurityManager.Classes
{
	/// <summary>
	/// Each instance keeps its own dsConfig, and Load_Config refills and returns that same object
	/// on every call.
	/// </summary>
	class Utilities
	{

		// ------------------------------------------------------------------------------------------------------------------------------------
		// PROPRIETA'
		// ------------------------------------------------------------------------------------------------------------------------------------

		private string basePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Sysavel\\Rdp Security Manager";
		/// <summary>
		/// The typed dataset must contain dtWhitelist, dtBlacklist, dtAttacks, dtTokens and dtINI,
		/// because those tables are indexed below without null checks.
		/// </summary>
		private dsConfig dsConfig = new dsConfig();
		/// <summary>
		/// The same passkey encrypts and decrypts the whitelist and blacklist files. If it changes,
		/// existing files no longer decrypt and Load_Config throws.
		/// </summary>
		private string passkey = "PASSKEY_PLACEHOLDER";
		private OperatingSystem os;
		private Version vs;

		public static class Globals
		{
			/// <summary>
			/// When set, every Log line is tagged as coming from the System service.
			/// </summary>
			public static bool IsSystem = false;
		}

		// ------------------------------------------------------------------------------------------------------------------------------------
		// METODI
		// ------------------------------------------------------------------------------------------------------------------------------------

		// Questo metodo consente di scrivere una linea nel debug
		[DllImport("kernel32.dll", EntryPoint = "OutputDebugString")]
		static public extern void OutputDebugString(string lpOutputString);

		// Questo metodo consente di caricare i file di configurazione
		public DataSet Load_Config(bool loadDefault)
		{
			// A missing file leaves dt empty, so the matching global table is still cleared and
			// ends up empty.
			FileInfo fileConfig = new FileInfo(basePath + "\\Config\\whitelist.dat");
			DataTable dt = new DataTable();
			if (fileConfig.Exists)
			{
				dt = CreateDataTableFromFileCSV(basePath + "\\Config\\whitelist.dat", Convert.ToChar(";"));

				// Decodifico i valori
				foreach (DataRow r in dt.Rows)
				{
					// Only the first column is encrypted on disk. A value that is not Base64, or
					// was encrypted with another key, throws out of Load_Config.
					r[0] = DecryptString(r[0].ToString(), passkey);
				}
			}

			// Copio il contenuto nel DataTable globale
			dt.TableName = "dtWhitelist";

			dsConfig.Tables["dtWhitelist"].Rows.Clear();
			foreach (DataRow r in dt.Rows)
			{
				dsConfig.Tables["dtWhitelist"].ImportRow(r);
			}


			// Caricamento file dtBlackList
			fileConfig = new FileInfo(basePath + "\\Config\\blacklist.dat");
			DataTable dtb = new DataTable();
			if (fileConfig.Exists)
			{
				dtb = CreateDataTableFromFileCSV(basePath + "\\Config\\blacklist.dat", Convert.ToChar(";"));

				// Decodifico i valori
				foreach (DataRow r in dtb.Rows)
				{
					r[0] = DecryptString(r[0].ToString(), passkey);
				}
			}

			// Copio il contenuto nel DataTable globale
			dtb.TableName = "dtBlacklist";

			dsConfig.Tables["dtBlacklist"].Rows.Clear();
			foreach (DataRow r in dtb.Rows)
			{
				dsConfig.Tables["dtBlacklist"].ImportRow(r);
			}

			// Caricamento file attacks.dat
			fileConfig = new FileInfo(basePath + "\\Config\\attacks.dat");
			DataTable dta = new DataTable();
			if (fileConfig.Exists)
			{
				// Se il file è superiore a 5 KB lo sposto e lo rinomino
				if (fileConfig.Length > 5000)
				{
					DirectoryInfo folderAttacksHistory = new DirectoryInfo(basePath + "\\Config\\attacksHistory");
					// Se non esiste la cartella la creo
					if (!folderAttacksHistory.Exists)
						folderAttacksHistory.Create();

					// Conto il numero dei file in history per creare il nome del file
					FileInfo[] fileAttacksHistoryCount = folderAttacksHistory.GetFiles();

					// Effettuo lo spostamento e la ridenominazione del file corrente in storico
					fileConfig.MoveTo(folderAttacksHistory + "\\" + (fileAttacksHistoryCount.Length.ToString().PadLeft(5, '0')) + "_attacks.dat");
				}
				else
				{
					dta = CreateDataTableFromFileCSV(basePath + "\\Config\\attacks.dat", Convert.ToChar(";"));
				}
			}

			// Copio il contenuto nel DataTable globale
			dta.TableName = "dtAttacks";

			dsConfig.Tables["dtAttacks"].Rows.Clear();
			foreach (DataRow r in dta.Rows)
			{
				dsConfig.Tables["dtAttacks"].ImportRow(r);
			}

			// Caricamento file tokens.dat
			fileConfig = new FileInfo(basePath + "\\Config\\tokens.dat");
			DataTable dtt = new DataTable();
			if (fileConfig.Exists)
			{
				dtt = CreateDataTableFromFileCSV(basePath + "\\Config\\tokens.dat", Convert.ToChar(";"));
			}

			// Copio il contenuto nel DataTable globale
			dtt.TableName = "dtTokens";

			dsConfig.Tables["dtTokens"].Rows.Clear();
			foreach (DataRow r in dtt.Rows)
			{
				dsConfig.Tables["dtTokens"].ImportRow(r);
			}

			// Caricamento file ini.dat
			fileConfig = new FileInfo(basePath + "\\Config\\ini.dat");
			DataTable dti = new DataTable();
			if (fileConfig.Exists)
			{
				dti = CreateDataTableFromFileCSV(basePath + "\\Config\\ini.dat", Convert.ToChar(";"));
			}

			// Copio il contenuto nel DataTable globale
			dti.TableName = "dtINI";

			dsConfig.Tables["dtINI"].Rows.Clear();
			foreach (DataRow r in dti.Rows)
			{
				dsConfig.Tables["dtINI"].ImportRow(r);
			}

			return dsConfig;
		}

		// Metodo per il salvataggio della configurazione
		public void Save_Config(DataSet dsConfig)
		{
			// Any failure is swallowed. Files written before the failure stay written.
			try
			{
				dsIP dsConfigBlackList = new dsIP();

				// Carico il dataset con i valori della vecchia blacklist
				foreach (DataRow row in dsConfig.Tables["dtBlacklist"].Rows)
				{
					dsIP.IPRow newRow = (dsIP.IPRow)dsConfigBlackList.IP.NewRow();

					// Cifro gli ip prima di salvare il file
					newRow.ip = EncryptString(row[0].ToString(), passkey);

					// Rows that the IP table rejects are skipped silently.
					try
					{
						dsConfigBlackList.IP.AddIPRow(newRow);
					}
					catch (Exception ex)
					{
					}
				}

				dsIP dsConfigWhiteList = new dsIP();

				// Carico il dataset con i nuovi valori della whitelist
				foreach (DataRow row in dsConfig.Tables["dtWhitelist"].Rows)
				{
					dsIP.IPRow newRow = (dsIP.IPRow)dsConfigWhiteList.IP.NewRow();

					// Cifro gli ip prima di salvare il file
					newRow.ip = EncryptString(row[0].ToString(), passkey);

					try
					{
						// If the add fails, the blacklist removal for that IP is skipped as well.
						dsConfigWhiteList.IP.AddIPRow(newRow);

						// Rimuovo eventuali IP dalla blacklist (se si trovano in whitelist)
						foreach (DataRow dr in dsConfigBlackList.Tables[0].Select("ip='" + newRow.ip + "'"))
						{
							dsConfigBlackList.Tables[0].Rows.Remove(dr);
						}
					}
					catch (Exception ex2)
					{
					}
				}

				CreateCSVFile(dsConfigWhiteList.IP, basePath + "\\Config\\whitelist.dat", true, ";");

				CreateCSVFile(dsConfigBlackList.IP, basePath + "\\Config\\blacklist.dat", true, ";");

				CreateCSVFile(dsConfig.Tables["dtTokens"], basePath + "\\Config\\tokens.dat", true, ";");

				// An empty attacks table writes nothing, so the previous attacks.dat stays on
				// disk.
				if (dsConfig.Tables["dtAttacks"].Rows.Count > 0)
					CreateCSVFile(dsConfig.Tables["dtAttacks"], basePath + "\\Config\\attacks.dat", true, ";");

				// Svuoto l'ini ed aggiungo solo i valori senza null
				DataTable dtINIClean = new DataTable();
				// "dtIni" has no exact match. The Tables lookup falls back to a case-insensitive
				// name match and finds dtINI.
				dtINIClean = dsConfig.Tables["dtIni"].Clone();
				dtINIClean.Rows.Clear();
				foreach (DataRow r in dsConfig.Tables["dtIni"].Rows)
				{
					DataRow nr = dtINIClean.NewRow();
					// ToString turns DBNull into an empty string, so no null values reach the
					// file.
					nr[0] = r[0].ToString();
					nr[1] = r[1].ToString();

					try
					{
						dtINIClean.Rows.Add(nr);
					}
					catch (Exception ex)
					{
					}
				}
				if (dtINIClean.Rows.Count > 0)
					CreateCSVFile(dtINIClean, basePath + "\\Config\\ini.dat", true, ";");
			}
			catch (Exception eg)
			{ }
		}

		// Metodo per verificare se l'applicazione è aggiornata
		public string CheckAppUpdate(Version curVersion, string appName, string versionAppUrl)
		{
			Version newVersion = null;
			string UrlUpdate = "";
			XmlTextReader mXMLUpdate = null;
			try
			{
				// The reader fetches versionAppUrl directly. A null XmlResolver stops it from
				// resolving external resources.
				mXMLUpdate = new XmlTextReader(versionAppUrl);
				mXMLUpdate.XmlResolver = null;
				mXMLUpdate.MoveToContent();

				string elementName = "";

				// The root element must be named appName. Each text node is assigned to the most
				// recently opened element.
				if ((mXMLUpdate.NodeType == XmlNodeType.Element) && (mXMLUpdate.Name == appName))
				{
					while (mXMLUpdate.Read())
					{
						if (mXMLUpdate.NodeType == XmlNodeType.Element)
							elementName = mXMLUpdate.Name;
						else
						{
							if ((mXMLUpdate.NodeType == XmlNodeType.Text) && (mXMLUpdate.HasValue))
							{
								switch (elementName)
								{
									case "version":
										newVersion = new Version(mXMLUpdate.Value);
										break;
									case "url":
										UrlUpdate = mXMLUpdate.Value;
										break;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
			}
			finally
			{
				if (mXMLUpdate != null)
					mXMLUpdate.Close();
			}

			// On any fetch or parse failure newVersion stays null. Version.CompareTo(null) returns
			// 1, so the method returns "". A non-empty result means a newer version exists at
			// UrlUpdate.
			if (curVersion.CompareTo(newVersion) < 0)
			{
				// Eseguo l'update
				return UrlUpdate;
			}
			return "";
		}

		// Metodo per la creazione del file csv
		public void CreateCSVFile(DataTable dt, string strFilePath, bool exportHeader, string separator)
		{
			//Creo il folder se non esiste
			DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(strFilePath));
			if (!folder.Exists)
				folder.Create();
			// Passing false overwrites the file. Values are written unquoted, so they must not
			// contain the separator.
			using (StreamWriter sw = new StreamWriter(strFilePath, false))
			{
				//headers    
				int iColCount = dt.Columns.Count;
				if (exportHeader)
				{
					for (int i = 0; i < iColCount; i++)
					{
						// DataColumn.ToString writes the column name, which becomes the header
						// that CreateDataTableFromFileCSV reads back.
						sw.Write(dt.Columns[i]);
						if (i < iColCount - 1)
						{
							sw.Write(separator);
						}
					}
					sw.Write(sw.NewLine);
				}
				// rows    
				foreach (DataRow dr in dt.Rows)
				{
					for (int i = 0; i < iColCount; i++)
					{
						// A DBNull value is written as an empty field.
						if (!Convert.IsDBNull(dr[i]))
						{
							sw.Write(dr[i].ToString());
						}
						if (i < iColCount - 1)
						{
							sw.Write(separator);
						}
					}
					sw.Write(sw.NewLine);
				}
			}
		}

		// Metodo per la creazione della tabella partendo da un file csv
		public DataTable CreateDataTableFromFileCSV(string fileToImport, char separator)
		{
			DataTable dtCsvFile = new DataTable();
			DataColumn workCol;
			DataRow workRow;

			string Data;

			using (StreamReader sr = new StreamReader(fileToImport, System.Text.Encoding.Default))
			{
				//Leggo la prima riga
				Data = sr.ReadLine();

				// The first line is the header, and every column is typed as string. A file with
				// no lines makes Data null and throws here.
				string[] Prime_Riga = Data.Split(separator);
				int i = 0;
				foreach (string ch in Prime_Riga)
				{
					workCol = new DataColumn();
					workCol.DataType = System.Type.GetType("System.String");
					workCol.ColumnName = Prime_Riga[i];
					workCol.Unique = false;
					dtCsvFile.Columns.Add(workCol);
					i++;
				}

				// Carico i dati nel datatable
				int numrow = 1;
				Console.WriteLine("Importazione del file " + fileToImport + " in corso");
				while ((Data = sr.ReadLine()) != null)
				{
					string[] rig_valori = Data.Split(separator);

					workRow = dtCsvFile.NewRow();
					i = 0;
					// Missing trailing fields stay DBNull and extra fields are ignored. The catch
					// below absorbs the index error for short lines.
					foreach (string ch in Prime_Riga)
					{
						workCol = new DataColumn();
						try
						{
							workRow[i] = rig_valori[i];
						}
						catch (Exception ex)
						{ }
						i++;
					}

					dtCsvFile.Rows.Add(workRow);
					Console.Write("Importata la riga " + numrow);
					numrow = numrow + 1;
				}
			}
			Console.WriteLine("Importazione del file " + fileToImport + " eseguita.");
			return dtCsvFile;
		}

		// Metodo per cifrare una stringa
		public String EncryptString(String Message, String Passphrase)
		{
			byte[] Results;
			System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

			// Step 1. We hash the passphrase using MD5
			// We use the MD5 hash generator as the result is a 128 bit byte array
			// which is a valid length for the TripleDES encoder we use below

			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			// MD5 gives 16 bytes, which TripleDES accepts as a two-key key.
			byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

			// Step 2. Create a new TripleDESCryptoServiceProvider object
			TripleDESCryptoServiceProvider TDESProvider = new TripleDESCryptoServiceProvider();

			// Step 3. Setup the encoder
			TDESProvider.Key = TDESKey;
			TDESProvider.Mode = CipherMode.ECB;
			TDESProvider.Padding = PaddingMode.PKCS7;

			// Step 4. Convert the input string to a byte[]
			byte[] DataToEncrypt = UTF8.GetBytes(Message);

			// Step 5. Attempt to encrypt the string
			try
			{
				ICryptoTransform Encryptor = TDESProvider.CreateEncryptor();
				Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
			}
			finally
			{
				// Clear the TripleDes and Hashprovider services of any sensitive information
				TDESProvider.Clear();
				HashProvider.Clear();
			}

			// Step 6. Return the encrypted string as a base64 encoded string
			return Convert.ToBase64String(Results);
		}

		// Metodo per decifrare una stringa
		public String DecryptString(String Message, String Passphrase)
		{
			byte[] Results;
			System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

			// Step 1. We hash the passphrase using MD5
			// We use the MD5 hash generator as the result is a 128 bit byte array
			// which is a valid length for the TripleDES encoder we use below

			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

			// Step 2. Create a new TripleDESCryptoServiceProvider object
			TripleDESCryptoServiceProvider TDESProvider = new TripleDESCryptoServiceProvider();

			// Step 3. Setup the decoder
			TDESProvider.Key = TDESKey;
			TDESProvider.Mode = CipherMode.ECB;
			TDESProvider.Padding = PaddingMode.PKCS7;

			// Step 4. Convert the input string to a byte[]
			byte[] DataToDecrypt = Convert.FromBase64String(Message);

			// Step 5. Attempt to decrypt the string
			try
			{
				ICryptoTransform Decryptor = TDESProvider.CreateDecryptor();
				Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
			}
			finally
			{
				// Clear the TripleDes and Hashprovider services of any sensitive information
				TDESProvider.Clear();
				HashProvider.Clear();
			}

			// Step 6. Return the decrypted string in UTF8 format
			return UTF8.GetString(Results);
		}

		// Metodo di logging
		public static void Log(string component, string msg)
		{
			string logsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Sysavel\\Rdp Security Manager";
			DateTime now = DateTime.Now;
			string strLog = "[Thread ID =" + Thread.CurrentThread.ManagedThreadId.ToString() + "] " + component;
			if (Globals.IsSystem)
				strLog += " (from System service)";
			strLog += "> " + msg + "\r\n";
			OutputDebugString(strLog);

			// Only the file line carries the timestamp. The debug output above does not.
			strLog = now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + strLog;

			const int MaxMBLogFile = 150;
			const int MBSize = 1048576;

			DirectoryInfo diAppLogFolder = new DirectoryInfo(logsFolder + "\\Logs\\");
			if (!diAppLogFolder.Exists)
				diAppLogFolder.Create();
			string logFile = diAppLogFolder + "\\Hystory.log";
			try
			{
				long fileLength;
				try
				{
					fileLength = new FileInfo(logFile).Length;
				}
				catch
				{
					fileLength = 0;
				}

				// The limit is 150 × 1048576 = 157286400 bytes, which still fits in an int.
				const int MaxFileLength = MaxMBLogFile * MBSize;
				if (fileLength > MaxFileLength)
				{
					// The logging method can be called from multiple processes.
					// A mutex ensures proper serialization

					string mutexName = "RdpSecurityManager.HardLog." + component;
					// The mutex name includes the component, so only callers using the same
					// component are serialized with each other.
					Mutex logMutex = new Mutex(false /* owned only through WaitOne */, mutexName /* mutex name */);
					logMutex.WaitOne();

					try
					{
						try
						{
							// The length is read again under the mutex because another process may
							// already have rotated the file.
							fileLength = new FileInfo(logFile).Length;
							if (fileLength > MaxFileLength)
							{
								int n = 1;
								// The log is renamed to the first free "Hystory.N.log", starting
								// at N = 1. If Hystory.1.log exists, it becomes Hystory.2.log.
								while (File.Exists(Path.ChangeExtension(logFile, string.Format(".{0}.log", n))))
									++n;
								try
								{
									File.Move(logFile, Path.ChangeExtension(logFile, string.Format(".{0}.log", n)));
								}
								catch
								{
									// Never mind the reason, just ignore any failure.
								}
							}
						}
						catch
						{
						}
					}
					finally
					{
						logMutex.ReleaseMutex();
						logMutex.Dispose();
					}
				}

				using (StreamWriter sw = File.AppendText(logFile))
				{
					sw.Write(strLog);
				}
			}
			catch
			{
				// We really can't do much here.
			}

			// Errors are logged a second time under the "Error" component.
			if (msg.Contains("*") && component != "Error")
				Log("Error", component + ": " + msg);

		}
	    public static string MyExe()
        {
			return Process.GetCurrentProcess().MainModule.FileName;
        }
		public static bool IsSystemUser()
		{
			using (WindowsIdentity current = WindowsIdentity.GetCurrent())
			{
				return current.IsSystem;
			}
		}
		public bool serviceExists(string ServiceName)
		{
			// The name comparison is ordinal and case-sensitive.
			return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(ServiceName));
		}
		public string serviceVersion(string ServiceName)
		{
			string Output = "";
			try
			{
				using (ManagementObject MngObject = new ManagementObject("Win32_Service.Name='" + ServiceName + "'"))
				{
					MngObject.Get();
					// Any WMI or version-lookup failure makes the method return an empty string.
					Output = FileVersionInfo.GetVersionInfo(MngObject["PathName"].ToString().Trim('"')).FileVersion;
				}
			}
			catch (Exception ex){ }
			return Output;
		}
		public string servicePath(string ServiceName)
		{
			string Output = "";
			try
			{
				using (ManagementObject MngObject = new ManagementObject("Win32_Service.Name='" + ServiceName + "'"))
				{
					MngObject.Get();
					Output = MngObject["PathName"].ToString().Trim('"');
				}
			}
			catch (Exception ex) { }
			return Output;
		}
		public bool serviceIsRunning(string ServiceName)
		{
			ServiceController sc = new ServiceController();
			sc.ServiceName = ServiceName;
			// The Status getter throws when the service does not exist.
			if (sc.Status == ServiceControllerStatus.Running)
				return true;
			return false;
		}
		public static bool SendServiceCmd(string svcName, int command)
		{
			try
			{
				// Try to open the core service
				ServiceController RdpService = new ServiceController(svcName);

				// Push the command
				RdpService.ExecuteCommand(command);

				return true;
			}
			catch (Exception e)
			{
				Log("* could not access the service controller: " + e.ToString());
				return false;
			}
		}
		public static bool ExecProg(string fileName, string args, ref int exitCode, int timeout, bool elevate)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo(fileName, args);

				// Create the process
				Process process = new Process();

				if (elevate)
				{
					// Setup the elevated process
					psi.Verb = "runas";
					// The "runas" verb only works through the shell, so UseShellExecute must be
					// true.
					psi.UseShellExecute = true;
				}
				else
				{
					// Only .exe files start directly. Any other file is opened through its shell
					// association.
					psi.UseShellExecute = (!Path.GetExtension(fileName).Equals(".exe", StringComparison.InvariantCultureIgnoreCase));
				}

				process.StartInfo = psi;

				// Start the process
				process.Start();

				// Wait for the completion of the process
				if (timeout > 0)
				{
					if (process.WaitForExit(timeout))
					{
						exitCode = process.ExitCode;
					}
					else
					{
						// After a timeout, -99 is reported and the process is left running. The
						// method still returns true, because true only means the process started.
						exitCode = -99;
					}
				}

				return true;
			}

			catch
			{
			}
			return false;
		}

		public string StartService(string svcName)
		{
			return StartService(svcName, TimeSpan.MaxValue);
		}

		public static string StartService(string svcName, TimeSpan timeout)
		{
			string logPrefix = "StartService(" + svcName + "): ";

			try
			{
				ServiceController sc = new ServiceController(svcName);

				// Only a Stopped service is started. Pending states return null without waiting.
				if (sc.Status == ServiceControllerStatus.Stopped)
				{
					Log("Starting service: " + svcName);
					try
					{
						sc.Start();
						sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
						Log(logPrefix + "service status is now set to " + sc.Status.ToString());
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						// A timeout still returns null, the same as success.
						Log(logPrefix + "timeout reached (non-critical)");
					}
					catch (InvalidOperationException e)
					{
						sc.Close();
						return "Could not start service + (" + e.Message + ")";
					}
				}

				sc.Close();
			}
			catch (Exception e)
			{
				Log(logPrefix + "* exception: " + e.ToString());
				return "Could not access the service controller";
			}

			return null; // Service started
		}

		public string StopService(string svcName)
		{
			return StopService(svcName, TimeSpan.MaxValue);
		}

		public static string StopService(string svcName, TimeSpan timeout)
		{
			string logPrefix = "StopService(" + svcName + "): ";

			try
			{
				ServiceController sc = new ServiceController(svcName);

				// Every state other than Stopped, including StopPending, leads to a Stop call.
				if (sc.Status != ServiceControllerStatus.Stopped)
				{
					Log(logPrefix + "stopping");
					try
					{
						sc.Stop();
						sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
						Log(logPrefix + "service status is now set to " + sc.Status.ToString());
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						Log(logPrefix + "timeout reached (non-critical)");
					}
					catch (InvalidOperationException)
					{
						sc.Close();
						return "Could not stop service";
					}
				}

				sc.Close();
			}
			catch (Exception e)
			{
				Log(logPrefix + "* exception: " + e.ToString());
				return "Could not access the service controller";
			}

			return null; // Service stopped
		}

		public DataSet ReadDataFromJson(string jsonString)
		{
			XmlDocument doc = new XmlDocument();
			// One outer pair of braces is stripped and the content is wrapped under rootNode so
			// the XML has a single root. For example, {"a":1} becomes { "rootNode": {"a":1} }.
			jsonString = "{ \"rootNode\": {" + System.Text.RegularExpressions.Regex.Replace(jsonString.Trim(), @"^\{|\}$", "") + "} }";
			doc = JsonConvert.DeserializeXmlNode(jsonString);
			DataSet ds = new DataSet();
			ds.ReadXml(new XmlNodeReader(doc));
			return ds;
		}

		// Scrive un messaggio sul log generico
		public static void Log(string msg)
		{
			Log("RdpSecurityManager", msg);
		}

		public bool getFirewallStatus()
		{
			Type tNetFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr");
			INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(tNetFwMgr);
			// Only the current firewall profile is checked.
			if (fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled)
				return true;
			return false;
		}
		/// <summary>
		/// Returns the first non-null instance, or null when the class has none.
		/// </summary>
		private static ManagementObject GetMngObj(string className)
		{
			var wmi = new ManagementClass(className);

			foreach (ManagementObject tmp in wmi.GetInstances())
			{
				if (null != tmp)
				{
					return tmp;
				}
			}

			return null;
		}
		public string getOSInfo()
		{
			//Get Operating system information.
			 os = Environment.OSVersion;
			//Get version information about the os.
			 vs = os.Version;

			//Variable to hold our return value
			string operatingSystem = "";

			if (os.Platform == PlatformID.Win32Windows)
			{
				//This is a pre-NT version of Windows
				switch (vs.Minor)
				{
					case 0:
						operatingSystem = "95";
						break;
					case 10:
						if (vs.Revision.ToString() == "2222A")
							operatingSystem = "98SE";
						else
							operatingSystem = "98";
						break;
					case 90:
						operatingSystem = "Me";
						break;
					default:
						break;
				}
			}
			else if (os.Platform == PlatformID.Win32NT)
			{
				switch (vs.Major)
				{
					case 3:
						operatingSystem = "NT 3.51";
						break;
					case 4:
						operatingSystem = "NT 4.0";
						break;
					case 5:
						if (vs.Minor == 0)
							operatingSystem = "2000";
						else
							operatingSystem = "XP";
						break;
					// Any 6.x version with a minor number of 3 or higher is reported as "8.1".
					case 6:
						if (vs.Minor == 0)
							operatingSystem = "Vista";
						else if (vs.Minor == 1)
							operatingSystem = "7";
						else if (vs.Minor == 2)
							operatingSystem = "8";
						else
							operatingSystem = "8.1";
						break;
					case 10:
						operatingSystem = "10";
							break;
					default:
						break;
				}
			}
			//Make sure we actually got something in our OS check
			//We don't want to just return " Service Pack 2"
			//That information is useless without the OS version.
			if (operatingSystem != "")
			{
				//Got something.  Let's prepend "Windows" and get more info.
				operatingSystem = "Windows " + operatingSystem;
				//See if there's a service pack installed.
				if (os.ServicePack != "")
				{
					//Append it to the OS name.  i.e. "Windows XP Service Pack 3"
					operatingSystem += " " + os.ServicePack;
				}
			}
			//Return the information we've gathered.
			return operatingSystem;
		}
		public string GetOsVer()
		{
			try
			{
				var mngObj = GetMngObj("Win32_OperatingSystem");
				if (null == mngObj)
				{
					return string.Empty;
				}

				// The "as" cast yields null if the property is not a string.
				return mngObj["Version"] as string;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
		public string UUID
        {
            get
            {
				string uuid = string.Empty;
				var wmi = new ManagementClass("Win32_ComputerSystemProduct");

				// Only the first instance is read. With no instances the result is an empty
				// string.
				foreach (var tmp in wmi.GetInstances())
				{
					uuid = tmp.Properties["UUID"].Value.ToString();
					break;
				}
				return uuid;
			}
		}
	}
}
