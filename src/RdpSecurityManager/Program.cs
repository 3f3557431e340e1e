/*
 * Entry point that picks a role from the command line and from the account the process runs under.
 * "-inst" runs the installers built into this same executable and then carries on to a normal
 * start. "-uninst" stops and removes a registered service and then exits. Without those arguments,
 * if more than two processes share this name, it brings another copy's window to the front and
 * quits. Otherwise it runs Service through ServiceBase.Run when the account is SYSTEM, and shows
 * Form1 for any other user.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

using RdpSecurityManager.Classes;

namespace RdpSecurityManager
{
    internal static class Program
    {
        /// <summary>
        /// Win32 calls used only to bring the window of an already running copy of the program to
        /// the front.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// Show-window command values for ShowWindowAsync; of these, only SW_RESTORE is passed
        /// below.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Utilities Utilities = new Utilities();

            // -inst installs the service, first stopping and uninstalling it when it is already
            // registered. No return follows it, so the process then goes on to the normal start
            // path below.
            if (args.Length >= 1 && args[0].Equals("-inst", StringComparison.InvariantCultureIgnoreCase))
            {
                // Existence is checked once, before the stop, and the same answer later decides
                // whether to uninstall before installing.
                bool registered = Utilities.serviceExists("RdpSecurityManagerService");
                // A service that is not registered is never queried or stopped.
                if (registered && Utilities.serviceIsRunning("RdpSecurityManagerService")) Utilities.StopService("RdpSecurityManagerService");
                Log("Inst: in");
                try
                {
                    string[] allArgs = { "/LogFile=install.log" };
                    // The installer loads the Installer classes from this executable itself, which
                    // is how ProjectInstaller with RunInstaller(true) gets run.
                    AssemblyInstaller installer = new AssemblyInstaller(Process.GetCurrentProcess().MainModule.FileName, allArgs);
                    installer.UseNewContext = true;
                    // Installing a registered service again fails, so it is uninstalled first.
                    if (registered) installer.Uninstall(null);
                    installer.Install(null);
                    installer.Commit(null);
                }
                catch (Exception e)
                {
                    // Only exception type names are logged, not messages. When there is no inner
                    // exception, the null-conditional gives null and that part of the line is
                    // empty.
                    Log("* Exception: " + e.GetType().Name + ", " + e.InnerException?.GetType().Name);
                }
                Log("Inst: out");
            }
            else
            if (args.Length >= 1 && args[0].Equals("-uninst", StringComparison.InvariantCultureIgnoreCase))
            {
                // When the service is not registered, nothing is logged or removed and control
                // falls through to the same start path as a launch with no arguments.
                if (Utilities.serviceExists("RdpSecurityManagerService"))
                {
                    if (Utilities.serviceIsRunning("RdpSecurityManagerService")) Utilities.StopService("RdpSecurityManagerService");
                    Log("Uninst: in");
                    try
                    {
                        string[] allArgs = { "/LogFile=uninstall.log" };
                        AssemblyInstaller installer = new AssemblyInstaller(Process.GetCurrentProcess().MainModule.FileName, allArgs);
                        installer.UseNewContext = true;
                        installer.Uninstall(null);
                    }
                    catch (Exception e)
                    {
                        Log("* Exception: " + e.GetType().Name + ", " + e.InnerException?.GetType().Name);
                    }
                    Log("Uninst: out");
                    // Returning here keeps an uninstall run from going on to start the service or
                    // the UI.
                    return;
                }
            }

            // Processes are matched by this process's own name, so the array also contains the
            // current process.
            Process[] running = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            // With one or two matching processes, start-up continues. With three, for example, an
            // existing window is activated and this copy exits.
            if (running.Length > 2)
            {
                Process current = Process.GetCurrentProcess();
                int selected_proces_number = 0;
                // The first entry is taken unless it is this process, in which case the second is
                // taken. For example, [self, A, B] selects A and [A, self, B] also selects A.
                if (running[0].Id == current.Id)
                {
                    selected_proces_number = 1;
                }
                IntPtr hWnd = running[selected_proces_number].MainWindowHandle;
                // A minimized window is restored before it is made the foreground window.
                if (IsIconic(hWnd)) ShowWindowAsync(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
                return;
            }


            // The account decides the role. ProjectInstaller registers the service under
            // LocalSystem, so the service run lands in the first branch.
            bool isSystem = RdpSecurityManager.Classes.Utilities.IsSystemUser();

            Utilities.Globals.IsSystem = isSystem;

            Log("Logged user=" + Environment.UserName + " as System=" + isSystem + (isSystem ? " [SYSTEM]" : ""));

            if (isSystem)
            {
                Log("Starting services...");
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                new Service()
                };
                // ServiceBase.Run blocks until the service stops, so the log line after it is
                // written only at shutdown.
                ServiceBase.Run(ServicesToRun);

                Log("Starting services...");
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Application.Run blocks until Form1 closes.
                Application.Run(new Form1());
            }
        }

        /// <summary>
        /// Entries here carry the "RdpSecurityManager" tag, while Service logs under its own
        /// service tag.
        /// </summary>
        public static void Log(string msg)
        {
            RdpSecurityManager.Classes.Utilities.Log("RdpSecurityManager", msg);
        }

    }
}
