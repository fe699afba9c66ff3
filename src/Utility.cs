/*
 * Static helpers for the tray application: fetching web pages, finding the default browser through
 * the registry, keeping a persistent memory-mapped list of timestamped items, checking for
 * updates, testing whether a host can be reached, starting and killing helper processes, building
 * per-folder config and log paths, and tracing errors. Most failures are shown as balloons through
 * MainWindow.main, so these helpers need the main window to exist. CheckUpdates drives the update
 * path. It picks a target from process bitness, locale and g2sGlobals.PPKexist, then asks
 * NeedUpdate, which either reads a version number from a web page through connectUri or compares a
 * HEAD response's Last-Modified with a local file and downloads through DloadFile. loadPutty
 * stores process ids in g2sGlobals, and killProc later uses them.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Services;
using g2sSysTrayApp;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Every member is static and keeps no state of its own. Shared state is read and written only
    /// through g2sGlobals, MainWindow.main and files.
    /// </summary>
    class Utility 
    {
        /// <summary>
        /// Performs a GET on uri with the current user's credentials and returns the whole body. On
        /// any failure it shows an error balloon and returns an empty string, so callers cannot
        /// tell an error from an empty page.
        /// </summary>
        public static string connectUri(string uri)
        {
            string data = "";
            string line = "";
            string returnStr = "";
            StreamReader streamReader = null;
            Stream sm = null;

            WebRequest wreq = null;
            WebResponse wres = null;
            try
            {
                wreq = WebRequest.Create(uri);
                wreq.Credentials = CredentialCache.DefaultCredentials;
                IWebProxy proxy = wreq.Proxy;
                // GetProxy returns the request URI itself when no proxy applies, so a different
                // address means a system proxy is in use. The request is then sent to that proxy
                // explicitly, with default credentials for both the request and the proxy.
                var proxyAddress = proxy.GetProxy(wreq.RequestUri).ToString();
                if (proxyAddress != null && !proxyAddress.Equals(uri))
                {
                    wreq.Credentials = CredentialCache.DefaultNetworkCredentials;
                    wreq.Proxy = new WebProxy(proxyAddress, false);
                    wreq.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                wres = wreq.GetResponse();
                sm = wres.GetResponseStream();
                streamReader = new StreamReader( sm );

                // ReadLine drops line terminators, so the body is rebuilt with Environment.NewLine
                // after every line, including the last one.
                while( (line = streamReader.ReadLine()) != null ){
                    data += line + Environment.NewLine;
                }
                returnStr = data;
            }
            catch(System.Net.WebException we) {
                MainWindow.main.createCustomBalloon(we.Message, Properties.Resources.ErrorMsg);
            }
            catch (Exception ex)
            {
                MainWindow.main.createCustomBalloon(ex.Message, Properties.Resources.ErrorMsg);
            }
            finally
            {
                // Closing the response also closes its stream and the reader's connection.
                if (wres != null)
                    wres.Close();
            }
            return returnStr;
        }

        /// <summary>
        /// Scans a snapshot of all running processes. A pid that has been reused by another process
        /// after the first one exited also gives true.
        /// </summary>
        public static bool processExists(int id) {
            return Process.GetProcesses().Any(x => x.Id == id);
        }

        /// <summary>
        /// Returns the executable registered for opening http links, or an empty string when the
        /// registry entry is missing or cannot be parsed.
        /// </summary>
        public static string GetDefaultBrowserExePath()
        {
            return _GetDefaultExePath("http\\shell\\open\\command");
        }

        /// <summary>
        /// 指定したプロトコルにアソシエートされている初期設定のexeファイルのパスを返す
        /// </summary>
        /// <param name="keyPath">"http\\shell\\open\\command""</param>
        /// <returns>初期設定のexeファイルのパス</returns>
        private static string _GetDefaultExePath(string keyPath)
        {
            string exePath = "";
            // default browser settings
            RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(keyPath);
            if (regkey != null)
            {
                // Reads the key's default (unnamed) value, which is the command line used to open
                // the protocol.
                string exeDir = (string)regkey.GetValue(string.Empty);
                if (exeDir == null)
                    return exePath;

                // trimming
                exeDir = exeDir.Trim();
                if (exeDir.Length == 0) return exePath;

                // test first char
                if (exeDir[0] == '"')
                {
                    // Quoted command: the path is the text between the opening quote and the next
                    // quote, e.g. "C:\Apps\b.exe" -- "%1" gives C:\Apps\b.exe. With no closing
                    // quote the result stays empty.
                    int l = exeDir.IndexOf('"', 1);
                    if (l != -1)
                        exePath = exeDir.Substring(1, l - 1);
                }
                else
                {
                    // Unquoted command: the path is everything before the first space, so an
                    // unquoted path containing spaces is cut there. With no space, the whole value
                    // is the path.
                    int l = exeDir.IndexOf(' ');
                    if (l != -1)
                        exePath = exeDir.Substring(0, l);
                    else
                        exePath = exeDir;
                }
            }
            return exePath;
        }

        #region MemoryMappedFileStorage

        /// <summary>
        /// Updates a single-line list kept in a persistent memory-mapped file under the user's
        /// AppData folder, with entries written as item?UTC-timestamp|. Action "R" removes the
        /// first entry matching item, and action "A" appends item with the current UTC time unless
        /// item? is already present. Any other action writes the data back unchanged.
        /// </summary>
        public static void modifyMMFEntry(string action, string item)
        {
            string memFileData;

            try {
                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(@System.Environment.GetEnvironmentVariable("AppData") + @"\zentabex\lanremex\PersistentMMF.data",
                    FileMode.Open, "G2SPersistentMappedFileObject"))
                {
                    using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                    {
                        // The view spans the whole file, so ReadLine returns the stored text
                        // followed by any zero padding, because zero bytes are not line breaks.
                        StreamReader sr = new StreamReader(stream, Encoding.Default);
                        memFileData = sr.ReadLine();

                        if (action.Equals("R") && memFileData.IndexOf(item) != -1)
                        {
                            // Removal takes the text from the first match of item up to the next
                            // |. For example, a?t1|b?t2| with item b drops b?t2| and leaves a?t1|.
                            var removeItemTO = memFileData.Substring(memFileData.IndexOf(item));
                            removeItemTO = removeItemTO.Substring(0, removeItemTO.IndexOf("|"));
                            memFileData = memFileData.Replace(removeItemTO + "|", "");
                        }
                        else if (action.Equals("A") && !memFileData.Contains(item + "?"))
                        {
                            // Keeps everything up to and including the last |, which cuts off
                            // trailing padding, then appends the new entry. For example, a?t1|\0\0
                            // plus item c becomes a?t1|c?t2|. When there is no | yet, LastIndexOf
                            // gives -1 and the kept prefix is empty.
                            memFileData = memFileData.Substring(0, memFileData.LastIndexOf("|") + 1) + item + "?" + DateTime.UtcNow + "|";
                        }
                    }

                    // Capacity 0 maps the view to the end of the file. The new bytes are written
                    // from offset 0, and bytes beyond their length are left as they were.
                    using (var mmfWriter = mmf.CreateViewAccessor(0, 0))
                    {
                        // Uses Encoding.Default, the same encoding used when the line was read.
                        mmfWriter.WriteArray(0, Encoding.Default.GetBytes(memFileData), 0, Encoding.Default.GetBytes(memFileData).Length);
                    }
                }
            }catch (FileNotFoundException fnfe){
                // FileMode.Open throws when the file does not exist. In that case the file is
                // created zero-filled under the same map name, with a fixed capacity of 1048576
                // bytes (1 MiB).
                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(@System.Environment.GetEnvironmentVariable("AppData") + @"\zentabex\lanremex\PersistentMMF.data",
                    FileMode.Create, "G2SPersistentMappedFileObject", 1048576))
                {
                    using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                    {
                        StreamReader sr = new StreamReader(stream, Encoding.Default);
                        memFileData = sr.ReadLine();

                        // A fresh file reads as zeros, so the line is null or starts with \0. For
                        // any action except "R", it is replaced by a single entry for item.
                        if ((memFileData == null || memFileData.StartsWith("\0")) && !action.Equals("R"))
                        {
                            memFileData = item + "?" + DateTime.UtcNow + "|";
                        }
                    }

                    using (var mmfWriter = mmf.CreateViewAccessor(0, 0))
                    {
                        mmfWriter.WriteArray(0, Encoding.Default.GetBytes(memFileData), 0, Encoding.Default.GetBytes(memFileData).Length);
                    }
                }
            }
        }

        #endregion

        #region CheckUpdate

        /// <summary>
        /// Chooses the update target and acts on the result of NeedUpdate. IntPtr.Size of 4 means a
        /// 32-bit process; otherwise the 64-bit file and URI are used, and each has a variant for
        /// when runningOSlocale is "jpn". Without g2sGlobals.PPKexist no target is chosen, so uri
        /// stays null and NeedUpdate compares version numbers read from a web page instead.
        /// </summary>
        public static void CheckUpdates()
        {
            System.Diagnostics.Process updateProcess = new System.Diagnostics.Process();

            Uri uri = null;
            string localFile = null;

            // The browser remains the program to start only when PPKexist is false. Otherwise it
            // is replaced by the local file that NeedUpdate downloads.
            updateProcess.StartInfo.FileName = Utility.GetDefaultBrowserExePath();
            if (IntPtr.Size == 4)
            {
                if (g2sGlobals.PPKexist)
                {
                    if (g2sGlobals.runningOSlocale.Equals("jpn"))
                    {
                        updateProcess.StartInfo.FileName = g2sGlobals.g2sFile_JPN;
                        uri = new Uri(g2sGlobals.uri4g2s_JPN);
                        localFile = g2sGlobals.g2sFile_JPN;
                    }
                    else
                    {
                        updateProcess.StartInfo.FileName = g2sGlobals.g2sFile;
                        uri = new Uri(g2sGlobals.uri4g2s);
                        localFile = g2sGlobals.g2sFile;
                    }
                }
            }
            else
            {
                if (g2sGlobals.PPKexist)
                {
                    if (g2sGlobals.runningOSlocale.Equals("jpn"))
                    {
                        updateProcess.StartInfo.FileName = g2sGlobals.g2s4x64File_JPN;
                        uri = new Uri(g2sGlobals.uri4g2s4x64_JPN);
                        localFile = g2sGlobals.g2s4x64File_JPN;
                    }
                    else
                    {
                        updateProcess.StartInfo.FileName = g2sGlobals.g2s4x64File;
                        uri = new Uri(g2sGlobals.uri4g2s4x64);
                        localFile = g2sGlobals.g2s4x64File;
                    }
                }
            }

            if (NeedUpdate(uri, localFile))
            {
                // Update Lanremex App
                if (g2sGlobals.PPKexist)
                {
                    // The message box is shown through the main window's dispatcher so that it
                    // runs on the UI thread even when CheckUpdates is called from another thread.
                    MainWindow.main.Dispatcher.Invoke(() =>{
                        DialogResult dresult = System.Windows.Forms.MessageBox.Show(Properties.Resources.InstallNewVersionMsg, Properties.Resources.CheckUpdateMsg, System.Windows.Forms.MessageBoxButtons.YesNo);
                        // Download and install updated version
                        if (dresult == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Install a newer version.
                            updateProcess.Start();

                            // Runs just after the downloaded file has been started, ending this
                            // process with exit code 0.
                            System.Environment.Exit(0);
                        }
                    });
                }
                else
                {
                    // Without PPKexist, the default browser is opened on the site given as its
                    // argument, so the user can get the update by hand.
                    updateProcess.StartInfo.Arguments = "http://www.lanremex.com";
                    updateProcess.Start();
                }
            }
            else
            {
                // Also shown when NeedUpdate returned false because of a failure, since it reports
                // errors and "no newer version" the same way.
                System.Windows.MessageBox.Show(Properties.Resources.NoNewVersionMsg, Properties.Resources.Help + " -> " + Properties.Resources.CheckUpdateMsg);
            }
        }

        /// <summary>
        /// Compare the given file with thne version in the server, if remote file is newer return true, otherwise return false.
        /// </summary>
        /// <param name="uri">The Uri of the file in server</param>
        /// <param name="localFile">The file in the local system</param>
        /// <returns>
        /// False: No need to update the file
        /// True: Server hold a newer file, please update the file to newest version
        /// </returns>
        public static bool NeedUpdate(Uri uri, string localFile)
        {
            bool bret = false;
            string webResponse = "";
            string webResponseVersion = "";
            string uriStr = "";
            string connectionErrMsg = "";
            int versionIdx = 0;
            // With no uri, version numbers are compared. The page for the current locale is
            // fetched, and five characters after a marker are read as the remote version:
            // softwareVersion">2.1.4 gives 2.1.4, then 214. The local version is the five
            // characters after the first 'v' of the version resource, so v2.1.3 gives 213, and
            // because 214 > 213 the method returns true.
            if (uri == null)
            {
                if (g2sGlobals.runningOSlocale.Equals("jpn"))
                {
                    uriStr = "http://www.vector.co.jp/soft/dl/winnt/net/se502028.html";
                }
                else
                {
                    uriStr = "http://www.softpedia.com/get/Internet/File-Sharing/Lanremex2share.shtml";
                }

                try
                {
                        webResponse = connectUri(uriStr);

                        if (g2sGlobals.runningOSlocale.Equals("jpn"))
                        {
                            versionIdx = webResponse.IndexOf("version");
                            // The offset of 9 skips the seven letters of "version" and two more
                            // characters before the five-character number.
                            webResponseVersion = webResponse.Substring(versionIdx + 9, 5);
                        }
                        else
                        {
                            versionIdx = webResponse.IndexOf("softwareVersion\">");
                            webResponseVersion = webResponse.Substring(versionIdx + "softwareVersion\">".Length, "x.x.x".Length);
                        }
                        webResponseVersion = webResponseVersion.Replace(".", string.Empty);
                }
                catch (System.Net.WebException we)
                {
                    connectionErrMsg = we.Message;
                }
                catch (Exception ex)
                {
                    connectionErrMsg = ex.Message;
                }
                finally
                {
                    // versionIdx is not positive when the page is empty or lacks the marker, e.g.
                    // when connectUri returned "" after an error. In that case a message asks the
                    // user to check by hand, with any caught error text as its title.
                    if (versionIdx > 0)
                    {
                        int versionNoLen = g2sSysTrayApp.Properties.Resources.LanremexVersion.IndexOf('v');
                        string localVersion = g2sSysTrayApp.Properties.Resources.LanremexVersion.Substring(versionNoLen + 1, 5);
                        localVersion = localVersion.Replace(".", string.Empty);
                        try
                        {
                            // If either side is not numeric, Convert throws and the result stays
                            // false.
                            if (Convert.ToInt32(webResponseVersion) > Convert.ToInt32(localVersion))
                            {
                                bret = true;
                            }
                        }
                        catch (Exception e) { }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.CheckNewVersionManuallyMsg + "\n\nhttp://www.lanremex.com", connectionErrMsg);
                    }
                }
            }
            else
            {
                // With a uri, the result starts as true and is narrowed below. A HEAD request
                // fetches only the headers and times out after 10 seconds.
                bret = true;

                // Create a request for the given URL.
                WebRequest wReq = WebRequest.Create(uri);

                // Only the headers are requested.
                wReq.Method = "HEAD";
                wReq.Timeout = 10000; // 10 秒
                wReq.PreAuthenticate = true;
                wReq.Credentials = CredentialCache.DefaultCredentials;

                // Get the response.
                WebResponse wResp = null;
                // Any exception in this block, including a missing or unparsable Last-Modified
                // header, makes the result false.
                try
                {
                    wResp = wReq.GetResponse();
                    // When the local file exists, the server's Last-Modified time is compared with
                    // the file's last-write time. If the server copy is newer and isAlive passes,
                    // the file is downloaded and the result is whether the download succeeded. If
                    // isAlive fails, the result stays true and nothing is downloaded.
                    if (File.Exists(localFile))
                    {
                        // Set the date time of our string
                        var modified = wResp.Headers["Last-Modified"];

                        // Parse the date and time
                        DateTime dateTime = DateTime.Parse(modified);

                        // Get local file information
                        var fileInfo = new System.IO.FileInfo(localFile);
                        DateTime localFileModified = fileInfo.LastWriteTime;

                        // Check file is older than ServerFile
                        bret = dateTime > localFileModified;

                        // Server's file is newer than this file, download it
                        if (bret)
                        {
                            if (isAlive(g2sGlobals.URLof3i))
                            {
                                bret = Utility.DloadFile(uri, localFile);
                            }
                        }
                    }
                    else
                    {
                        // With no local file yet, the file is downloaded and false is returned, so
                        // a first download is not reported as an update. If isAlive fails, the
                        // result stays true.
                        if (isAlive(g2sGlobals.URLof3i))
                        {
                            Utility.DloadFile(uri, localFile);
                            bret = false;
                        }
                    }
                }
                catch (Exception ex) { bret = false; }
                finally
                {
                    if (wResp != null)
                    {
                        wResp.Close();
                    }
                }
            }
            return bret;
        }

        /// <summary>
        /// Returns false and shows a balloon when no network is available. Only the drive URI and
        /// master broker IP from g2sGlobals are actually pinged, with a 2-second timeout; any other
        /// host counts as reachable whenever a network is available.
        /// </summary>
        public static bool isAlive(string host)
        {
            var isConnected = false;

            // Test Network connectivity
            isConnected = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

            if (!isConnected)
            {
                MainWindow.main.createCustomBalloon(Properties.Resources.ErrorMsg, host + " " + Properties.Resources.NoNetConnectivityMsg);
                return isConnected;
            }
            else if(host.Equals(g2sGlobals.gbDriveURI) || (host.Equals(g2sGlobals.gMasterBrokerIP))){
                // Test a Host
                isConnected = false;
                try
                {
                    Ping p = new Ping();
                    //Ping and wait 2 seconds for the awnser
                    PingReply pr = p.Send(host, 2000);
                    if (pr.Status == IPStatus.Success)
                    {
                        isConnected = true;
                    }
                    else
                    {
                        MainWindow.main.createCustomBalloon(Properties.Resources.ErrorMsg, host + " " + Properties.Resources.NoNetConnectivityMsg);
                    }
                    return isConnected;
                }
                catch (Exception ex)
                {
                    // A ping exception shows the balloon and falls through to return false.
                    MainWindow.main.createCustomBalloon(Properties.Resources.ErrorMsg, host + " " + Properties.Resources.NoNetConnectivityMsg);
                }
            }
            return isConnected;
        }

        /// <summary>
        /// Download a file from ServerFile to LocalFile and save to local file system
        /// </summary>
        /// <param name="uri">The download file source place</param>
        /// <param name="localFile">The new file path after download and save to local system</param>
        /// <returns></returns>
        public static bool DloadFile(Uri uri, string localFile)
        {
            // Writes the response to localFile and returns false on any exception instead of
            // throwing. The WebClient is disposed in both cases.
            using (var client = new WebClient())
            {
                try
                {
                    client.DownloadFile(uri, localFile);
                }
                catch (Exception ex) { return false; }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Turns wildcard-style ignore patterns into anchored regular expressions. The result is
        /// the same array object as ignore, so the caller's array is rewritten in place. ".*"
        /// becomes a match for names starting with a dot, and "^*" for names starting with ^.
        /// Entries that already contain ^$, .* or a doubled backslash are left unchanged.
        /// </summary>
        public static string[] tokenizeIgnoreList(string[] ignore)
        {
            string[] caseSensitiveIgnore = ignore;

            for (int i = 0; i < ignore.Length; i++)
            {
                if (ignore[i].Equals(".*"))
                {
                    caseSensitiveIgnore[i] = @"^\..*$";
                }
                else if (ignore[i].Equals("^*"))
                {
                    caseSensitiveIgnore[i] = @"^\^.*$";
                }
                else if (!ignore[i].Contains(@"^$") && !ignore[i].Contains(".*") && !ignore[i].Contains(@"\\"))
                {
                    // Backslashes are doubled first so that the escapes added afterwards are not
                    // doubled again. Dots, brackets, braces, parentheses and commas are escaped,
                    // and * becomes .*, so *.log gives ^.*\.log$.
                    caseSensitiveIgnore[i] = "^" + ignore[i].Replace(@"\", @"\\").Replace(".", @"\.").Replace("*", ".*")
                        .Replace("(", @"\(")
                        .Replace(")", @"\)")
                        .Replace("{", @"\{")
                        .Replace("}", @"\}")
                        .Replace("[", @"\[")
                        .Replace("]", @"\]")
                        .Replace(",", @"\,")
                        + "$";
                }
            }
            
            return caseSensitiveIgnore;
        }

        /// <summary>
        /// Put's login session on EC2
        /// </summary>
        public static void loadPutty()
        {
            // Load Putty's session
            if (g2sGlobals.PPKexist)
            {
                // Starts five saved sessions on a background STA thread and stores each returned
                // pid, or -1 on failure, in g2sGlobals for killProc. IsBackground keeps this
                // thread from holding the process open.
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                g2sGlobals.puttyPid = kickProcess("putty.exe"," -load PortFwd_CtrlPort_ApacheFTP_EC2");
                g2sGlobals.puttyPid2 = kickProcess("putty.exe", " -load PortFwd_DataPort_ApacheFTP_EC2");
                g2sGlobals.puttyPid3 = kickProcess("putty.exe", " -load PortFwd_DataPort2_ApacheFTP_EC2");
                g2sGlobals.puttyPid4 = kickProcess("putty.exe", " -load PortFwd_DataPort3_ApacheFTP_EC2");
                g2sGlobals.puttyPid5 = kickProcess("putty.exe", " -load PortFwd2SignInSrvOnEC2");
                });

                thread.SetApartmentState(System.Threading.ApartmentState.STA); // !!!

                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// When PPKexist is set, force-kills the five pids stored by loadPutty, then kills every
        /// process with the given image name along with its child processes (/T). Each kill is
        /// itself a new process started through kickProcess.
        /// </summary>
        public static void killProc()
        {
            string command = "TASKKILL.EXE";
            if(g2sGlobals.PPKexist){
                kickProcess(command, "/F /PID " + g2sGlobals.puttyPid);
                kickProcess(command, "/F /PID " + g2sGlobals.puttyPid2);
                kickProcess(command, "/F /PID " + g2sGlobals.puttyPid3);
                kickProcess(command, "/F /PID " + g2sGlobals.puttyPid4);
                kickProcess(command, "/F /PID " + g2sGlobals.puttyPid5);
            }
            kickProcess(command, "/F /IM LanremexCNW.exe /T");
        }

        /// <summary>
        /// Two functional dynamics:
        /// 1) Exec last command and return the process id to main thread.
        /// 2) If 'cmd.exe' is the FileName, it will wait until the started process has exited.
        /// </summary>
        /// <param name="command">Command to executable path</param>
        /// <param name="arg">a parameter(s)</param>
        /// <returns>The process ID that generated by the given Command</returns>
        public static int kickProcess(string command, string arg)
        {
            // Starts command through the shell with a hidden window and returns its pid, or -1
            // when starting it or reading its id throws. It waits for exit only when the command
            // is cmd.exe; any other command returns at once.
            int pid = 0;
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = command;
            process.StartInfo.Arguments = arg;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            process.StartInfo.ErrorDialog = true;
            process.StartInfo.Verb = "Open";
            process.EnableRaisingEvents = true;
            try
            {
                process.Start();
                pid = process.Id;

                if (command.Equals("cmd.exe"))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ee)
            {
                pid = -1;
            }
            return pid;
        }

        public static string getFilePath(string CNWFolder, string whichFile)
        {
            try {
                // Flattens the folder path into a file name under g2sGlobals.gabattoPath. Doubled
                // backslashes are removed, and drive colons, separators and spaces become _, so
                // C:\My Data\sub with "get" gives C_My_Data_sub_get.config. An unknown whichFile
                // adds no suffix.
                string path = g2sGlobals.gabattoPath + CNWFolder.Replace(@"\\", string.Empty).Replace(@":\", "_").Replace(@":", "_").Replace(@"\", "_").Replace(" ", "_");

                if (whichFile.Equals("get")){path += "_get.config";}
                else if (whichFile.Equals("put")) { path += "_put.config"; }
                else if (whichFile.Equals("err")) { path += "_gberror.txt"; }
                else if (whichFile.Equals("errHistory")) { path += "_gberror_history.txt"; }
                else if (whichFile.Equals("history")) { path += "_history.txt"; }
                else if (whichFile.Equals("archive")) { path += "_history_archive"; }
                else if (whichFile.Equals("cFileList")) { path += "_createdFileList.txt"; }
                else if (whichFile.Equals("eFileList")) { path += ".txt"; }

                return path;
            }
            catch (Exception er) {
                // Reached on any exception, such as a null folder or file kind, so callers get an
                // empty path instead of an error.
                return "";
            }
        }

        /// <summary>
        /// Write action history
        /// </summary>
        /// <param name="errorMsg">message string</param>
        /// <param name="cnwPath">replicaFolder string</param>
        /// <param name="memberName">@MethodName from caller</param>
        /// <param name="sourceFilePath">@path of File</param>
        /// <param name="sourceLineNumber">@lineNumber in File</param>
        public static void TraceMessage(string errorMsg, string cnwPath,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Shows the message with its folder as a balloon, then appends a timestamped line to
            // the folder's error file from getFilePath(cnwPath, "err"). The line holds the
            // caller's file, line number and member name, filled in by the caller-info attributes.
            // AppendAllText creates the file if it is missing.
            MainWindow.main.createCustomBalloon(cnwPath + " <" + errorMsg + "> ", Properties.Resources.ErrorMsg);
            File.AppendAllText(Utility.getFilePath(cnwPath, "err"),
                "[" + DateTime.Now + "] " + sourceFilePath + " " + sourceLineNumber + " @" + memberName + " " + errorMsg + System.Environment.NewLine, Encoding.Default);
        }
    }
}
