/*
 * Main ribbon window of the tray application, which wires the configuration model, the cloud and
 * drive models and the configuration view model together and owns their lifetime. The constructor
 * first lets only one instance run. It then builds the models, starts a named-pipe server on its
 * own thread with those same instances, and binds every routed command to either a handler in this
 * window or a view-model method. The handlers turn a command's parameter string into an action:
 * launching external programs, folders, URLs or documents, switching the settings tab, editing
 * filter lists, or showing tray balloons. A static reference to the window lets other threads
 * raise balloons through its dispatcher.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Threading;
using System.Management;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using MessageBox = System.Windows.MessageBox;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// Configuration model shared with the named-pipe server. Its configData entries supply the
        /// PIDs killed on exit, and its history and locked-file dictionaries are keyed by folder
        /// path.
        /// </summary>
        private g2sConfigModel g2sCM;
        private g2sConfigViewModel g2sCVM;
        private GCSModel gcsM;
        /// <summary>
        /// Pipe server built from the same model and view-model instances the UI uses, so both
        /// threads read and change the same state.
        /// </summary>
        private g2sNamedPipeServer g2sNPS;
        /// <summary>
        /// Background thread that runs the pipe server's loop. It is aborted only on the exit path
        /// that kills child processes.
        /// </summary>
        private Thread namedPipeServerThread;
        private g2sRegisterLicenseKeyViewModel g2sLKVM;
        /// <summary>
        /// Used with FindWindow by the "OpenSearch" command to bring a freshly opened Explorer
        /// window to the front before keystrokes are sent to it.
        /// </summary>
        [DllImport("User32")]
        public static extern int SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);
        /// <summary>
        /// Static handle to the single window instance. It is assigned at the start of the second
        /// constructor block, before the first balloon can be raised, because createCustomBalloon
        /// goes through it rather than this.
        /// </summary>
        internal static MainWindow main;
        private g2sScheduleViewModel g2sSVM;
        private GDriveModel gdM;
        /// <summary>
        /// Gate for the one-shot "Open..." commands in OpenProcess. A guarded command sets it, and
        /// a later command matching none of the branches clears it. If the same guarded parameter
        /// arrives twice in a row, the second call only clears the flag, so the third one acts
        /// again.
        /// </summary>
        private bool alreadyInvoked = false;
        
        public MainWindow()
        {
            try
            {
                // Single-instance check: every process with this executable's process name is
                // compared by PID against the current one.
                string currentProcName = Process.GetCurrentProcess().ProcessName;

                Process[] processes = Process.GetProcessesByName(currentProcName);

                if (processes != null)
                {
                    
                    foreach (Process p in processes)
                    {
                        // Any match with a different PID means another copy is already running. A
                        // message is shown and the process ends before any window content is
                        // built.
                        if (!p.Id.Equals(Process.GetCurrentProcess().Id))
                        {
                            MessageBox.Show("Please stop g2sSysTrayApp 1st.", "g2sSysTrayApp is already running!");
                            Environment.Exit(0);
                        }
                    }
                }

                // InitializeComponent sits inside the same try, so a failure to load the XAML also
                // shows the error and exits rather than leaving a half-built window.
                InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, g2sSysTrayApp.Properties.Resources.ErrorMsg);
                Environment.Exit(0);
            }
            
            try
            {
                // Must be set before any model is created, because the balloon call a few lines
                // down goes through this static field.
                main = this;
                
                g2sCM = new g2sConfigModel(g2sGlobals.CNWFolderFile);

                gcsM = new GCSModel();

                gdM = new GDriveModel();
                
                // The view model receives all three models. It becomes the DataContext below and
                // the target of most command bindings.
                g2sCVM = new g2sConfigViewModel(g2sCM, gcsM, gdM);

                // A non-empty folder name means the view model found a folder whose last sync is
                // older than the limit named by the resource message, so the user is warned right
                // away.
                if (!g2sCVM.nonSynchedCNWFolder.Equals(""))
                {
                    main.createCustomBalloon(g2sCVM.nonSynchedCNWFolder, g2sSysTrayApp.Properties.Resources.LastSyncedPast24HMsg);
                }
                Utility.loadPutty();
                g2sNPS = new g2sNamedPipeServer(g2sCM, g2sCVM, gdM);
                // The server loop blocks its thread, so it is started here rather than on the UI
                // thread. It begins before the DataContext and command bindings are set up.
                namedPipeServerThread = new Thread(() => { g2sNPS.startNamedPipeServer(); });
                if (namedPipeServerThread != null)
                {
                    namedPipeServerThread.Start();
                }

                // Bindings in the XAML resolve against the view model from here on.
                DataContext = g2sCVM;

                // Each binding maps a g2sCommands routed command to its executor. Some go to
                // handlers in this window, the rest straight to view-model methods. No CanExecute
                // handler is given, so every command stays enabled.
                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.setSettingsVisibility,
                        this.SetCurrentSettings));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.setShowHideBalloon,
                        this.SetBalloonVisibility));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.saveConfiguration,
                        g2sCVM.SaveView));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AddFileFilter,
                        AddFileFilter));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.RemoveFileFilter,
                        RemoveFileFilter));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AddFolderFilter,
                        AddFolderFilter));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.RemoveFolderFilter,
                        RemoveFolderFilter));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.OpenProcess,
                        this.OpenProcess));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.DataTransfer,
                        g2sCVM.DataTransfer));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AddCNWFolder,
                        g2sCVM.AddCNWFolder));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.RemoveCNWFolder,
                        g2sCVM.RemoveCNWFolder));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.FolderBrowserDialog,
                        this.FolderBrowserDialog));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.StartCNW,
                        g2sCVM.StartCNW));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.StopCNW,
                        g2sCVM.StopCNW));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.OpenGCSUserPopup,
                        g2sCVM.OpenGCSAddRemoveUserPopup));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AuthenticateGCSUserPopup,
                        g2sCVM.AuthenticateGCSUserPopup));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.CloseGCSUserPopup,
                        g2sCVM.CloseGCSUserPopup));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.GCSUserToLeft,
                        g2sCVM.GCSUserToLeft));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.GCSUserToRight,
                        g2sCVM.GCSUserToRight));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AddRemoveGCSCandidates,
                        g2sCVM.AddRemoveGCSCandidates));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.AddGCSUserToDb,
                        g2sCVM.GCSUserAddUserToDb));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.OpenGCSInstancePopup,
                        g2sCVM.OpenGCSInstancePopup));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.CloseGCSInstancePopup,
                        g2sCVM.CloseGCSInstancePopup));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.StartGCSInstance,
                        g2sCVM.GCSSInstance));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.LeftClickTaskBarIconCmd,
                        this.LeftClickTaskBarIconCmd));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.ExitApplication,
                        this.ExitApplication));

                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.ShowChPwdPopUp,
                        g2sCVM.ShowChLDAPPwdPopup));


                CommandBindings.Add(new System.Windows.Input.CommandBinding(g2sCommands.ChangeLDAPPwd,
                    g2sCVM.ChangeLDAPPwd));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, g2sSysTrayApp.Properties.Resources.ErrorMsg);
                Environment.Exit(0);
            }
        }
        //on click of LEFT MOUSE BUTTON ON SYSTRAY ICON
        private void LeftClickTaskBarIconCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // Restores the window hidden by RibbonWindow_StateChanged. Setting WindowState back to
            // Normal is needed because a hidden window keeps its Minimized state. Any exception is
            // swallowed so a tray click never shows an error.
            try
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The sender decides the branch. A non-null sender ends the process at once. A null
        /// sender, passed only by Exit_Click, first kills the child processes, then stops the pipe
        /// thread, then exits.
        /// </summary>
        private void ExitApplication(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (sender != null)//when clicking Exit from Properties menu
                {
                    Environment.Exit(0);
                }
                else//from Systray Exit menu
                {
                    // One forced kill per configuration entry, by its recorded PID. For PIDs 100
                    // and 200 the argument strings are " /F /PID 100" and " /F /PID 200".
                    for (int i = 0; i < g2sCM.configData.Count; i++)
                    {
                        Utility.kickProcess("TASKKILL.EXE", " /F /PID " + g2sCM.configData[i].OperationPID);
                    }
                    Utility.killProc();

                    if (namedPipeServerThread != null)
                    {
                        // Aborting the thread ends the pipe server loop before the process exits.
                        namedPipeServerThread.Abort();
                    }
                    Environment.Exit(0);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Chooses the remote location according to the selected protocol. LOCAL opens a folder
        /// picker. GOOGLE makes the view model build its drive data instead. Any other protocol
        /// does nothing here.
        /// </summary>
        private void FolderBrowserDialog(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog fbDialogRemote;
                int protocol = g2sCVM.CmbProtocol;
                if (protocol.Equals((int)g2sServerProtocolTypes.AsEnum.LOCAL))
                {
                    fbDialogRemote = new FolderBrowserDialog();
                    fbDialogRemote.Description = g2sSysTrayApp.Properties.Resources.FolderBrowserDialogMsg;
                    fbDialogRemote.ShowNewFolderButton = true;
                    // Pre-selects the current remote path so the dialog opens where the user left
                    // off. An empty path leaves the dialog's default.
                    if (!g2sCVM.RemotePath.Equals(""))
                    { 
                        fbDialogRemote.SelectedPath = g2sCVM.RemotePath;
                    }
                    // RemotePath is changed only on OK; cancelling keeps the previous value.
                    if (fbDialogRemote.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        g2sCVM.RemotePath = fbDialogRemote.SelectedPath;
                    }
                }
                else if (g2sCVM.CmbProtocol.Equals((int)g2sServerProtocolTypes.AsEnum.GOOGLE))
                {
                    // The token file name is the folder path with ":\", "\" and spaces turned into
                    // "_" and double backslashes dropped. For example, "C:\My Data" becomes
                    // "C_My_Data" after the fixed prefix.
                    if (File.Exists(Environment.GetEnvironmentVariable("APPDATA") + "\\Google.Apis.Auth\\Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + g2sCVM.CNWFolder.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_")))
                    {
                        // A cached token for this folder is deleted only when the folder or the
                        // user name is among the pending config changes, so it is not reused for
                        // the changed settings.
                        if (g2sCVM.isConfigUpdated.Contains((int)g2sConfigUpdateIndex.AsEnum.CNWFOLDER) || g2sCVM.isConfigUpdated.Contains((int)g2sConfigUpdateIndex.AsEnum.USERNAME))
                            File.Delete(Environment.GetEnvironmentVariable("APPDATA") + "\\Google.Apis.Auth\\Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + g2sCVM.CNWFolder.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_"));
                    }

                    // If the view model cannot build the drive data, the remote path is cleared
                    // rather than left pointing at the old location.
                    if (!g2sCVM.buildGDTD(g2sCVM.UserName, g2sCVM.ClientSecret, g2sCVM.CNWFolder))
                        g2sCVM.RemotePath = "";
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// One handler for many commands, chosen by the string form of e.Parameter. A null
        /// parameter throws inside the try and ends up in the message box below, as does any failed
        /// process start.
        /// </summary>
        private void OpenProcess(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // These settings apply only to branches that start procOpenProcess. Branches
                // calling the static Process.Start use their own default start settings.
                Process procOpenProcess = new Process();
                procOpenProcess.StartInfo.UseShellExecute = true;
                procOpenProcess.StartInfo.ErrorDialog = true;
                procOpenProcess.StartInfo.Verb = "Open";
                procOpenProcess.EnableRaisingEvents = true;
                if (e.Parameter.ToString().Equals("OpenExplorer"))
                {
                    if (Directory.Exists(g2sCVM.CNWFolder))
                    {
                        Process.Start(g2sCVM.CNWFolder);
                    }
                }
                else if (e.Parameter.ToString().Equals("RefreshGrid"))
                {
                    // Reloads the grid of whichever left tab is shown. When the data is empty the
                    // user is told, and CurrentSettings falls back to 0.
                    if (g2sCVM.CurrentSettings == (int)g2sTabsLeft.AsEnum.Lock)
                    {
                        g2sCM.computeLockedFile(g2sCVM.CNWFolder);
                        if (g2sCM.lockedFileData.ContainsKey(g2sCVM.CNWFolder) && g2sCM.lockedFileData[g2sCVM.CNWFolder].Count > 0)
                        {
                            g2sCVM.LockedFile = g2sCM.lockedFileData[g2sCVM.CNWFolder];
                        }
                        else
                        {
                            MessageBox.Show(g2sSysTrayApp.Properties.Resources.NoFilesLockedMsg, g2sSysTrayApp.Properties.Resources.InfoMsg);
                            g2sCVM.CurrentSettings = 0;
                        }
                    }
                    else if (g2sCVM.CurrentSettings == (int)g2sTabsLeft.AsEnum.History)
                    {
                        g2sCM.computeHistory(g2sCVM.CNWFolder);
                        if (g2sCM.historyData.ContainsKey(g2sCVM.CNWFolder) && g2sCM.historyData[g2sCVM.CNWFolder].Count > 0)
                        {
                            g2sCVM.History = g2sCM.historyData[g2sCVM.CNWFolder];
                        }
                        else
                        {
                            MessageBox.Show(g2sSysTrayApp.Properties.Resources.NoChangeHistoryMsg, g2sSysTrayApp.Properties.Resources.InfoMsg);
                            g2sCVM.CurrentSettings = 0;
                        }
                    }
                    else if (g2sCVM.CurrentSettings == (int)g2sTabsLeft.AsEnum.HistoryByDate)
                    {
                        // The by-date view checks the history file on disk (present and non-empty)
                        // instead of the in-memory history data used by the History tab.
                        if (File.Exists(Utility.getFilePath(g2sCVM.CNWFolder, "history")) && new FileInfo(Utility.getFilePath(g2sCVM.CNWFolder, "history")).Length > 0)
                        {
                            g2sCVM.computeHistoryGridData(g2sCVM.CNWFolder);
                        }
                        else
                        {
                            MessageBox.Show(g2sSysTrayApp.Properties.Resources.NoChangeHistoryMsg, g2sSysTrayApp.Properties.Resources.InfoMsg);
                            g2sCVM.CurrentSettings = 0;
                        }
                    }
                }
                else if (e.Parameter.ToString().Equals("AboutLanremex2Share"))
                {
                    // Starts the default browser's executable directly and passes the page as its
                    // argument.
                    procOpenProcess.StartInfo.FileName = Utility.GetDefaultBrowserExePath();
                    if (g2sGlobals.runningOSlocale.Equals("jpn"))
                        procOpenProcess.StartInfo.Arguments = "http://www.product.example";
                    else
                        procOpenProcess.StartInfo.Arguments = "http://www.product.example";
                    procOpenProcess.Start();
                }
                else if (e.Parameter.ToString().Equals("OpenGoogleDriveInfo"))
                {
                    // GBDIR is joined to the file name with no separator, so the variable must end
                    // with a path separator.
                    if (g2sGlobals.runningOSlocale.Equals("jpn"))
                        System.Windows.Forms.Help.ShowHelp(null, System.Environment.GetEnvironmentVariable("GBDIR") + "DriveAPI.xps"); 
                    else
                        System.Windows.Forms.Help.ShowHelp(null, System.Environment.GetEnvironmentVariable("GBDIR") + "DriveAPI_en.xps"); 
                }
                else if (e.Parameter.ToString().Equals("OpenLanremexDirs")
                    && !alreadyInvoked)
                {
                    // Opens the remote side with a protocol-specific launcher first, then the
                    // local synced folder in Explorer, whatever the protocol.
                    alreadyInvoked = true;
                    procOpenProcess.StartInfo.FileName = "EXPLORER.EXE";
                    int protocol = g2sCVM.CmbProtocol;
                    if (protocol.Equals((int)g2sServerProtocolTypes.AsEnum.FTP))
                    {
                        // The password comes from the password box, not the view model. "%" is
                        // escaped before "#" on purpose: "a#1%" becomes "a%231%25". In the reverse
                        // order the "%" of "%23" would be escaped again into "%2523".
                        procOpenProcess.StartInfo.Arguments = "ftp://" + g2sCVM.UserName + ":" + txtServerPassword.Password + "@" + g2sCVM.IPAddress + ":" + g2sCVM.Port + "\"" + g2sCVM.RemotePath.Replace("%", "%25").Replace("#", "%23") + "\"";
                        procOpenProcess.Start();
                    }
                    else if (g2sCVM.CmbProtocol.Equals((int)g2sServerProtocolTypes.AsEnum.FTPS))
                    {
                        procOpenProcess.StartInfo.FileName = "WinSCP.exe";
                        procOpenProcess.StartInfo.Arguments = "ftps://" + g2sCVM.UserName + ":" + txtServerPassword.Password + "@" + g2sCVM.IPAddress + ":" + g2sCVM.Port + "\"" + g2sCVM.RemotePath + "\"";
                        procOpenProcess.Start();
                    }
                    else if (g2sCVM.CmbProtocol.Equals((int)g2sServerProtocolTypes.AsEnum.LOCAL))
                    {
                        procOpenProcess.StartInfo.Arguments = "\"" + g2sCVM.RemotePath + "\"";
                        procOpenProcess.Start();
                    }
                    else if (g2sCVM.CmbProtocol.Equals((int)g2sServerProtocolTypes.AsEnum.GOOGLE))
                    {
                        // For GOOGLE the remote folder is opened as a web page by its folder ID
                        // through the shell.
                        Process.Start("https://drive.google.com/#folders/"+ g2sCVM.RemoteFolderId);
                    }
                    
                    // Reuses the same Process object with new StartInfo to open the local folder
                    // after the remote one.
                    procOpenProcess.StartInfo.FileName = "EXPLORER.EXE";
                    procOpenProcess.StartInfo.Arguments = "\"" + g2sCVM.CNWFolder + "\"";
                    procOpenProcess.Start();
                    
                }
                else if (e.Parameter.ToString().Equals("OpenRecentlyUsedFiles")
                    && !alreadyInvoked)
                {
                    // Opens the user's Recent items folder in Explorer's tree view ("/e,").
                    alreadyInvoked = true;
                    string browserPath = Utility.GetDefaultBrowserExePath();
                    procOpenProcess.StartInfo.FileName = browserPath;
                    procOpenProcess.StartInfo.FileName = "EXPLORER.EXE";
                    procOpenProcess.StartInfo.Arguments = "/e," + Environment.GetEnvironmentVariable("APPDATA") + "\\Microsoft\\Windows\\Recent";
                    procOpenProcess.Start();
                    
                }
                else if (e.Parameter.ToString().Equals("OpenErrorLogFile")
                    && !alreadyInvoked)
                {
                    alreadyInvoked = true;
                    // The error log name uses the same folder-name mangling as the token file,
                    // plus the "_gberror_history.txt" suffix, under gabattoPath.
                    String gberrorFile = g2sGlobals.gabattoPath + g2sCVM.CNWFolder.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_") + "_gberror_history.txt";
                    // If the error log does not exist yet, nothing is opened and no message is
                    // shown.
                    if (File.Exists(gberrorFile))
                    {
                        procOpenProcess.StartInfo.FileName = "NOTEPAD.EXE";
                        procOpenProcess.StartInfo.Arguments = gberrorFile;
                        procOpenProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        procOpenProcess.Start();
                    }
                }
                else if (e.Parameter.ToString().Equals("OpenBCompare"))
                {
                    // Finds the comparison tool in this order: the unversioned registry key's
                    // ExePath (quoted), then the version-3 key's ExePath, then the "Beyond Compare
                    // 3" and "Beyond Compare 4" folders under ProgramFiles.
                    string bcomparePath = null;
                    RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Scooter Software\\Beyond Compare");

                    if (key != null)
                    {
                        bcomparePath = "\"" + (string)key.GetValue("ExePath") + "\"";
                        procOpenProcess.StartInfo.FileName = bcomparePath;
                        key.Close();
                    }
                    else if (key == null)
                    {
                        key = Registry.CurrentUser.OpenSubKey("Software\\Scooter Software\\Beyond Compare 3");
                        if (key != null && (string)key.GetValue("ExePath") != null)
                        {
                            bcomparePath = (string)key.GetValue("ExePath");
                            procOpenProcess.StartInfo.FileName = bcomparePath;
                            key.Close();
                        }
                        else
                        {
                            if (key != null)
                                key.Close();
                            bcomparePath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Beyond Compare 3\\";
                            procOpenProcess.StartInfo.FileName = bcomparePath + "BCompare.exe";

                            if (!System.IO.File.Exists(bcomparePath + "BCompare.exe"))
                            {
                                bcomparePath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Beyond Compare 4\\";
                                procOpenProcess.StartInfo.FileName = bcomparePath + "BCompare.exe";
                                if (!System.IO.File.Exists(bcomparePath + "BCompare.exe"))
                                {
                                    // Only reached when none of the four locations gave an
                                    // executable. Returning skips the argument building below.
                                    MessageBox.Show(g2sSysTrayApp.Properties.Resources.BCompareNotInstalledMsg, g2sSysTrayApp.Properties.Resources.ErrorMsg);
                                    return;//get out from here
                                }
                            }
                        }
                    }
                    // Turns each file filter into exclusions. Slashes become backslashes, each "|"
                    // or "\," starts a new "-" entry, and every filter ends with ";". For example
                    // "*.bak|*.tmp" becomes "-*.bak;-*.tmp;".
                    string filters = "";
                    foreach (string filter in g2sCVM.FileFilters)
                    {
                        string f = filter;
                        f = "-" + f;
                        f = f.Replace('/', '\\');
                        // last portion
                        f = f.Replace("\\,", ";-").Replace("|", ";-");
                        if (f.EndsWith("\\"))
                        {
                            f = f.Remove(f.Length - 1);
                        }
                        f += ";";
                        filters += f;

                    }

                    // Folder filters are built the same way but every entry ends with "\;" to mark
                    // a folder. "obj" becomes "-obj\;", "bin|obj" becomes "-bin\;-obj\;", and
                    // "logs/" becomes "-logs\;".
                    foreach (string filter in g2sCVM.FolderFilters)
                    {
                        string f = filter;
                        f = "-" + f;
                        f = f.Replace('/', '\\');
                        f = f.Replace("\\,", "\\;-").Replace("|", "\\;-");
                        if (f.EndsWith("\\"))
                        {
                            f += ";";
                        }
                        else
                        {
                            f += "\\;";
                        }
                        filters += f;
                    }
                    String nPath = "";
                    int protocol = g2sCVM.CmbProtocol;
                    // For LOCAL the right-hand side is a plain path. Every other protocol gets a
                    // URL carrying the credentials.
                    if (protocol.Equals((int)g2sServerProtocolTypes.AsEnum.LOCAL))
                    {
                        nPath = g2sCVM.RemotePath;
                    }
                    else 
                    {
                        string newIP;
                        // For the cloud-storage choice the host is looked up again by instance
                        // name. If it changed, the new address is stored and the config is
                        // rewritten so later runs use it.
                        if (g2sCVM.CmbStorage.Equals(g2sSysTrayApp.Properties.Resources.LanremexCloudStorageLbl))
                        {
                            newIP = g2sCVM.getNewIP(g2sCVM.InstanceName);
                            if (!g2sCVM.IPAddress.Equals(newIP))
                            {
                                g2sCVM.IPAddress = newIP;
                                g2sCM.CreateConfig(g2sCVM.CurrentCNWFolder);
                            }
                        }
                        nPath = g2sCM.ProtocolStringValue[g2sCVM.CmbProtocol] + "://" + g2sCVM.UserName + ":" + txtServerPassword.Password + "@" + g2sCVM.IPAddress + ":" + g2sCVM.Port + "/" + g2sCVM.RemotePath;
                    }
                    
                    // Local folder first, remote second, both quoted, with all folders expanded
                    // and the exclusion list built above.
                    string arguments = "\"" + g2sCVM.CNWFolder + "\" \"" + nPath + "\" /expandall /filters=\"" + filters + "\"";
                    procOpenProcess.StartInfo.Arguments = arguments;
                    procOpenProcess.Start();
                }
                else if (e.Parameter.ToString().Equals("OpenSearch"))
                {
                    procOpenProcess.StartInfo.FileName = "EXPLORER.EXE";
                    procOpenProcess.StartInfo.Arguments = "/e," + g2sCVM.CNWFolder;
                    procOpenProcess.Start();
                    // Gives Explorer time to create its window. If the window is not up after two
                    // seconds, FindWindow finds nothing and the keystroke goes to whichever window
                    // has focus.
                    Thread.Sleep(2000);
                    // Explorer titles the window with the folder's last path segment, so
                    // "C:\Work\Proj" is searched as "Proj".
                    IntPtr winHandle = FindWindow(null, g2sCVM.CNWFolder.Substring(g2sCVM.CNWFolder.LastIndexOf('\\')+1));
                    SetForegroundWindow(winHandle);
                    // Ctrl+E moves focus to Explorer's search box in the window just brought
                    // forward.
                    SendKeys.SendWait("^e");
                }
                else if (e.Parameter.ToString().Equals("OpenScheduleNew")
                    && !alreadyInvoked)
                {
                    // At most one schedule window: any open window whose title contains "Schedule"
                    // blocks a new one. Nothing opens when there are no configuration entries to
                    // schedule.
                    alreadyInvoked = true;
                    bool alreadyOpened = false;
                    System.Windows.WindowCollection windows = System.Windows.Application.Current.Windows;

                    foreach (System.Windows.Window window in windows)
                    {
                        if (window.Title.Contains("Schedule"))
                            alreadyOpened = true;
                    }
                    if (!alreadyOpened && g2sCM.configData.Count > 0)
                    {
                        g2sSVM = new g2sScheduleViewModel(g2sCM);
                        Schedule s = new Schedule(g2sSVM);
                        s.Show();
                    }
                }//END if OpenSchedule
                 
                else if (e.Parameter.ToString().Equals("OpenScheduleEditDel")
                    && !alreadyInvoked)
                {
                    alreadyInvoked = true;
                    // NT 5.1 and later 5.x systems get the Tasks folder in Explorer. All other
                    // versions open the Task Scheduler console with "/s".
                    OperatingSystem os = Environment.OSVersion;
                    if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor >= 1)
                    {
                        Process.Start("EXPLORER.EXE", Environment.GetEnvironmentVariable("SYSTEMROOT") + "\\tasks");
                    }
                    else
                    {
                        Process.Start(Environment.GetEnvironmentVariable("SYSTEMROOT") + "\\system32\\taskschd.msc", "/s");
                    }
                }

                else if (!e.Parameter.ToString().Equals("OpenEmailService") && !e.Parameter.ToString().Equals("OpenMoshimo"))
                {
                // Reached by every parameter not handled above except "OpenEmailService" and
                // "OpenMoshimo", which do nothing here. This includes repeats of the guarded
                // commands while alreadyInvoked is set.
                if(e.Parameter.ToString().Equals("OpenFFFTP"))
                {
                    procOpenProcess.StartInfo.FileName = "FFFTP.exe";
                    // With shell execution on, the working directory is where the bundled
                    // executable is looked up.
                    procOpenProcess.StartInfo.WorkingDirectory = g2sGlobals.executablePath;
                    procOpenProcess.Start();
                }
                else if(e.Parameter.ToString().Equals("OpenWinSCP"))
                {
                    procOpenProcess.StartInfo.FileName = "WinSCP.exe";
                    procOpenProcess.StartInfo.WorkingDirectory = g2sGlobals.executablePath;
                    procOpenProcess.Start();
                }
                else if(e.Parameter.ToString().Equals("OpenPuTTY"))
                {
                    procOpenProcess.StartInfo.FileName = "PuTTY.exe";
                    procOpenProcess.StartInfo.WorkingDirectory = g2sGlobals.executablePath;
                    procOpenProcess.Start();
                }
                else if (e.Parameter.ToString().Equals("OpenManual"))
                {
                    // Only the neutral "ja" and the "ja-JP" culture names select the Japanese
                    // guide. Every other culture gets the English one.
                    if (System.Globalization.CultureInfo.CurrentCulture.Name.Equals("ja") || System.Globalization.CultureInfo.CurrentCulture.Name.Equals("ja-JP"))
                        procOpenProcess.StartInfo.FileName = System.Environment.GetEnvironmentVariable("GBDIR") + "UserGuide.pdf";
                    else
                        procOpenProcess.StartInfo.FileName = System.Environment.GetEnvironmentVariable("GBDIR") + "UserGuide_en.pdf";
                    procOpenProcess.Start();
                }
                    else if (e.Parameter.ToString().Equals("OpenPurchaseLicense"))
                {
                    if (System.Globalization.CultureInfo.CurrentCulture.Name.Equals("ja") || System.Globalization.CultureInfo.CurrentCulture.Name.Equals("ja-JP"))
                        Process.Start("http://www.product.example/purchase_jpn.html");
                    else
                        Process.Start("http://www.product.example/purchase.html");
                }
                else if (e.Parameter.ToString().Equals("OpenRegisterLicense"))
                {
                    // An open license window is brought to the front instead of opening a second
                    // one. A new one gets a fresh view model over the shared cloud model.
                    bool alreadyOpened = false;
                    System.Windows.WindowCollection windows = System.Windows.Application.Current.Windows;

                    foreach (System.Windows.Window window in windows)
                    {
                        if (window.Title.Contains("Register License"))
                        {
                            alreadyOpened = true;
                            window.Activate();
                        }
                    }
                    if (!alreadyOpened)
                    {
                        g2sLKVM = new g2sRegisterLicenseKeyViewModel(gcsM);
                        RegisterLicenseKey rlk = new RegisterLicenseKey(g2sLKVM);
                        rlk.Show();
                    }
                }
                else if (e.Parameter.ToString().Equals("OpenRedmine"))
                {
                    // These three web consoles are reached on the configured server address with
                    // the master broker's protocol. Only "OpenTomcat" also adds the broker port.
                    string argument = gcsM.MasterBrokerProtocol + "://" + g2sCVM.IPAddress + "/redmine";
                    Process.Start(argument);
                }
                else if (e.Parameter.ToString().Equals("OpenLDAP"))
                {
                    string argument = gcsM.MasterBrokerProtocol + "://" + g2sCVM.IPAddress + "/phpldapadmin/";
                    Process.Start(argument);
                }
                else if (e.Parameter.ToString().Equals("OpenTomcat"))
                {
                    string argument = gcsM.MasterBrokerProtocol + "://" + g2sCVM.IPAddress + ":" + gcsM.MasterBrokerPort + "/manager/html";
                    Process.Start(argument);
                }
                else if (e.Parameter.ToString().Equals("CheckUpdates"))
                {
                    // Runs on its own thread so the command returns without waiting for the update
                    // check.
                    Thread t1 = new Thread(
                    () =>
                    {
                        Utility.CheckUpdates();
                    });
                    t1.Start();
                }
                else if (alreadyInvoked)
                    alreadyInvoked = false;

                }
            }
            catch (System.Exception ex)
            {
                // Any failure in the handler, including a bad parameter or a failed launch, is
                // shown to the user instead of ending the application.
                MessageBox.Show(ex.Message, g2sSysTrayApp.Properties.Resources.ErrorMsg);
            }
        }

        /// <summary>
        /// Removes the folder filter named by the parameter; a value that is not in the list is
        /// ignored.
        /// </summary>
        private void RemoveFolderFilter(object sender, ExecutedRoutedEventArgs e)
        {
            if (g2sCVM.FolderFilters.Contains(e.Parameter.ToString()))
            {
                g2sCVM.FolderFilters.Remove(e.Parameter.ToString());
            }
        }

        /// <summary>
        /// Adds only values not already listed, so duplicates are dropped silently. Clearing
        /// FolderFilterValue empties the input bound to it only after a successful add.
        /// </summary>
        private void AddFolderFilter(object sender, ExecutedRoutedEventArgs e)
        {
            if (!g2sCVM.FolderFilters.Contains(e.Parameter.ToString()))
            {
                g2sCVM.FolderFilters.Add(e.Parameter.ToString());
                g2sCVM.FolderFilterValue = "";
            }
        }

        private void RemoveFileFilter(object sender, ExecutedRoutedEventArgs e)
        {
            if (g2sCVM.FileFilters.Contains(e.Parameter.ToString()))
            {
                g2sCVM.FileFilters.Remove(e.Parameter.ToString());
            }
        }

        /// <summary>
        /// Same rules as AddFolderFilter, applied to the file filter list and its input value.
        /// </summary>
        private void AddFileFilter(object sender, ExecutedRoutedEventArgs e)
        {
            if (!g2sCVM.FileFilters.Contains(e.Parameter.ToString()))
            {
                g2sCVM.FileFilters.Add(e.Parameter.ToString());
                g2sCVM.FileFilterValue = "";
            }
        }

        /// <summary>
        /// Toggles BalloonVisibility. createCustomBalloon shows ordinary messages only while it is
        /// false.
        /// </summary>
        private void SetBalloonVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if (g2sCVM.BalloonVisibility.Equals(true))
            {
                g2sCVM.BalloonVisibility = false;
            }
            else
            {
                g2sCVM.BalloonVisibility = true;
            }
        }

        /// <summary>
        /// The parameter is a tab number sent as a string. Tabs 5, 6 and 7 are opened only when
        /// their data is non-empty. Otherwise a message is shown and the view falls back to tab 0.
        /// A non-numeric parameter in the last branch makes int.Parse throw.
        /// </summary>
        public void SetCurrentSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter.ToString().Equals("6") || e.Parameter.ToString().Equals("7"))
            {
                g2sCM.computeHistory(g2sCVM.CNWFolder);
                if (g2sCM.historyData.ContainsKey(g2sCVM.CNWFolder) && g2sCM.historyData[g2sCVM.CNWFolder].Count > 0)
                {
                    g2sCVM.History = g2sCM.historyData[g2sCVM.CNWFolder];
                    // The date-grouped grid is built from the current folder entry's Ldir, while
                    // the history lookup above is keyed by CNWFolder.
                    g2sCVM.computeHistoryGridData(g2sCVM.g2sConfigData[g2sCVM.CurrentCNWFolder].Ldir);
                    g2sCVM.CurrentSettings = int.Parse(e.Parameter.ToString());
                }
                else
                {
                    MessageBox.Show(g2sSysTrayApp.Properties.Resources.NoChangeHistoryMsg);
                    g2sCVM.CurrentSettings = 0;
                }
            }
            else if (e.Parameter.ToString().Equals("5"))
            {
                // Tab 5 shows locked files, recomputed for the folder every time the tab is
                // picked.
                g2sCM.computeLockedFile(g2sCVM.CNWFolder);
                if (g2sCM.lockedFileData.ContainsKey(g2sCVM.CNWFolder) && g2sCM.lockedFileData[g2sCVM.CNWFolder].Count > 0)
                {
                    g2sCVM.LockedFile = g2sCM.lockedFileData[g2sCVM.CNWFolder];
                    g2sCVM.CurrentSettings = int.Parse(e.Parameter.ToString());
                }
                else
                {
                    MessageBox.Show(g2sSysTrayApp.Properties.Resources.NoFilesLockedMsg);
                    g2sCVM.CurrentSettings = 0;
                }
            }
            else
            {
                // Any other tab number is applied as is, with no data check.
                g2sCVM.CurrentSettings = int.Parse(e.Parameter.ToString());
            }
        }

        /// <summary>
        /// Can be called from any thread, such as the pipe server's, because the work is marshalled
        /// to the window's dispatcher.
        /// </summary>
        public void createCustomBalloon(String message, String title)
        {

            // Invoke is synchronous, so the caller waits until the balloon has been handed to the
            // tray icon.
            main.Dispatcher.Invoke(() =>
            {
                // These messages, and the three checked below, are shown whatever
                // BalloonVisibility says. Only their display times differ.
                if (message.Equals(g2sSysTrayApp.Properties.Resources.MoshimoStillInactiveMsg) ||
                    message.Equals(g2sSysTrayApp.Properties.Resources.InvalidRequestMsg) ||
                    message.Equals(g2sSysTrayApp.Properties.Resources.UnsuccessfulRegistrationMsg))
                {
                    CustomBalloon cb = new CustomBalloon(message, title);
                    main.MyNotifyIcon.ShowCustomBalloon(
                        cb,
                        System.Windows.Controls.Primitives.PopupAnimation.Fade, 5000); //Popup duration (in Milliseconds)
                }
                else if (message.Equals(g2sSysTrayApp.Properties.Resources.MoshimoInvokedMsg))
                {
                    CustomBalloon cb = new CustomBalloon(message, title);
                    main.MyNotifyIcon.ShowCustomBalloon(
                        cb,
                        System.Windows.Controls.Primitives.PopupAnimation.Fade, 5000); //Popup duration (in Milliseconds)
                }
                else if (message.Equals(g2sSysTrayApp.Properties.Resources.RegisterProductMsg))
                {
                    CustomBalloon cb = new CustomBalloon(message, title);
                    // The registration reminder stays for 30 seconds.
                    main.MyNotifyIcon.ShowCustomBalloon(
                        cb,
                        System.Windows.Controls.Primitives.PopupAnimation.Fade, 30000); //Popup duration (in Milliseconds)

                }
                else if (message.Equals(g2sSysTrayApp.Properties.Resources.CreatingInstanceMsg))
                {
                    CustomBalloon cb = new CustomBalloon(message, title);
                    // Instance creation gets the longest display, matching how long that operation
                    // can take.
                    main.MyNotifyIcon.ShowCustomBalloon(
                        cb,
                        System.Windows.Controls.Primitives.PopupAnimation.Fade, 180000); //Popup duration (in Milliseconds) 3 minutes
                }
                else if (g2sCVM.BalloonVisibility.Equals(false))
                {
                    // Any other message appears only while BalloonVisibility is false.
                    CustomBalloon cb = new CustomBalloon(message, title);
                    main.MyNotifyIcon.ShowCustomBalloon(
                    cb,
                    System.Windows.Controls.Primitives.PopupAnimation.Fade, 5000); //Popup duration (in Milliseconds)
                }

            });
        }

        /// <summary>
        /// Cancelling every close keeps the application alive in the tray. It ends only through
        /// ExitApplication's Environment.Exit calls.
        /// </summary>
        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Minimizing hides the window from the taskbar. LeftClickTaskBarIconCmd shows it again.
        /// </summary>
        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            // SysTray Minimize
            if (this.WindowState == WindowState.Minimized)
            {
                this.Hide();
            }
        }
        /// <summary>
        /// Sizes the visible grid and chart to the scroll viewer. With an ActualHeight of 401, the
        /// grid gets 396 and the chart gets 200 (integer half).
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (historyGrid.Visibility == Visibility.Visible)
            {
                historyGrid.Width = Convert.ToInt32(ProcessScrollViewer.ActualWidth);
                historyGrid.Height = Convert.ToInt32(ProcessScrollViewer.ActualHeight) - 5;
            }
            if (FileChart.Visibility == Visibility.Visible)
            {
                FileChart.Height = Convert.ToInt32(ProcessScrollViewer.ActualHeight) / 2;
                FileChart.Width = Convert.ToInt32(ProcessScrollViewer.ActualWidth);
            }

        }

        //start query textchange enable only numbers
        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts only input of exactly one numeric character. Multi-character input such as
            // "12" arriving at once is rejected. char.IsNumber also accepts other Unicode
            // numerals, not just 0-9.
            e.Handled = !(e.Text.Length == 1 && char.IsNumber(e.Text[0]));
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Passes a null sender so ExitApplication takes the path that kills child processes and
        /// stops the pipe thread before exiting.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitApplication(null, null);
        }
    }
}
