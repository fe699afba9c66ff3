/*
 * Mirrors the selected watched folder's settings into bindable properties and runs the commands
 * that act on the folders, their transfers and the cloud instances they use. Selecting a folder
 * through CurrentCNWFolder copies its g2sConfig into the properties with the loading flag set, and
 * SaveView writes them back and persists them through g2sConfigModel. Watcher and gbftp.exe
 * processes are started through Utility.kickProcess and tracked by the PID text in each folder's
 * Watcherpid. Drive folders are transferred in this process through the Drive v2 API, with one
 * authorised service per folder kept in GDriveModel. The instance commands send name/value
 * requests through GCSModel.brokerRequest and read the password boxes of MainWindow.main directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using g2sSysTrayApp.Properties;
using DriveFile = Google.Apis.Drive.v2.Data.File;
using File = System.IO.File;

namespace g2sSysTrayApp
{
    /// <summary>
    /// The main window's view model: the watched folders, the settings of the selected one, and
    /// the commands that act on them. The selected folder's values are copied into the properties
    /// here when it is chosen and written back by SaveView.
    /// </summary>
    public class g2sConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the folder list, the protocol names, the cached history and the SaveConfig,
        /// CreateConfig and SaveCNWFolderFile calls that persist changes.
        /// </summary>
        private readonly g2sConfigModel g2sCM;
        /// <summary>
        /// Holds the key file data (keyFileData) and sends the broker requests of the instance
        /// commands.
        /// </summary>
        private readonly GCSModel gcsM;
        /// <summary>
        /// Its gDriveObject maps a folder's Ldir to an authorised Drive service; register fills it,
        /// and buildGDTD and GoogleDriveTransfer read it.
        /// </summary>
        private readonly GDriveModel gdM;

        /// <summary>
        /// True while a folder is copied into the properties, so that its values are not taken for
        /// the user's edits.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Backing fields of the bindable properties below; each setter stores its value and raises
        /// PropertyChanged with the property's name.
        /// </summary>
        private int _CurrentCNWFolder;
        private string _CNWFolder;
        private int _CmbProtocol;
        private string _IPAddress;
        private string _Port;
        private string _UserName;
        private string _ClientSecret;
        private string _RemotePath;
        private string _RemoteFolderId;
        private string _CmbStorage;
        private string _InstanceName;
        private ObservableCollection<string> _FileFilters;
        private ObservableCollection<string> _FolderFilters;
        private string _FileFilterValue;
        private string _FolderFilterValue;
        private string _LastSyncTime;
        private int _WatcherPID;
        private int _CurrentSettings;
        private bool _BalloonVisibility;
        private ObservableCollection<g2sHistory> _History;
        private ObservableCollection<g2sLockedFile> _LockedFile;
        private ObservableCollection<ChartCollection> _FileChartData;
        private ObservableCollection<ChartCollection> _EventChartData;

        /// <summary>
        /// Raised by OnPropertyChanged for every property setter and once for InstanceList when the
        /// instance popup opens.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The edits that make a cached Google token stale (g2sConfigUpdateIndex values), since the
        /// folder was loaded or saved.
        /// </summary>
        public List<int> isConfigUpdated;

        /// <summary>
        /// The folders not synchronised in the past 24 hours, one a line; "" when there is none.
        /// </summary>
        public string nonSynchedCNWFolder;

        /// <summary>
        /// The collections are created before the first folder is selected, because loadCNWFolder
        /// ends by clearing isConfigUpdated and the popup commands use GCSUsers and GCSCandidates
        /// before any sign-in.
        /// </summary>
        public g2sConfigViewModel(g2sConfigModel g2sCM, GCSModel gcsM, GDriveModel gdM)
        {
            this.g2sCM = g2sCM;
            this.gcsM = gcsM;
            this.gdM = gdM;

            // This must exist before CurrentCNWFolder is set below, since loadCNWFolder calls
            // isConfigUpdated.Clear().
            isConfigUpdated = new List<int>();
            FileFilters = new ObservableCollection<string>();
            FolderFilters = new ObservableCollection<string>();
            // Starting empty lets CloseGCSUserPopup clear the list and the move commands call
            // Remove before the broker has listed any user.
            GCSUsers = new ObservableCollection<string>();
            GCSCandidates = new ObservableCollection<string>();

            // The created-file list is written at every sync, so its write time is the last sync.
            nonSynchedCNWFolder = string.Join(Environment.NewLine, g2sConfigData
                .Where(c => !File.Exists(Utility.getFilePath(c.Ldir, "cFileList"))
                         || File.GetLastWriteTime(Utility.getFilePath(c.Ldir, "cFileList")) < DateTime.Now.AddHours(-24))
                .Select(c => c.Ldir));

            // With an empty list nothing is loaded, so the properties stay unset and the index
            // stays at its default of 0.
            if (g2sConfigData.Count > 0)
            {
                CurrentCNWFolder = 0;
            }
        }

        /// <summary>
        /// The model's own list, shared with the pipe server.
        /// </summary>
        public ObservableCollection<g2sConfig> g2sConfigData
        {
            // The model's collection itself is returned, not a copy, so RemoveAt in
            // RemoveCNWFolder and the entries added by createConfigData show up here directly.
            get { return g2sCM.configData; }
        }

        /// <summary>
        /// The index of the selected folder in g2sConfigData; setting it loads that folder.
        /// </summary>
        public int CurrentCNWFolder
        {
            get { return _CurrentCNWFolder; }
            // The index is stored and announced before the range check, so a value of -1 from a
            // list that lost its selection is kept without loading anything.
            set
            {
                _CurrentCNWFolder = value;
                OnPropertyChanged("CurrentCNWFolder");
                // A list losing its selection sets -1.
                if (value >= 0 && value < g2sConfigData.Count)
                {
                    // Loading replaces every mirrored property and resets the recorded edits for
                    // the newly selected folder.
                    loadCNWFolder(g2sConfigData[value]);
                }
            }
        }

        /// <summary>
        /// The loading flag stops configUpdated from recording the copied values and stops
        /// CmbStorage from resetting the protocol; it is cleared again once the last property is
        /// set.
        /// </summary>
        private void loadCNWFolder(g2sConfig config)
        {
            loading = true;
            CNWFolder = config.Ldir;
            // The storage choice decides the protocols offered, so it is set before the protocol.
            CmbStorage = config.Storage;
            // Reverse lookup of the protocol key: the entry whose name equals the stored Protocol
            // supplies its key, so a stored name held under key 2 selects 2.
            CmbProtocol = g2sCM.ProtocolStringValue.FirstOrDefault(p => p.Value.Equals(config.Protocol)).Key;
            IPAddress = config.Ip;
            Port = config.Port;
            UserName = config.Username;
            // A Drive folder keeps its client secret as its password; other protocols show theirs
            // only in the password box.
            bool google = CmbProtocol == (int)g2sServerProtocolTypes.AsEnum.GOOGLE;
            ClientSecret = google ? config.Password : "";
            // For a Drive folder the server password box is blanked, so the client secret shown in
            // ClientSecret is not copied into it as well.
            showPasswords(google ? "" : config.Password, config.Proxypwd);
            RemotePath = config.Dir;
            // Both take Dir, because SaveView writes Dir from RemoteFolderId for a Drive folder
            // and from RemotePath for other protocols.
            RemoteFolderId = config.Dir;
            InstanceName = config.Instancename;
            // The filters are stored as one '|' separated text; null counts as empty and empty
            // pieces are dropped, so "*.tmp||~*" gives the two filters "*.tmp" and "~*".
            FileFilters = new ObservableCollection<string>((config.Ignore ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            FolderFilters = new ObservableCollection<string>((config.Ignore_dir ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            LastSyncTime = config.LastSyncTime;
            int pid;
            // A Watcherpid that is null or not a number fails to parse and leaves pid at 0.
            int.TryParse(config.Watcherpid, out pid);
            WatcherPID = pid;
            // Drops the edits recorded for the previously selected folder, so the list only ever
            // holds edits made to the folder now shown.
            isConfigUpdated.Clear();
            loading = false;
        }

        /// <summary>
        /// The password boxes are not bindable, so their text is set and read here.
        /// </summary>
        private void showPasswords(string serverPassword, string proxyPassword)
        {
            // MainWindow.main is reached statically, so the main window must exist before a folder
            // is loaded; null passwords are shown as empty boxes.
            MainWindow.main.txtServerPassword.Password = serverPassword ?? "";
            MainWindow.main.txtProxyPassword.Password = proxyPassword ?? "";
        }

        public string CNWFolder
        {
            get { return _CNWFolder; }
            set
            {
                _CNWFolder = value;
                OnPropertyChanged("CNWFolder");
                // The local folder also keys the Drive service in gdM and names the stored token
                // (tokenKey), so a change of it is recorded as a config update.
                configUpdated(g2sConfigUpdateIndex.AsEnum.CNWFOLDER);
            }
        }

        /// <summary>
        /// The protocol index, a key of g2sConfigModel.ProtocolStringValue.
        /// </summary>
        public int CmbProtocol
        {
            get { return _CmbProtocol; }
            set { _CmbProtocol = value; OnPropertyChanged("CmbProtocol"); }
        }

        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; OnPropertyChanged("IPAddress"); }
        }

        public string Port
        {
            get { return _Port; }
            set { _Port = value; OnPropertyChanged("Port"); }
        }

        /// <summary>
        /// The user name, or the client ID of a Drive folder.
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                OnPropertyChanged("UserName");
                // For a Drive folder this is the client ID handed to register, so a change is
                // recorded as well.
                configUpdated(g2sConfigUpdateIndex.AsEnum.USERNAME);
            }
        }

        /// <summary>
        /// Records an edit only when it comes from the user, and each index at most once: editing
        /// UserName twice leaves one USERNAME entry until the next load or save clears the list.
        /// </summary>
        private void configUpdated(g2sConfigUpdateIndex.AsEnum index)
        {
            if (!loading && !isConfigUpdated.Contains((int)index))
            {
                isConfigUpdated.Add((int)index);
            }
        }

        public string ClientSecret
        {
            get { return _ClientSecret; }
            set { _ClientSecret = value; OnPropertyChanged("ClientSecret"); }
        }

        /// <summary>
        /// The remote folder; for a Drive folder its title.
        /// </summary>
        public string RemotePath
        {
            get { return _RemotePath; }
            set { _RemotePath = value; OnPropertyChanged("RemotePath"); }
        }

        /// <summary>
        /// The Drive id of the remote folder of a Drive folder.
        /// </summary>
        public string RemoteFolderId
        {
            get { return _RemoteFolderId; }
            set { _RemoteFolderId = value; OnPropertyChanged("RemoteFolderId"); }
        }

        public string CmbStorage
        {
            get { return _CmbStorage; }
            set
            {
                _CmbStorage = value;
                OnPropertyChanged("CmbStorage");
                // Outside a load, picking another storage resets the protocol to key 0; during
                // loadCNWFolder the stored protocol is set right after and must not be
                // overwritten.
                if (!loading)
                    CmbProtocol = 0;
            }
        }

        public string InstanceName
        {
            get { return _InstanceName; }
            set { _InstanceName = value; OnPropertyChanged("InstanceName"); }
        }

        /// <summary>
        /// The lists are replaced whole on each load rather than cleared, so the setter's
        /// PropertyChanged makes bound lists switch to the new collection.
        /// </summary>
        public ObservableCollection<string> FileFilters
        {
            get { return _FileFilters; }
            set { _FileFilters = value; OnPropertyChanged("FileFilters"); }
        }

        public ObservableCollection<string> FolderFilters
        {
            get { return _FolderFilters; }
            set { _FolderFilters = value; OnPropertyChanged("FolderFilters"); }
        }

        public string FileFilterValue
        {
            get { return _FileFilterValue; }
            set { _FileFilterValue = value; OnPropertyChanged("FileFilterValue"); }
        }

        public string FolderFilterValue
        {
            get { return _FolderFilterValue; }
            set { _FolderFilterValue = value; OnPropertyChanged("FolderFilterValue"); }
        }

        /// <summary>
        /// Shows the text kept in the folder's LastSyncTime; GoogleDriveTransfer refreshes it after
        /// a Drive transfer of the selected folder.
        /// </summary>
        public string LastSyncTime
        {
            get { return _LastSyncTime; }
            set { _LastSyncTime = value; OnPropertyChanged("LastSyncTime"); }
        }

        /// <summary>
        /// 0 when no watcher is recorded; startWatch and StopCNW update it only while their folder
        /// is the selected one.
        /// </summary>
        public int WatcherPID
        {
            get { return _WatcherPID; }
            set { _WatcherPID = value; OnPropertyChanged("WatcherPID"); }
        }

        /// <summary>
        /// The page shown: 0 to 4 the settings pages, then g2sTabsLeft's Lock, History and
        /// HistoryByDate.
        /// </summary>
        public int CurrentSettings
        {
            get { return _CurrentSettings; }
            set { _CurrentSettings = value; OnPropertyChanged("CurrentSettings"); }
        }

        /// <summary>
        /// True turns the ordinary balloons off.
        /// </summary>
        public bool BalloonVisibility
        {
            get { return _BalloonVisibility; }
            set { _BalloonVisibility = value; OnPropertyChanged("BalloonVisibility"); }
        }

        public ObservableCollection<g2sHistory> History
        {
            get { return _History; }
            set { _History = value; OnPropertyChanged("History"); }
        }

        public ObservableCollection<g2sLockedFile> LockedFile
        {
            get { return _LockedFile; }
            set { _LockedFile = value; OnPropertyChanged("LockedFile"); }
        }

        /// <summary>
        /// How often each event stands in the history.
        /// </summary>
        public ObservableCollection<ChartCollection> FileChartData
        {
            get { return _FileChartData; }
            set { _FileChartData = value; OnPropertyChanged("FileChartData"); }
        }

        /// <summary>
        /// How many events each day of the history holds.
        /// </summary>
        public ObservableCollection<ChartCollection> EventChartData
        {
            get { return _EventChartData; }
            set { _EventChartData = value; OnPropertyChanged("EventChartData"); }
        }

        /// <summary>
        /// The history of a folder is computed by the model on first request and then taken from
        /// historyData on later calls, so both charts are rebuilt from the cached list.
        /// </summary>
        public void computeHistoryGridData(string cnwFolder)
        {
            if (!g2sCM.historyData.ContainsKey(cnwFolder))
            {
                g2sCM.computeHistory(cnwFolder);
            }
            ObservableCollection<g2sHistory> history = g2sCM.historyData[cnwFolder];

            // Groups by event name in order of first appearance: a history of three Upload lines
            // and one Delete line gives the points (Upload, 3) and (Delete, 1).
            FileChartData = new ObservableCollection<ChartCollection>(history.GroupBy(h => h.Event)
                .Select(g => new ChartCollection(g.Key, g.Count())));
            // Groups by calendar day, ignoring the time of day, and labels each point with the
            // short date text of that day.
            EventChartData = new ObservableCollection<ChartCollection>(history.GroupBy(h => h.Date.Date)
                .Select(g => new ChartCollection(g.Key.ToShortDateString(), g.Count())));
        }

        /// <summary>
        /// Writes the properties back into the selected folder's settings and saves them.
        /// </summary>
        public void SaveView(object sender, ExecutedRoutedEventArgs e)
        {
            // CurrentCNWFolder must index an existing entry here; the properties are written into
            // that entry, not into a copy.
            g2sConfig config = g2sConfigData[CurrentCNWFolder];
            bool google = CmbProtocol == (int)g2sServerProtocolTypes.AsEnum.GOOGLE;

            config.Ldir = CNWFolder;
            // The key chosen in the protocol list is turned back into the protocol name that
            // loadCNWFolder looks up again.
            config.Protocol = g2sCM.ProtocolStringValue[CmbProtocol];
            config.Ip = IPAddress;
            config.Port = Port;
            config.Username = UserName;
            // Mirrors loadCNWFolder: a Drive folder stores its client secret as Password, any
            // other protocol the text of the server password box.
            config.Password = google ? ClientSecret : MainWindow.main.txtServerPassword.Password;
            config.Proxypwd = MainWindow.main.txtProxyPassword.Password;
            // A Drive folder stores the id of the chosen Drive folder, any other protocol the
            // remote path text.
            config.Dir = google ? RemoteFolderId : RemotePath;
            config.Storage = CmbStorage;
            config.Instancename = InstanceName;
            // Joining with '|' is the inverse of the split in loadCNWFolder, so a reload gives
            // back the same list.
            config.Ignore = string.Join("|", FileFilters);
            config.Ignore_dir = string.Join("|", FolderFilters);

            // The folder's own settings are saved first, then the folder list file; clearing the
            // recorded edits makes the saved state the new baseline.
            g2sCM.SaveConfig(CurrentCNWFolder);
            g2sCM.SaveCNWFolderFile();
            isConfigUpdated.Clear();
        }

        /// <summary>
        /// Adds a folder chosen in a dialog with the default settings; a folder already listed is
        /// only selected.
        /// </summary>
        public void AddCNWFolder(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = Resources.SelectGabattoFolderMsg;
            // Cancelling the dialog changes nothing.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The chosen path is compared with Equals, so the match is exact and case-sensitive; a
            // listed path is only selected, which reloads its settings.
            for (int i = 0; i < g2sConfigData.Count; i++)
            {
                if (g2sConfigData[i].Ldir.Equals(dialog.SelectedPath))
                {
                    CurrentCNWFolder = i;
                    return;
                }
            }

            // The new entry is taken to be the last one: CreateConfig and the selection below both
            // use Count - 1.
            g2sCM.createConfigData(dialog.SelectedPath);
            g2sCM.CreateConfig(g2sConfigData.Count - 1);
            g2sCM.SaveCNWFolderFile();
            // Selecting the new entry loads its default settings into the properties.
            CurrentCNWFolder = g2sConfigData.Count - 1;
        }

        /// <summary>
        /// Drops the selected folder from the list, unless it is watched or a transfer runs on it.
        /// </summary>
        public void RemoveCNWFolder(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection is read once, since RemoveAt below can change what the list reports as
            // selected.
            int index = CurrentCNWFolder;
            if (index < 0 || index >= g2sConfigData.Count)
            {
                return;
            }
            // Only a folder whose Watcherpid is exactly "0" and whose Operation is READY may be
            // dropped; DataTransfer applies the same check.
            if (!g2sConfigData[index].Watcherpid.Equals("0") || g2sConfigData[index].Operation != OperationStatus.READY)
            {
                MessageBox.Show(Resources.CannotProcessManualDataTransferMsg, Resources.InfoMsg);
                return;
            }

            // Removal works on the model's shared list, and the folder list file is saved at once.
            g2sConfigData.RemoveAt(index);
            g2sCM.SaveCNWFolderFile();
            if (g2sConfigData.Count > 0)
            {
                // The entry that moved into the removed place is selected, or the new last one:
                // removing index 2 of three entries selects 1, removing index 0 selects 0, the
                // former second entry.
                CurrentCNWFolder = Math.Min(index, g2sConfigData.Count - 1);
            }
        }

        #region Transfers, watcher and Google Drive

        /// <summary>
        /// Marks an item as a Drive folder in every listing and query below and in the folders
        /// created on Drive.
        /// </summary>
        private const string googleFolderMIMEType = "application/vnd.google-apps.folder";

        /// <summary>
        /// Starts a manual transfer of the selected folder: in this process for a Drive folder,
        /// else through gbftp.exe, which registers itself with the pipe server.
        /// </summary>
        public void DataTransfer(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter names the transfer; any text other than SyncUpload,
            // MirrorUpload and MirrorDownload counts as a sync download.
            string transfer = e.Parameter.ToString();
            // Index and config are captured now, so the background thread works on this folder
            // even if the selection changes meanwhile.
            int index = CurrentCNWFolder;
            g2sConfig config = g2sConfigData[index];
            if (!config.Watcherpid.Equals("0") || config.Operation != OperationStatus.READY)
            {
                MessageBox.Show(Resources.CannotProcessManualDataTransferMsg, Resources.InfoMsg);
                return;
            }

            // SyncUpload gives upload only, MirrorUpload upload and mirror, MirrorDownload mirror
            // only, anything else neither.
            bool upload = transfer.Equals("SyncUpload") || transfer.Equals("MirrorUpload");
            bool mirror = transfer.Equals("MirrorUpload") || transfer.Equals("MirrorDownload");
            // The stored protocol name is compared with the name held under the GOOGLE key.
            if (config.Protocol.Equals(g2sCM.ProtocolStringValue[(int)g2sServerProtocolTypes.AsEnum.GOOGLE]))
            {
                // The direction is passed on as the resource text, which GoogleDriveTransfer
                // compares to pick direction and mirror again.
                string action = upload ? (mirror ? Resources.LocalRemoteMirror : Resources.LocalRemoteSync)
                                       : (mirror ? Resources.RemoteLocalMirror : Resources.RemoteLocalSync);
                // Authorisation and transfer involve blocking network calls, so they run on their
                // own thread and report through a balloon.
                new Thread(() =>
                {
                    // After a restart the account is authorised again from its stored token.
                    bool done = (gdM.gDriveObject.ContainsKey(config.Ldir) || register(config.Username, config.Password, config.Ldir))
                                && GoogleDriveTransfer(config.Ldir, action, index);
                    // The balloon shows an error whether registration or the transfer failed;
                    // details go to the trace through GoogleDriveTransfer.
                    MainWindow.main.createCustomBalloon(config.Ldir, done ? Resources.CompletedMsg : Resources.ErrorMsg);
                }).Start();
            }
            else
            {
                // gbftp.exe receives the folder's put or get file after -f, -mir for a mirror, and
                // the escaped folder path after -path, each path in quotes.
                Utility.kickProcess(g2sGlobals.executablePath + "gbftp.exe",
                    " -f \"" + Utility.getFilePath(config.Ldir, upload ? "put" : "get") + "\"" + (mirror ? " -mir" : "") + " -path \"" + g2sScheduleViewModel.escapeArgument(config.Ldir) + "\"");
            }
        }

        /// <summary>
        /// Starts the folder watcher. A watcher already recorded is ended first when restart is
        /// true, and left running, with nothing started, when it is false.
        /// </summary>
        public void startWatch(int cnwIndex, bool restart, bool notify)
        {
            // cnwIndex must index an existing entry of the folder list.
            g2sConfig config = g2sConfigData[cnwIndex];
            // "0" and "-1" both mean no watcher is recorded; any other value is taken as the PID
            // of a running watcher.
            if (!config.Watcherpid.Equals("0") && !config.Watcherpid.Equals("-1"))
            {
                if (!restart)
                {
                    return;
                }
                // TASKKILL /F /T ends the old watcher and its child processes by force before the
                // new one starts.
                Utility.kickProcess("TASKKILL.EXE", "/F /PID " + config.Watcherpid + " /T");
            }

            // The watcher gets the quoted, escaped folder path; the PID returned by kickProcess is
            // kept as text in the folder's settings.
            int pid = Utility.kickProcess(g2sGlobals.executablePath + "LanremexCNW.exe", "\"" + g2sScheduleViewModel.escapeArgument(config.Ldir) + "\"");
            config.Watcherpid = pid.ToString();
            // The bound property mirrors only the selected folder, so it is updated only when the
            // watcher was started for that folder.
            if (CurrentCNWFolder == cnwIndex)
            {
                WatcherPID = pid;
            }
            // The new PID is written to the folder list file, so other readers of the file see the
            // watcher.
            g2sCM.SaveCNWFolderFile();

            if (notify)
            {
                MainWindow.main.createCustomBalloon(config.Ldir, Resources.InitializeCNWDataMsg);
            }
        }

        public void StartCNW(object sender, ExecutedRoutedEventArgs e)
        {
            // restart is false, so a watcher already recorded is left running and no balloon is
            // shown, since startWatch returns before its notification.
            startWatch(CurrentCNWFolder, false, true);
        }

        public void StopCNW(object sender, ExecutedRoutedEventArgs e)
        {
            // A process is ended only for a PID that parses as a positive number; "0", "-1" or
            // other text skip TASKKILL, but the record is reset to "0" in every case.
            g2sConfig config = g2sConfigData[CurrentCNWFolder];
            int watcherPid;
            if (int.TryParse(config.Watcherpid, out watcherPid) && watcherPid > 0)
            {
                Utility.kickProcess("TASKKILL.EXE", "/F /PID " + watcherPid + " /T");
            }
            config.Watcherpid = "0";
            WatcherPID = 0;
            g2sCM.SaveCNWFolderFile();
        }

        /// <summary>
        /// The token file's key: the folder with ":\", "\\", "\", " " and ":" mangled as MainWindow
        /// and the pipe server look the file up.
        /// </summary>
        private static string tokenKey(string cnwFolder)
        {
            // The order of the replacements matters: "C:\My Data\docs" becomes "C_My_Data_docs",
            // because ":\" is replaced before ":" and "\" alone; a UNC path "\\server\share" loses
            // its leading double backslash and becomes "server_share".
            return cnwFolder.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_");
        }

        /// <summary>
        /// Authorises the folder's Google account and keeps its Drive service in gdM; false on any
        /// failure.
        /// </summary>
        public bool register(string clientId, string clientSecret, string cnwFolder)
        {
            try
            {
                // No authorisation is tried when Utility.isAlive reports the Drive endpoint down.
                if (!Utility.isAlive(g2sGlobals.gbDriveURI))
                {
                    return false;
                }

                GDrive gDrive = new GDrive();
                // Each folder gets its own token in the file store under
                // %APPDATA%\Google.Apis.Auth, keyed by tokenKey; .Result blocks until the broker
                // has a credential, which without a stored token means the user's consent.
                gDrive.credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = clientId, ClientSecret = clientSecret },
                    new[] { DriveService.Scope.Drive },
                    tokenKey(cnwFolder),
                    CancellationToken.None,
                    new FileDataStore(Environment.GetEnvironmentVariable("APPDATA") + "\\Google.Apis.Auth", true)).Result;
                gDrive.service = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = gDrive.credential,
                    ApplicationName = "g2sSysTrayApp"
                });
                // Reading the account details makes a first real call, so a credential that does
                // not work fails here, inside the try, before anything is stored.
                gDrive.userDetails = gDrive.service.About.Get().Execute();
                // The indexer replaces any earlier service kept for the folder.
                gdM.gDriveObject[cnwFolder] = gDrive;
                return true;
            }
            catch (Exception)
            {
                // Every failure, including an exception wrapped by .Result, becomes false; nothing
                // is kept in gdM then.
                return false;
            }
        }

        /// <summary>
        /// Shows the account's Drive folders to choose the remote folder from.
        /// </summary>
        public bool buildGDTD(string clientId, string clientSecret, string cnwFolder)
        {
            // A stored service is reused; the account is authorised again only when the folder has
            // no entry or its service is null.
            if (!gdM.gDriveObject.ContainsKey(cnwFolder) || gdM.gDriveObject[cnwFolder].service == null)
            {
                if (!register(clientId, clientSecret, cnwFolder))
                {
                    return false;
                }
            }
            DriveService service = gdM.gDriveObject[cnwFolder].service;

            TreeView tv = new TreeView();
            // "root" is the Drive alias for My Drive; "sharedWithMe" is not a real id but a marker
            // that driveFolderNode turns into its own query.
            tv.Items.Add(driveFolderNode(service, "My Drive", "root", cnwFolder));
            tv.Items.Add(driveFolderNode(service, Resources.SharedWithMeLbl, "sharedWithMe", cnwFolder));
            // The dialog is modal and gets this view model and gdM; true is returned once it
            // closes, whatever was chosen in it.
            new GDriveFolderBrowser(this, gdM, tv).ShowDialog();
            return true;
        }

        /// <summary>
        /// A tree node for a Drive folder (Tag = its id) whose subfolders are listed when it is
        /// first expanded; the "sharedWithMe" node lists the folders shared with the user.
        /// </summary>
        private TreeViewItem driveFolderNode(DriveService service, string title, string id, string cnwFolder)
        {
            TreeViewItem node = new TreeViewItem { Header = title, Tag = id };
            // Captured by the handler, so each node lists its subfolders at most once.
            bool listed = false;
            // The placeholder gives the node an expander before its children are known; the first
            // expansion replaces it.
            node.Items.Add("...");
            // Expanded bubbles up the tree, so expanding a child also reaches its parents'
            // handlers; the listed flag makes those return at once.
            node.Expanded += (sender, e) =>
            {
                if (listed)
                {
                    return;
                }
                listed = true;
                node.Items.Clear();
                try
                {
                    FilesResource.ListRequest request = service.Files.List();
                    // For id "abc" the query is "'abc' in parents and trashed = false and mimeType
                    // = '...folder'"; for the shared node it starts with "sharedWithMe" instead of
                    // the parent clause.
                    request.Q = (id.Equals("sharedWithMe") ? "sharedWithMe" : "'" + id + "' in parents")
                                + " and trashed = false and mimeType = '" + googleFolderMIMEType + "'";
                    foreach (DriveFile folder in request.Execute().Items)
                    {
                        node.Items.Add(driveFolderNode(service, folder.Title, folder.Id, cnwFolder));
                    }
                }
                catch (Exception ex)
                {
                    // A failed listing is traced and leaves the node empty; as listed is already
                    // true, it is not tried again on the next expansion.
                    Utility.TraceMessage(ex.Message, cnwFolder);
                }
            };
            return node;
        }

        /// <summary>
        /// A folder's filters: file name and folder name patterns as regexes.
        /// </summary>
        private class TransferFilters
        {
            /// <summary>
            /// Regex patterns built by Utility.tokenizeIgnoreList from the '|' separated filter
            /// texts.
            /// </summary>
            public string[] files;
            public string[] folders;

            public bool ignores(string name, bool isFolder)
            {
                // A name is ignored when any pattern of its kind matches it; Regex.IsMatch
                // searches the whole name, and an empty array ignores nothing.
                return (isFolder ? folders : files).Any(pattern => Regex.IsMatch(name, pattern));
            }
        }

        /// <summary>
        /// Transfers the folder, or an item below it, between its Ldir and its Drive folder (Dir);
        /// action is one of the four transfer resources or "EventFileList". False on failure.
        /// </summary>
        public bool GoogleDriveTransfer(string path, string action, int cnwIndex)
        {
            // cnwIndex must index an existing folder; the transfer works on that entry's settings
            // directly.
            g2sConfig config = g2sConfigData[cnwIndex];
            try
            {
                if (!Utility.isAlive(g2sGlobals.gbDriveURI))
                {
                    return false;
                }
                // The folder's service must already be in gdM; DataTransfer registers it first,
                // and a missing entry throws and ends in the catch with false.
                DriveService service = gdM.gDriveObject[config.Ldir].service;
                // The filters are built once for the whole transfer and passed down through every
                // call.
                TransferFilters filters = new TransferFilters
                {
                    files = Utility.tokenizeIgnoreList((config.Ignore ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)),
                    folders = Utility.tokenizeIgnoreList((config.Ignore_dir ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                };
                // Every upload, download and delete appends a line to this file.
                string history = Utility.getFilePath(config.Ldir, "history");

                if (action.Equals("EventFileList"))
                {
                    // Operation leaves READY for the transfer, which makes DataTransfer and
                    // RemoveCNWFolder refuse this folder; the finally block restores READY.
                    config.Operation = 5;
                    string eFileList = Utility.getFilePath(config.Ldir, "eFileList");
                    if (File.Exists(eFileList))
                    {
                        // Each non-blank line is a path to upload without mirroring; the file is
                        // read with Encoding.Default, as appendHistory writes its own file.
                        foreach (string item in File.ReadAllLines(eFileList, Encoding.Default).Where(l => !l.Equals("")))
                        {
                            transferItem(service, config, item, true, false, filters, history);
                        }
                        // The list is emptied only after every line went through, so a failure
                        // leaves it for a later run.
                        File.WriteAllText(eFileList, "", Encoding.Default);
                    }
                }
                else
                {
                    bool upload = action.Equals(Resources.LocalRemoteSync) || action.Equals(Resources.LocalRemoteMirror);
                    bool mirror = action.Equals(Resources.LocalRemoteMirror) || action.Equals(Resources.RemoteLocalMirror);
                    // Sync upload sets 1, sync download 2, mirror upload 3, mirror download 4.
                    config.Operation = upload ? (mirror ? 3 : 1) : (mirror ? 4 : 2);
                    // path may be the folder itself or any item below it; transferItem tells the
                    // two apart.
                    transferItem(service, config, path, upload, mirror, filters, history);
                }

                // The file is created if missing and its write time set to now; the constructor
                // and the finally block read that time as the last sync.
                string cFileList = Utility.getFilePath(config.Ldir, "cFileList");
                if (!File.Exists(cFileList))
                {
                    File.Create(cFileList).Close();
                }
                File.SetLastWriteTime(cFileList, DateTime.Now);
                return true;
            }
            catch (Exception ex)
            {
                Utility.TraceMessage(ex.Message, config.Ldir);
                return false;
            }
            finally
            {
                // Runs on success, failure and the early return alike, so the folder never stays
                // blocked after a transfer.
                config.Operation = OperationStatus.READY;
                // After a failure the text still shows the time of the last successful transfer,
                // or "Not Synched" when the file does not exist.
                config.LastSyncTime = File.Exists(Utility.getFilePath(config.Ldir, "cFileList")) ? Resources.LastSyncedMsg + File.GetLastWriteTime(Utility.getFilePath(config.Ldir, "cFileList")).ToString() : "Not Synched";
                // The bound text mirrors only the selected folder, so it is refreshed only when
                // this transfer was for that folder.
                if (CurrentCNWFolder == cnwIndex)
                {
                    LastSyncTime = config.LastSyncTime;
                }
            }
        }

        /// <summary>
        /// Transfers one local path (the folder itself, a folder or a file below it) with its
        /// counterpart on Drive; an item gone on the source side is deleted on the other.
        /// </summary>
        private void transferItem(DriveService service, g2sConfig config, string localPath, bool upload, bool mirror, TransferFilters filters, string history)
        {
            // Trailing separators are trimmed, so "C:\Data\" and "C:\Data" both count as the
            // folder itself.
            string localFolder = localPath.TrimEnd(Path.DirectorySeparatorChar);
            if (localFolder.Equals(config.Ldir.TrimEnd(Path.DirectorySeparatorChar)))
            {
                // For the folder itself, upload creates the remote folders that are missing while
                // download takes the ids as they stand.
                syncFolder(service, localFolder, remoteFolderId(service, config, localFolder, upload), upload, mirror, filters, history);
                return;
            }

            // On download a missing remote parent gives null instead of being created, and nothing
            // is transferred.
            string parentId = remoteFolderId(service, config, Path.GetDirectoryName(localFolder), upload);
            string name = Path.GetFileName(localFolder);
            // Items are matched by title; among several with the same title the first one listed
            // is used.
            DriveFile remote = parentId == null ? null : remoteItems(service, parentId).FirstOrDefault(f => f.Title.Equals(name));
            // A path that exists neither locally as a folder nor on Drive as a folder counts as a
            // file.
            bool isFolder = Directory.Exists(localFolder) || (remote != null && remote.MimeType.Equals(googleFolderMIMEType));
            if (filters.ignores(name, isFolder))
            {
                return;
            }

            if (isFolder)
            {
                // On upload a folder that is gone locally but found on Drive is deleted there;
                // deleteRemote does nothing when remote is null.
                if (upload && !Directory.Exists(localFolder))
                {
                    deleteRemote(service, remote, localFolder, history);
                }
                else if (upload || remote != null)
                {
                    // An upload creates the missing Drive folder; a download needs an existing
                    // one, otherwise nothing happens.
                    syncFolder(service, localFolder, remote != null ? remote.Id : createRemoteFolder(service, parentId, name).Id, upload, mirror, filters, history);
                }
            }
            else if (upload)
            {
                // On upload an existing file is sent; a file gone locally is deleted on Drive when
                // it is there.
                if (File.Exists(localFolder))
                    uploadFile(service, localFolder, parentId, remote, history);
                else if (remote != null)
                    deleteRemote(service, remote, localFolder, history);
            }
            else if (remote != null)
            {
                // A download writes only files Drive has; a local file without a Drive counterpart
                // is kept.
                downloadFile(service, remote, localFolder, history);
            }
        }

        /// <summary>
        /// Syncs a local folder with a Drive folder in the given direction, its subfolders too;
        /// a mirror then deletes on the target side what the source side lacks.
        /// </summary>
        private void syncFolder(DriveService service, string localFolder, string remoteId, bool upload, bool mirror, TransferFilters filters, string history)
        {
            // One listing serves the matching, the recursion and the mirror cleanup of this folder
            // level.
            List<DriveFile> remote = remoteItems(service, remoteId);
            if (upload)
            {
                // Each file is matched only with a Drive item of the same title that is not a
                // folder, so a same-titled folder gets a separate new file.
                foreach (string file in Directory.GetFiles(localFolder).Where(f => !filters.ignores(Path.GetFileName(f), false)))
                {
                    uploadFile(service, file, remoteId, remote.FirstOrDefault(r => r.Title.Equals(Path.GetFileName(file)) && !r.MimeType.Equals(googleFolderMIMEType)), history);
                }
                foreach (string folder in Directory.GetDirectories(localFolder).Where(d => !filters.ignores(Path.GetFileName(d), true)))
                {
                    // A same-titled Drive folder is reused, otherwise one is created, and the
                    // subfolder is synced into it.
                    DriveFile remoteFolder = remote.FirstOrDefault(r => r.Title.Equals(Path.GetFileName(folder)) && r.MimeType.Equals(googleFolderMIMEType))
                                             ?? createRemoteFolder(service, remoteId, Path.GetFileName(folder));
                    syncFolder(service, folder, remoteFolder.Id, true, mirror, filters, history);
                }
                // The cleanup removes items of the listing that are not ignored and have no local
                // counterpart of the same kind: a Drive file "a.txt" is deleted when "a.txt"
                // exists locally only as a folder.
                if (mirror)
                {
                    foreach (DriveFile item in remote)
                    {
                        bool isFolder = item.MimeType.Equals(googleFolderMIMEType);
                        string local = Path.Combine(localFolder, item.Title);
                        if (!filters.ignores(item.Title, isFolder) && !(isFolder ? Directory.Exists(local) : File.Exists(local)))
                        {
                            deleteRemote(service, item, local, history);
                        }
                    }
                }
            }
            else
            {
                // Makes sure the target exists before any file is written into it; an existing
                // folder is left as it is.
                Directory.CreateDirectory(localFolder);
                // Ignored names are skipped by the rule for their kind; subfolders are synced by
                // recursion before the cleanup of this level runs.
                foreach (DriveFile item in remote.Where(r => !filters.ignores(r.Title, r.MimeType.Equals(googleFolderMIMEType))))
                {
                    string local = Path.Combine(localFolder, item.Title);
                    if (item.MimeType.Equals(googleFolderMIMEType))
                        syncFolder(service, local, item.Id, false, mirror, filters, history);
                    else
                        downloadFile(service, item, local, history);
                }
                // Local files without a same-titled Drive file and folders without a same-titled
                // Drive folder are deleted, folders with all their content; ignored names are
                // kept.
                if (mirror)
                {
                    foreach (string file in Directory.GetFiles(localFolder).Where(f => !filters.ignores(Path.GetFileName(f), false)
                             && !remote.Any(r => r.Title.Equals(Path.GetFileName(f)) && !r.MimeType.Equals(googleFolderMIMEType))))
                    {
                        File.Delete(file);
                        appendHistory(history, "Delete", file);
                    }
                    foreach (string folder in Directory.GetDirectories(localFolder).Where(d => !filters.ignores(Path.GetFileName(d), true)
                             && !remote.Any(r => r.Title.Equals(Path.GetFileName(d)) && r.MimeType.Equals(googleFolderMIMEType))))
                    {
                        Directory.Delete(folder, true);
                        appendHistory(history, "Delete", folder);
                    }
                }
            }
        }

        /// <summary>
        /// The Drive id of a local folder: the folder's Dir (the Drive root when none is chosen)
        /// walked by title along the path below Ldir. Missing folders are created when create is
        /// true, else null is returned.
        /// </summary>
        private string remoteFolderId(DriveService service, g2sConfig config, string localFolder, bool create)
        {
            // An empty or "/" Dir means the Drive root, addressed through its alias "root".
            string id = config.Dir.Equals("") || config.Dir.Equals("/") ? "root" : config.Dir;
            // Only the length of Ldir is cut off, so localFolder must lie under Ldir: Ldir
            // "C:\Data" and "C:\Data\a\b" give "\a\b", walked as "a" then "b"; Math.Min gives ""
            // for a shorter path.
            string relative = localFolder.Substring(Math.Min(config.Ldir.Length, localFolder.Length));
            foreach (string title in relative.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each level costs one listing request; the first folder of the matching title is
                // taken.
                DriveFile folder = remoteItems(service, id).FirstOrDefault(f => f.Title.Equals(title) && f.MimeType.Equals(googleFolderMIMEType));
                if (folder == null && !create)
                {
                    return null;
                }
                // Creation happens only when create is true, since a null folder with create false
                // has already returned.
                id = (folder ?? createRemoteFolder(service, id, title)).Id;
            }
            return id;
        }

        /// <summary>
        /// The items in a Drive folder, leaving out Google's own documents, which have no file to
        /// transfer.
        /// </summary>
        private static List<DriveFile> remoteItems(DriveService service, string folderId)
        {
            FilesResource.ListRequest request = service.Files.List();
            // Lists the direct children of the folder that are not in the trash.
            request.Q = "'" + folderId + "' in parents and trashed = false";
            // Google documents are left out, so they are neither downloaded nor deleted by a
            // mirror upload.
            return request.Execute().Items
                .Where(f => f.MimeType.Equals(googleFolderMIMEType) || !f.MimeType.StartsWith("application/vnd.google-apps."))
                .ToList();
        }

        private static DriveFile createRemoteFolder(DriveService service, string parentId, string title)
        {
            // The new folder gets one parent and the folder MIME type; the item returned by Insert
            // carries its Drive id.
            DriveFile folder = new DriveFile();
            folder.Title = title;
            folder.MimeType = googleFolderMIMEType;
            folder.Parents = new List<ParentReference>() { new ParentReference() { Id = parentId } };
            return service.Files.Insert(folder).Execute();
        }

        /// <summary>
        /// Inserts the file when Drive has no item of its title, updates it when the local copy
        /// was written after the Drive one.
        /// </summary>
        private static void uploadFile(DriveService service, string file, string parentId, DriveFile remote, string history)
        {
            // A file is sent only when Drive lacks it, has no modified date, or has an older one:
            // a local write at 10:05 against a Drive time of 10:00 uploads, equal times skip.
            if (remote != null && remote.ModifiedDate.HasValue && File.GetLastWriteTime(file) <= remote.ModifiedDate.Value)
            {
                return;
            }

            // The body carries only the title, so an update leaves the Drive item's parents as
            // they are.
            DriveFile body = new DriveFile();
            body.Title = Path.GetFileName(file);
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                IUploadProgress progress;
                if (remote == null)
                {
                    body.Parents = new List<ParentReference>() { new ParentReference() { Id = parentId } };
                    // New files go into parentId; every upload is sent as
                    // application/octet-stream.
                    progress = service.Files.Insert(body, stream, "application/octet-stream").Upload();
                }
                else
                {
                    progress = service.Files.Update(body, remote.Id, stream, "application/octet-stream").Upload();
                }
                if (progress.Exception != null)
                {
                    // Rethrowing the upload's exception hands the failure to GoogleDriveTransfer's
                    // catch and skips the history line.
                    throw progress.Exception;
                }
            }
            // Only transfers that completed are written to the history.
            appendHistory(history, "Upload", file);
        }

        /// <summary>
        /// Writes the Drive file when there is no local copy or the Drive one is newer, and gives
        /// the local copy the Drive one's time.
        /// </summary>
        private static void downloadFile(DriveService service, DriveFile remote, string file, string history)
        {
            // Skips the download when a local copy exists and is not older than the Drive one.
            if (File.Exists(file) && remote.ModifiedDate.HasValue && remote.ModifiedDate.Value <= File.GetLastWriteTime(file))
            {
                return;
            }

            // FileMode.Create truncates an existing local file before the Drive content is
            // written.
            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                service.Files.Get(remote.Id).Download(stream);
            }
            if (remote.ModifiedDate.HasValue)
            {
                // The local write time is set to the Drive time, so the next comparison finds them
                // equal and the file is not sent back in an upload.
                File.SetLastWriteTime(file, remote.ModifiedDate.Value);
            }
            appendHistory(history, "Download", file);
        }

        private static void deleteRemote(DriveService service, DriveFile remote, string localPath, string history)
        {
            // A null item, as passed by transferItem when nothing was found on Drive, deletes
            // nothing and writes no history.
            if (remote != null)
            {
                service.Files.Delete(remote.Id).Execute();
                appendHistory(history, "Delete", localPath);
            }
        }

        /// <summary>
        /// One history line: seconds since 1970 (UTC), the event and the local path.
        /// </summary>
        private static void appendHistory(string history, string eventName, string localPath)
        {
            // A line reads "<seconds>|Upload|C:\Data\a.txt": seconds since the Unix epoch in UTC,
            // the event and the local path; Encoding.Default is used for the file.
            long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            File.AppendAllText(history, seconds + "|" + eventName + "|" + localPath + Environment.NewLine, Encoding.Default);
        }

        #endregion

        #region Cloud storage instances, users and LDAP

        /// <summary>
        /// Backing fields of the popup flags and the two user lists below; each setter raises
        /// PropertyChanged with the property's name.
        /// </summary>
        private bool _IsGCSUserPopupOpen;
        private bool _IsGCSInstancePopupOpen;
        private bool _IsChLDAPPwdPopupOpen;
        private ObservableCollection<string> _GCSUsers;
        private ObservableCollection<string> _GCSCandidates;

        /// <summary>
        /// The instance's users as the broker listed them at sign-in; null until then.
        /// </summary>
        private List<string> loadedGCSUsers;

        public bool IsGCSUserPopupOpen
        {
            get { return _IsGCSUserPopupOpen; }
            set { _IsGCSUserPopupOpen = value; OnPropertyChanged("IsGCSUserPopupOpen"); }
        }

        public bool IsGCSInstancePopupOpen
        {
            get { return _IsGCSInstancePopupOpen; }
            set { _IsGCSInstancePopupOpen = value; OnPropertyChanged("IsGCSInstancePopupOpen"); }
        }

        public bool IsChLDAPPwdPopupOpen
        {
            get { return _IsChLDAPPwdPopupOpen; }
            set { _IsChLDAPPwdPopupOpen = value; OnPropertyChanged("IsChLDAPPwdPopupOpen"); }
        }

        /// <summary>
        /// The instance's users, with the changes not yet sent.
        /// </summary>
        public ObservableCollection<string> GCSUsers
        {
            get { return _GCSUsers; }
            set { _GCSUsers = value; OnPropertyChanged("GCSUsers"); }
        }

        /// <summary>
        /// Names that may be moved to the users.
        /// </summary>
        public ObservableCollection<string> GCSCandidates
        {
            get { return _GCSCandidates; }
            set { _GCSCandidates = value; OnPropertyChanged("GCSCandidates"); }
        }

        /// <summary>
        /// The registered instances: those of the key file.
        /// </summary>
        public List<string> InstanceList
        {
            // A new list is built on each read, so OpenGCSInstancePopup raises PropertyChanged for
            // it to make bindings read it again.
            get { return gcsM.keyFileData.Keys.ToList(); }
        }

        /// <summary>
        /// The instance's IP address from the broker, or a text containing ErrorMsg.
        /// </summary>
        public string getNewIP(string instanceName)
        {
            // The broker's answer is returned as it stands only when it parses as an IP address;
            // any other answer comes back prefixed with ErrorMsg, which callers test with
            // Contains.
            string answer = gcsM.brokerRequest("ip", "instance", instanceName);
            System.Net.IPAddress ip;
            if (System.Net.IPAddress.TryParse(answer, out ip))
            {
                return answer;
            }
            return Resources.ErrorMsg + " " + answer;
        }

        /// <summary>
        /// Whether InstanceName is in the key file; a balloon asks to register it when not.
        /// </summary>
        private bool isRegisteredInstance()
        {
            // InstanceName is checked for null before the key file lookup; a name missing from the
            // key file also triggers the registration balloon.
            if (InstanceName == null || !gcsM.keyFileData.ContainsKey(InstanceName))
            {
                MainWindow.main.createCustomBalloon(Resources.RegisterProductMsg, Resources.InfoMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The registered instance named by InstanceName whose administrator password is the one
        /// given; null, with a balloon, otherwise.
        /// </summary>
        private GCS authenticatedInstance(string password)
        {
            if (!isRegisteredInstance())
            {
                return null;
            }
            GCS gcs = gcsM.keyFileData[InstanceName];
            // The password is compared exactly with the one kept in the key file for the instance.
            if (!password.Equals(gcs.Password))
            {
                MainWindow.main.createCustomBalloon(Resources.InvalidRequestMsg, InstanceName);
                return null;
            }
            return gcs;
        }

        public void OpenGCSAddRemoveUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup opens only for an instance found in the key file.
            if (isRegisteredInstance())
            {
                IsGCSUserPopupOpen = true;
            }
        }

        public void AuthenticateGCSUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            // Signing in takes the password typed into the user popup.
            GCS gcs = authenticatedInstance(MainWindow.main.GCSUserPopupPassword.Password);
            if (gcs == null)
            {
                return;
            }
            string answer = gcsM.brokerRequest("users", "instance", InstanceName, "key", gcs.Key);
            // The broker's answer is split into lines, blank ones dropped; both the baseline and
            // the editable list start from the same names.
            loadedGCSUsers = answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            GCSUsers = new ObservableCollection<string>(loadedGCSUsers);
        }

        public void CloseGCSUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            IsGCSUserPopupOpen = false;
            MainWindow.main.GCSUserPopupPassword.Clear();
            // Closing discards the baseline and the listed users, so changes can only be sent
            // after signing in again; the candidates are kept.
            loadedGCSUsers = null;
            GCSUsers.Clear();
        }

        public void GCSUserToLeft(object sender, ExecutedRoutedEventArgs e)
        {
            string user = e.Parameter as string;
            // A name moves only if it was in the source list, so a repeated command cannot put it
            // in both lists.
            if (GCSUsers.Remove(user))
            {
                GCSCandidates.Add(user);
            }
        }

        public void GCSUserToRight(object sender, ExecutedRoutedEventArgs e)
        {
            string user = e.Parameter as string;
            if (GCSCandidates.Remove(user))
            {
                GCSUsers.Add(user);
            }
        }

        public void AddRemoveGCSCandidates(object sender, ExecutedRoutedEventArgs e)
        {
            // Adds a name that is not yet a candidate and removes one that is; an empty name only
            // shows a message.
            string candidate = e.Parameter as string;
            if (string.IsNullOrEmpty(candidate))
            {
                MessageBox.Show(Resources.EmptyValueMsg, Resources.InfoMsg);
            }
            else if (!GCSCandidates.Remove(candidate))
            {
                GCSCandidates.Add(candidate);
            }
        }

        /// <summary>
        /// Sends the users added and removed since sign-in.
        /// </summary>
        public void GCSUserAddUserToDb(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a sign-in there is no baseline to compare with, so nothing is sent.
            if (loadedGCSUsers == null)
            {
                MainWindow.main.createCustomBalloon(Resources.InvalidRequestMsg, InstanceName ?? "");
                return;
            }
            // The request carries only the differences: with {a, b} loaded and {b, c} listed now,
            // add is "c" and remove is "a"; no change sends two empty texts.
            string answer = gcsM.brokerRequest("users", "instance", InstanceName, "key", gcsM.keyFileData[InstanceName].Key,
                "add", string.Join(",", GCSUsers.Except(loadedGCSUsers)),
                "remove", string.Join(",", loadedGCSUsers.Except(GCSUsers)));
            if (answer.Equals("OK"))
            {
                // After an "OK" the sent state becomes the new baseline, so the same changes are
                // not sent twice.
                loadedGCSUsers = GCSUsers.ToList();
                MainWindow.main.createCustomBalloon(InstanceName, Resources.CompletedMsg);
            }
            else
            {
                MainWindow.main.createCustomBalloon(Resources.InvalidRequestMsg, InstanceName);
            }
        }

        public void OpenGCSInstancePopup(object sender, ExecutedRoutedEventArgs e)
        {
            // Makes the popup's list read the registered instances again before it opens.
            OnPropertyChanged("InstanceList");
            IsGCSInstancePopupOpen = true;
        }

        public void CloseGCSInstancePopup(object sender, ExecutedRoutedEventArgs e)
        {
            IsGCSInstancePopupOpen = false;
            MainWindow.main.GCSInstancePopupPassword.Clear();
        }

        /// <summary>
        /// Starts the instance, then keeps its new IP address in the selected folder's settings.
        /// </summary>
        public void GCSSInstance(object sender, ExecutedRoutedEventArgs e)
        {
            GCS gcs = authenticatedInstance(MainWindow.main.GCSInstancePopupPassword.Password);
            if (gcs == null)
            {
                return;
            }
            // The start is taken as accepted only when the broker answers exactly "OK".
            if (!gcsM.brokerRequest("start", "instance", InstanceName, "key", gcs.Key).Equals("OK"))
            {
                MainWindow.main.createCustomBalloon(Resources.InvalidRequestMsg, InstanceName);
                return;
            }
            MainWindow.main.createCustomBalloon(Resources.CreatingInstanceMsg, InstanceName);
            // The popup is closed and its password box cleared before the new address is fetched.
            CloseGCSInstancePopup(sender, e);

            // The instance and the folder are captured now, so the thread updates the folder that
            // was selected at the start even if the selection changes meanwhile.
            string instance = InstanceName;
            int index = CurrentCNWFolder;
            new Thread(() =>
            {
                string newIP = getNewIP(instance);
                // The address is kept only when it parses as one and differs from the stored Ip.
                if (!newIP.Contains(Resources.ErrorMsg) && !newIP.Equals(g2sConfigData[index].Ip))
                {
                    g2sConfigData[index].Ip = newIP;
                    if (CurrentCNWFolder == index)
                    {
                        // The bound property is updated only if the folder is still selected.
                        IPAddress = newIP;
                    }
                    // Writes the folder's settings through CreateConfig, the same call
                    // AddCNWFolder makes for a new entry.
                    g2sCM.CreateConfig(index);
                }
            }).Start();
        }

        public void ShowChLDAPPwdPopup(object sender, ExecutedRoutedEventArgs e)
        {
            IsChLDAPPwdPopupOpen = true;
        }

        /// <summary>
        /// Changes the user's LDAP password on the instance.
        /// </summary>
        public void ChangeLDAPPwd(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is sent when the new password is empty or differs from its confirmation.
            string newPassword = MainWindow.main.newLDAPPwd.Password;
            if (newPassword.Equals(""))
            {
                MessageBox.Show(Resources.EmptyValueMsg, Resources.InfoMsg);
                return;
            }
            if (!newPassword.Equals(MainWindow.main.confirmLDAPPwd.Password))
            {
                MessageBox.Show(Resources.InvalidRequestMsg, Resources.InfoMsg);
                return;
            }

            // Uses the selected folder's user name and the old password typed into the popup.
            string answer = gcsM.brokerRequest("ldappwd", "instance", InstanceName, "user", UserName,
                "old", MainWindow.main.oldLDAPPwd.Password, "new", newPassword);
            MessageBox.Show(answer.Equals("OK") ? Resources.CompletedMsg : Resources.ErrorMsg, Resources.InfoMsg);

            // All three boxes are cleared and the popup closed whatever the broker answered, after
            // the message was acknowledged.
            MainWindow.main.oldLDAPPwd.Clear();
            MainWindow.main.newLDAPPwd.Clear();
            MainWindow.main.confirmLDAPPwd.Clear();
            IsChLDAPPwdPopupOpen = false;
        }

        #endregion

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied first, so a subscriber removed between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
