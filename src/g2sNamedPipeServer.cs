/*
 * Runs a blocking named-pipe listener for a companion service that sends one line per connection.
 * Each line is split on '|' and dispatched. A and R edit a shared memory-mapped path list, and
 * PRINTMSG shows a message. Any other first field is matched to a configured local folder, and the
 * second field then chooses a lock check, Google Drive transfer, unregistration, watcher stop or
 * start, or registration of a transfer. Handlers change per-folder entries in the view model's
 * config data and copy state to view-model properties when that folder is the current one. A
 * non-empty response is written back as one line before disconnecting.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO.Pipes;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Management;


namespace g2sSysTrayApp
{
    /// <summary>
    /// Holds the config model, config view model and drive model given to the constructor; they are
    /// stored as passed, without checks, and every handler reads and changes their state from the
    /// listener thread.
    /// </summary>
    class g2sNamedPipeServer
    {
        private g2sConfigModel _g2sCM = null;
        private g2sConfigViewModel _g2sCVM = null;
        private GDriveModel _gdM = null;

        public g2sNamedPipeServer(g2sConfigModel g2sCM, g2sConfigViewModel g2sCVM, GDriveModel gdM)
        {
            _g2sCM = g2sCM;
            _g2sCVM = g2sCVM;
            _gdM = gdM;
        }

        /// <summary>
        /// Never returns, so it blocks the calling thread. The inner loop serves one client at a
        /// time, creating a fresh server instance for each connection (up to 20 instances may share
        /// the pipe name). Any exception ends the inner loop and the outer one starts it again
        /// after the pause.
        /// </summary>
        public void startNamedPipeServer()
        {
            while (true)
            {
                try
                {

                    while (true)
                    {
                        //wait on the requeast from gabatto2share(service)
                        // Disposed after each request, so the instance is freed and the client
                        // sees the end of the pipe even when no response is written.
                        using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("gabatto2sharePipe", PipeDirection.InOut, 20))
                        {
                            // Blocks until a client connects.
                            pipeServer.WaitForConnection();


                            //reading the pipe
                            StreamReader reader = new StreamReader(pipeServer, System.Text.Encoding.Default);
                            // Only the first line is read; the reader is left undisposed so the
                            // using block alone owns the pipe.
                            string request = reader.ReadLine();

                            // An empty or missing line is ignored: continue leaves the using
                            // block, disposing the instance without sending anything.
                            if (request == null || request.Equals(""))
                                continue;

                            // For example "C:\\data|SyncUpload|1234" gives folder C:\\data,
                            // operation SyncUpload and client pid 1234. A '|' inside any field
                            // shifts every later index.
                            string[] reqStr = request.Split(new Char[] { '|' });


                            // Writes any response and disconnects on the same stream, so no
                            // further reading happens here.
                            processRequest(pipeServer, reqStr);
                        }
                    }
                }
                catch (IOException e)
                {
                }
                catch (Exception e)
                {
                }

                // A pipe that cannot be created or connected is tried again after a pause, not at once.
                System.Threading.Thread.Sleep(1000);

            }
        }

        /// <summary>
        /// Dispatches on the first field. gindex stays -1 when no configured folder matches, so
        /// nothing is done and response stays empty. Any exception, such as a missing field index
        /// or an unparsable pid, is swallowed before Disconnect, leaving the client without a
        /// response.
        /// </summary>
        private void processRequest(NamedPipeServerStream ps, string[] reqStr)
        {


            int gindex = -1;
            string response = "";

            try
            {

                // A and R pass the path in the second field to the memory-mapped list and send no
                // response.
                if (reqStr[0].Equals("A"))
                {
                    modifyMMFEntry("A", reqStr[1]);
                }
                else if (reqStr[0].Equals("R"))
                {
                    modifyMMFEntry("R", reqStr[1]);
                }
                else if (reqStr[0].Equals("PRINTMSG"))
                {
                    // Shown directly on the listener thread; the modal box holds up every later
                    // request until it is dismissed.
                    MessageBox.Show(Properties.Resources.FileLockedAlready + "\n<" + reqStr[2] + "> on <" + reqStr[3] + ">", reqStr[1]);
                }
                else
                {
                    // Exact, case-sensitive comparison of the first field with each entry's Ldir;
                    // the first match wins.
                    for (int i = 0; i < _g2sCVM.g2sConfigData.Count; i++)
                    {
                        if (_g2sCVM.g2sConfigData[i].Ldir.Equals(reqStr[0]))
                        {
                            gindex = i;
                            break;
                        }
                    }

                    if (gindex != -1)
                    {
                        //g2share 需要进行lock检查的请求，在此只处理ReadOnlySharedDir
                        if (reqStr[1].Equals("LockShared"))
                        {
                            //查看是否存在在只读目录下
                            string[] roDir = _g2sCVM.g2sConfigData[gindex].ReadOnlySharedDir.Split(new Char[] { '|' });

                            // Defaults to path|True, because bool concatenates as True or False,
                            // so the lock is granted unless a read-only directory covers the path.
                            response = reqStr[2] + "|" + true;
                            // A path is covered when it equals a directory or starts with it
                            // followed by a backslash. With dir C:\\ro, C:\\ro\\a.txt is covered.
                            // C:\\rolled is not, because the character after the prefix is 'l'.
                            foreach (string dir in roDir)
                            {
                                //只读共享目录完全一致，或者存在子目录中时
                                if ((reqStr[2].Length == dir.Length && dir.Equals(reqStr[2])) || (reqStr[2].Length >= dir.Length && dir.Equals(reqStr[2].Substring(0, dir.Length)) && reqStr[2][dir.Length] == '\\'))
                                {
                                    // Invoke runs the warning on the main window's dispatcher and
                                    // waits for it, so the response is sent only after the user
                                    // closes the box.
                                    MainWindow.main.Dispatcher.Invoke(() =>
                                    {
                                        MessageBox.Show(" <" + reqStr[2] + "> " + Properties.Resources.LockNotPermittedMsg, Properties.Resources.ErrorMsg);
                                    });

                                    // Refuses the lock; break stops at the first covering
                                    // directory.
                                    response = reqStr[2] + "|" + false;

                                    break;
                                }
                            }

                        }
                        else if (reqStr[1].Equals("GBDriveAPI"))
                        {
                            // Keyed by the folder in the first field, whereas LockShared and
                            // registration replies echo the third field.
                            response = reqStr[0] + "|" + processGoogleDriveRequest(reqStr, gindex);
                        }
                        else if (reqStr[1].Equals("Share"))
                        {
                        }
                        else if (reqStr[1].Equals("Unregister"))
                        {
                            // Clears the operation and its pid and recomputes the sync text from
                            // cFileList's write time. This frees the folder for the next
                            // registration; no response is written.
                            _g2sCVM.g2sConfigData[gindex].Operation = 0;
                            _g2sCVM.g2sConfigData[gindex].OperationPID = 0;
                            _g2sCVM.g2sConfigData[gindex].LastSyncTime = File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[gindex].Ldir, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(_g2sCVM.g2sConfigData[gindex].Ldir, "cFileList")).ToString() : "Not Synched";
                            // The view-model property is updated only when CurrentCNWFolder equals
                            // this index.
                            if (_g2sCVM.CurrentCNWFolder.Equals(gindex)) { _g2sCVM.LastSyncTime = _g2sCVM.g2sConfigData[gindex].LastSyncTime; }

                            MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.CompletedMsg);
                        }
                        else if (reqStr[1].Equals("StopCNW"))
                        {
                            // Stop and startup replies are folder|True or folder|False.
                            response = reqStr[0] + "|" + processStopCNW(gindex);
                        }
                        else if (reqStr[1].Equals("CNWStartup"))
                        {
                            response = reqStr[0] + "|" + processCNWStartup(gindex);
                        }
                        else
                        {
                            // Any other second field counts as a registration, with the client pid
                            // in the third field; the reply is pid|True or pid|False.
                            response = reqStr[2] + "|" + processRegistration(reqStr, gindex);
                        }

                    }
                }


                if (!response.Equals(""))
                {
                    StreamWriter write = new StreamWriter(ps, System.Text.Encoding.Default);
                    write.AutoFlush = true;
                    write.WriteLine(response);
                }

                ps.Disconnect();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Refuses manual context-menu transfers while a watcher is recorded (Watcherpid not "0").
        /// It registers again when the folder lacks a drive object, user details, service or stored
        /// token file. Then it runs the transfer named in the fourth field. Any exception returns
        /// false.
        /// </summary>
        private bool processGoogleDriveRequest(string[] request, int currentCNWFolder)
        {
            try
            {
                if (!_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid.Equals("0") && request[4].Equals("GabattoCtxMenu"))
                {
                    MessageBox.Show(Properties.Resources.CannotProcessManualDataTransferMsg, Properties.Resources.InfoMsg);

                    return false;
                }

                bool retValue = true;

                // The token file suffix comes from Ldir. ":\\" becomes "_", double backslashes are
                // removed, then backslashes, spaces and colons become "_". So C:\\My Docs gives
                // C_My_Docs and \\\\server\\share gives server_share. The order matters, because
                // ":\\" must be consumed before single backslashes are replaced.
                if (!_gdM.gDriveObject.ContainsKey(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir) || _gdM.gDriveObject[_g2sCVM.g2sConfigData[currentCNWFolder].Ldir].userDetails == null || !File.Exists(Environment.GetEnvironmentVariable("APPDATA") + "\\Google.Apis.Auth\\Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + _g2sCVM.g2sConfigData[currentCNWFolder].Ldir.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_")) || _gdM.gDriveObject[_g2sCVM.g2sConfigData[currentCNWFolder].Ldir].service == null)
                {
                    // If registration fails, the folder's Dir is cleared and false returns before
                    // any transfer starts.
                    if (!_g2sCVM.register(_g2sCVM.g2sConfigData[currentCNWFolder].Username, _g2sCVM.g2sConfigData[currentCNWFolder].Password, _g2sCVM.g2sConfigData[currentCNWFolder].Ldir))
                    {
                        _g2sCVM.g2sConfigData[currentCNWFolder].Dir = "";

                        MessageBox.Show(Properties.Resources.RegistrationFailedMsg);

                        return false;
                    }
                }

                // Transfers run only with exactly five fields. With any other count, or an
                // unrecognized fourth field, retValue stays true without transferring. Because of
                // the short-circuit at the watcher check, request[4] is read only when a watcher
                // is recorded.
                if (request.Length == 5)
                {
                    if (request[3].Equals("eventfilelist"))
                    {
                        // Apart from EventFileList, the mode argument is a resource string, so its
                        // text follows the localized resources.
                        retValue = _g2sCVM.GoogleDriveTransfer(request[2], "EventFileList", currentCNWFolder);
                    }
                    else if (request[3].Equals("SyncDownload"))
                    {
                        retValue = _g2sCVM.GoogleDriveTransfer(request[2], Properties.Resources.RemoteLocalSync, currentCNWFolder);
                    }
                    else if (request[3].Equals("MirrorDownload"))
                    {
                        retValue = _g2sCVM.GoogleDriveTransfer(request[2], Properties.Resources.RemoteLocalMirror, currentCNWFolder);
                    }
                    else if (request[3].Equals("SyncUpload"))
                    {
                        retValue = _g2sCVM.GoogleDriveTransfer(request[2], Properties.Resources.LocalRemoteSync, currentCNWFolder);
                    }
                    else if (request[3].Equals("MirrorUpload"))
                    {
                        retValue = _g2sCVM.GoogleDriveTransfer(request[2], Properties.Resources.LocalRemoteMirror, currentCNWFolder);
                    }
                }

                return retValue;

            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever Operation is 0, and then starts a watcher only if Watcherpid is
        /// "-1". Returns false while an operation is in progress.
        /// </summary>
        private bool processCNWStartup(int currentCNWFolder)
        {
            if (_g2sCVM.g2sConfigData[currentCNWFolder].Operation == 0)
            {
                if (_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid.Equals("-1"))
                {
                    //g2share is started from any other methods (doubleclick, explore right click)
                    _g2sCVM.startWatch(currentCNWFolder, true, false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Refused while an operation runs. Watcherpid "0" means no watcher, so it succeeds without
        /// action. Otherwise the watcher is killed when its id parses, and Watcherpid becomes "-1"
        /// whether or not the kill ran.
        /// </summary>
        private bool processStopCNW(int currentCNWFolder)
        {
            if (_g2sCVM.g2sConfigData[currentCNWFolder].Operation != 0)
                return false;

            if (_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid.Equals("0"))
            {
                //CNW is not watchin
                return true;
            }

            //kill thewatching prcess (might happen)
            int watcherPid;
            // /T also ends processes started by the watcher, and /F forces termination.
            if (int.TryParse(_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid, out watcherPid))
                Utility.kickProcess("TASKKILL.EXE", "/F /PID " + watcherPid + " /T");
            _g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid = "-1";
            if (_g2sCVM.CurrentCNWFolder.Equals(currentCNWFolder))
            {
                // Kept in step with the entry only for the folder currently shown.
                _g2sCVM.WatcherPID = -1;
            }

            return true;
        }

        /// <summary>
        /// Accepts a new transfer only if no earlier operation's process is still alive. It then
        /// records the client pid, an operation code (SyncUpload 1, SyncDownload 2, MirrorUpload 3,
        /// MirrorDownload 4, EventFileList 5) and a balloon. Later checks each roll back and return
        /// false: the client exited, its parent is not the watcher, eFileList has content, or the
        /// cloud address lookup failed.
        /// </summary>
        private bool processRegistration(string[] reqStr, int currentCNWFolder)
        {
            if (_g2sCVM.g2sConfigData[currentCNWFolder].Operation != 0 && Utility.processExists(_g2sCVM.g2sConfigData[currentCNWFolder].OperationPID))
            {
                //check whethre the previous OperationPID has been terminated?
                return false;
            }

            // int.Parse throws on a non-numeric third field, which processRequest swallows, so no
            // reply is sent.
            _g2sCVM.g2sConfigData[currentCNWFolder].OperationPID = int.Parse(reqStr[2]);
            // An unrecognized operation name leaves Operation as it was while the new OperationPID
            // is still stored.
            if (reqStr[1].Equals("EventFileList"))
            {
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 5;
                MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.ProcessEvntFileListMsg);
            }
            else
                if (reqStr[1].Equals("MirrorDownload"))
            {
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 4;
                MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.MirrorDownloadUnderwayMsg);
            }
            else if (reqStr[1].Equals("SyncDownload"))
            {
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 2;
                MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.SyncDownloadUnderwayMsg);
            }
            else if (reqStr[1].Equals("MirrorUpload"))
            {
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 3;
                MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.MirrorUploadUnderwayMsg);
            }
            else if (reqStr[1].Equals("SyncUpload"))
            {
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 1;
                MainWindow.main.createCustomBalloon(reqStr[0], Properties.Resources.SyncUploadUnderwayMsg);
            }

            //the requesting process has already exited
            if (!Utility.processExists(int.Parse(reqStr[2])))
            {
                // Rollback: pid and operation are cleared and the sync text recomputed. The
                // failing checks below repeat the same reset so the folder is left free.
                _g2sCVM.g2sConfigData[currentCNWFolder].OperationPID = 0;
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 0;
                _g2sCVM.g2sConfigData[currentCNWFolder].LastSyncTime = File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")).ToString() : "Not Synched";
                return false;
            }

            //If _g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid equals 0(file/folder/single Cnw), just skip this step
            if (!_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid.Equals("0"))
            {
                // Applies only when a watcher is recorded: the client's direct parent id, as a
                // decimal string, must equal Watcherpid.
                int parentPID = getParentPID(int.Parse(reqStr[2]));

                if (!parentPID.ToString().Equals(_g2sCVM.g2sConfigData[currentCNWFolder].Watcherpid))
                {
                    MessageBox.Show(Properties.Resources.CannotProcessManualDataTransferMsg, Properties.Resources.WarningMsg);

                    _g2sCVM.g2sConfigData[currentCNWFolder].OperationPID = 0;
                    _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 0;
                    _g2sCVM.g2sConfigData[currentCNWFolder].LastSyncTime = File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")).ToString() : "Not Synched";
                    return false;
                }
            }

            //whether some files to be handled existed?
            if (File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "eFileList")) && new FileInfo(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "eFileList")).Length > 0)
            {
                // A non-empty eFileList refuses the operation; a missing or zero-length file lets
                // it continue.
                _g2sCVM.g2sConfigData[currentCNWFolder].OperationPID = 0;
                _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 0;
                _g2sCVM.g2sConfigData[currentCNWFolder].LastSyncTime = File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")).ToString() : "Not Synched";
                return false;
            }

            // For the cloud storage type, the broker address is looked up by instance name. A
            // result containing the error resource text aborts with a rollback. A changed address
            // is stored and the config rebuilt through the config model.
            if (_g2sCVM.g2sConfigData[currentCNWFolder].Storage.Equals(Properties.Resources.GabattoCloudStorage))
            {
                //get the new IP address of the broker server
                string newIP = _g2sCVM.getNewIP(_g2sCVM.g2sConfigData[currentCNWFolder].Instancename);

                if (newIP.Contains(Properties.Resources.ErrorMsg))
                {
                    MessageBox.Show(_g2sCVM.g2sConfigData[currentCNWFolder].Instancename + " " + Properties.Resources.GCSInstanceInactiveMsg, _g2sCVM.g2sConfigData[currentCNWFolder].Instancename);
                    _g2sCVM.g2sConfigData[currentCNWFolder].OperationPID = 0;
                    _g2sCVM.g2sConfigData[currentCNWFolder].Operation = 0;
                    _g2sCVM.g2sConfigData[currentCNWFolder].LastSyncTime = File.Exists(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(_g2sCVM.g2sConfigData[currentCNWFolder].Ldir, "cFileList")).ToString() : "Not Synched";
                    return false;
                }

                if (!newIP.Contains(Properties.Resources.ErrorMsg) && !(_g2sCVM.g2sConfigData[currentCNWFolder].Ip.Equals(newIP)))
                {
                    _g2sCVM.g2sConfigData[currentCNWFolder].Ip = newIP;
                    _g2sCM.CreateConfig(currentCNWFolder);
                }
            }

            // Shows the current sync text when this folder is the selected one.
            if (_g2sCVM.CurrentCNWFolder.Equals(currentCNWFolder))
            {
                _g2sCVM.LastSyncTime = _g2sCVM.g2sConfigData[currentCNWFolder].LastSyncTime;
            }

            // Success leaves Operation and OperationPID set, so the folder stays busy until
            // something clears them, such as an Unregister request.
            return true;
        }

        /// <summary>
        /// Queries WMI Win32_Process for the parent of pid, returning -1 when no such process
        /// exists. The pid is an int, so the formatted WQL holds only digits.
        /// </summary>
        public int getParentPID(int pid)
        {
            string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", pid);
            using (ManagementObjectSearcher results = new ManagementObjectSearcher("root\\CIMV2", query))
            using (ManagementObjectCollection collection = results.Get())
            using (ManagementObjectCollection.ManagementObjectEnumerator moc = collection.GetEnumerator())
            {
                if (!moc.MoveNext())
                    return -1; //NOT EXIST PROCESS

                ManagementBaseObject mbo = moc.Current;
                return int.Parse(mbo["ParentProcessId"].ToString());
            }
        }

        /// <summary>
        /// Keeps one line of path?time| entries in a memory-mapped file under AppData. R removes
        /// the entry for a path; A appends one stamped with the current UTC time unless the path is
        /// already listed. If the file is missing, it is created at 1 MB, and A seeds it with its
        /// entry.
        /// </summary>
        public void modifyMMFEntry(string action, string path)
        {
            string mmfContent;

            try
            {
                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\PersistentMMF.data",
                                                           FileMode.Open, "G2SPersistentMappedFileObject"))
                {
                    using (MemoryMappedViewStream mmStreamReader = mmf.CreateViewStream())
                    {
                        StreamReader reader = new StreamReader(mmStreamReader, System.Text.Encoding.Default);

                        mmfContent = reader.ReadLine();

                        // Removal starts at the first occurrence of path + '?' and cuts up to the
                        // next '|'. Content a?t1|b?t2| with path b yields b?t2, and the Replace
                        // leaves a?t1|.
                        if (action.Equals("R") && mmfContent.IndexOf(path + "?") != -1)
                        {
                            string deletePathStr = mmfContent.Substring(mmfContent.IndexOf(path + "?"));
                            deletePathStr = deletePathStr.Substring(0, deletePathStr.IndexOf("|"));

                            mmfContent = mmfContent.Replace(deletePathStr + "|", "");
                        }
                        else if (action.Equals("A") && !mmfContent.Contains(path + "?"))
                        {
                            // The entry goes after the last '|', dropping any text that follows
                            // it; a?t1| becomes a?t1|c?time|. The time uses DateTime's
                            // current-culture string form.
                            mmfContent = mmfContent.Substring(0, mmfContent.LastIndexOf("|") + 1) + path + "?" + DateTime.UtcNow + "|";
                        }
                    }

                    // Capacity 0 maps the whole file, and the new bytes are written from offset 0
                    // over the old content.
                    using (MemoryMappedViewAccessor mmfAcessor = mmf.CreateViewAccessor(0, 0))
                    {
                        mmfAcessor.WriteArray(0, System.Text.Encoding.Default.GetBytes(mmfContent), 0, System.Text.Encoding.Default.GetBytes(mmfContent).Length);
                    }
                }
            }
            catch (FileNotFoundException fe)
            {
                //1MB size
                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\PersistentMMF.data",
                                                           FileMode.Create, "G2SPersistentMappedFileObject", 1048576))
                {
                    // Reached only when the data file was missing. FileMode.Create with 1048576
                    // bytes gives a zero-filled file, which the reader returns as a line of NUL
                    // characters.
                    using (MemoryMappedViewStream mmStreamReader = mmf.CreateViewStream())
                    {
                        StreamReader reader = new StreamReader(mmStreamReader, System.Text.Encoding.Default);

                        mmfContent = reader.ReadLine();
                        // Only on that empty content does A write the first entry; R seeds
                        // nothing.
                        if (mmfContent == null || mmfContent.StartsWith("\0"))
                        {
                            if (!action.Equals("R"))
                                mmfContent = path + "?" + DateTime.UtcNow + "|";
                        }
                    }

                    using (MemoryMappedViewAccessor mmfAcessor = mmf.CreateViewAccessor(0, 0))
                    {
                        mmfAcessor.WriteArray(0, System.Text.Encoding.Default.GetBytes(mmfContent), 0, System.Text.Encoding.Default.GetBytes(mmfContent).Length);
                    }
                }
            }
        }
    }
}
