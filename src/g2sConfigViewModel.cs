using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using g2sSysTrayApp.Properties;

namespace g2sSysTrayApp
{
    /// <summary>
    /// The main window's view model: the watched folders, the settings of the selected one, and
    /// the commands that act on them. The selected folder's values are copied into the properties
    /// here when it is chosen and written back by SaveView.
    /// </summary>
    public class g2sConfigViewModel : INotifyPropertyChanged
    {
        private readonly g2sConfigModel g2sCM;
        private readonly GCSModel gcsM;
        private readonly GDriveModel gdM;

        /// <summary>
        /// True while a folder is copied into the properties, so that its values are not taken for
        /// the user's edits.
        /// </summary>
        private bool loading;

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

        public g2sConfigViewModel(g2sConfigModel g2sCM, GCSModel gcsM, GDriveModel gdM)
        {
            this.g2sCM = g2sCM;
            this.gcsM = gcsM;
            this.gdM = gdM;

            isConfigUpdated = new List<int>();
            FileFilters = new ObservableCollection<string>();
            FolderFilters = new ObservableCollection<string>();

            // The created-file list is written at every sync, so its write time is the last sync.
            nonSynchedCNWFolder = string.Join(Environment.NewLine, g2sConfigData
                .Where(c => !File.Exists(Utility.getFilePath(c.Ldir, "cFileList"))
                         || File.GetLastWriteTime(Utility.getFilePath(c.Ldir, "cFileList")) < DateTime.Now.AddHours(-24))
                .Select(c => c.Ldir));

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
            get { return g2sCM.configData; }
        }

        /// <summary>
        /// The index of the selected folder in g2sConfigData; setting it loads that folder.
        /// </summary>
        public int CurrentCNWFolder
        {
            get { return _CurrentCNWFolder; }
            set
            {
                _CurrentCNWFolder = value;
                OnPropertyChanged("CurrentCNWFolder");
                // A list losing its selection sets -1.
                if (value >= 0 && value < g2sConfigData.Count)
                {
                    loadCNWFolder(g2sConfigData[value]);
                }
            }
        }

        private void loadCNWFolder(g2sConfig config)
        {
            loading = true;
            CNWFolder = config.Ldir;
            CmbProtocol = g2sCM.ProtocolStringValue.FirstOrDefault(p => p.Value.Equals(config.Protocol)).Key;
            IPAddress = config.Ip;
            Port = config.Port;
            UserName = config.Username;
            // A Drive folder keeps its client secret as its password; other protocols show theirs
            // only in the password box.
            bool google = CmbProtocol == (int)g2sServerProtocolTypes.AsEnum.GOOGLE;
            ClientSecret = google ? config.Password : "";
            showPasswords(google ? "" : config.Password, config.Proxypwd);
            RemotePath = config.Dir;
            RemoteFolderId = config.Dir;
            CmbStorage = config.Storage;
            InstanceName = config.Instancename;
            FileFilters = new ObservableCollection<string>((config.Ignore ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            FolderFilters = new ObservableCollection<string>((config.Ignore_dir ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            LastSyncTime = config.LastSyncTime;
            int pid;
            int.TryParse(config.Watcherpid, out pid);
            WatcherPID = pid;
            isConfigUpdated.Clear();
            loading = false;
        }

        /// <summary>
        /// The password boxes are not bindable, so their text is set and read here.
        /// </summary>
        private void showPasswords(string serverPassword, string proxyPassword)
        {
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
                configUpdated(g2sConfigUpdateIndex.AsEnum.USERNAME);
            }
        }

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
            set { _CmbStorage = value; OnPropertyChanged("CmbStorage"); }
        }

        public string InstanceName
        {
            get { return _InstanceName; }
            set { _InstanceName = value; OnPropertyChanged("InstanceName"); }
        }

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

        public string LastSyncTime
        {
            get { return _LastSyncTime; }
            set { _LastSyncTime = value; OnPropertyChanged("LastSyncTime"); }
        }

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

        public void computeHistoryGridData(string cnwFolder)
        {
            if (!g2sCM.historyData.ContainsKey(cnwFolder))
            {
                g2sCM.computeHistory(cnwFolder);
            }
            ObservableCollection<g2sHistory> history = g2sCM.historyData[cnwFolder];

            FileChartData = new ObservableCollection<ChartCollection>(history.GroupBy(h => h.Event)
                .Select(g => new ChartCollection(g.Key, g.Count())));
            EventChartData = new ObservableCollection<ChartCollection>(history.GroupBy(h => h.Date.Date)
                .Select(g => new ChartCollection(g.Key.ToShortDateString(), g.Count())));
        }

        /// <summary>
        /// Writes the properties back into the selected folder's settings and saves them.
        /// </summary>
        public void SaveView(object sender, ExecutedRoutedEventArgs e)
        {
            g2sConfig config = g2sConfigData[CurrentCNWFolder];
            bool google = CmbProtocol == (int)g2sServerProtocolTypes.AsEnum.GOOGLE;

            config.Ldir = CNWFolder;
            config.Protocol = g2sCM.ProtocolStringValue[CmbProtocol];
            config.Ip = IPAddress;
            config.Port = Port;
            config.Username = UserName;
            config.Password = google ? ClientSecret : MainWindow.main.txtServerPassword.Password;
            config.Proxypwd = MainWindow.main.txtProxyPassword.Password;
            config.Dir = google ? RemoteFolderId : RemotePath;
            config.Storage = CmbStorage;
            config.Instancename = InstanceName;
            config.Ignore = string.Join("|", FileFilters);
            config.Ignore_dir = string.Join("|", FolderFilters);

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
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            for (int i = 0; i < g2sConfigData.Count; i++)
            {
                if (g2sConfigData[i].Ldir.Equals(dialog.SelectedPath))
                {
                    CurrentCNWFolder = i;
                    return;
                }
            }

            g2sCM.createConfigData(dialog.SelectedPath);
            g2sCM.CreateConfig(g2sConfigData.Count - 1);
            g2sCM.SaveCNWFolderFile();
            CurrentCNWFolder = g2sConfigData.Count - 1;
        }

        /// <summary>
        /// Drops the selected folder from the list, unless it is watched or a transfer runs on it.
        /// </summary>
        public void RemoveCNWFolder(object sender, ExecutedRoutedEventArgs e)
        {
            int index = CurrentCNWFolder;
            if (index < 0 || index >= g2sConfigData.Count)
            {
                return;
            }
            if (!g2sConfigData[index].Watcherpid.Equals("0") || g2sConfigData[index].Operation != OperationStatus.READY)
            {
                MessageBox.Show(Resources.CannotProcessManualDataTransferMsg, Resources.InfoMsg);
                return;
            }

            g2sConfigData.RemoveAt(index);
            g2sCM.SaveCNWFolderFile();
            if (g2sConfigData.Count > 0)
            {
                CurrentCNWFolder = Math.Min(index, g2sConfigData.Count - 1);
            }
        }

        #region Transfers, watcher and Google Drive

        public void DataTransfer(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void startWatch(int cnwIndex, bool restart, bool notify)
        {
            throw new NotImplementedException();
        }

        public void StartCNW(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void StopCNW(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public bool register(string clientId, string clientSecret, string cnwFolder)
        {
            throw new NotImplementedException();
        }

        public bool buildGDTD(string clientId, string clientSecret, string cnwFolder)
        {
            throw new NotImplementedException();
        }

        public bool GoogleDriveTransfer(string path, string action, int cnwIndex)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Cloud storage instances, users and LDAP

        public string getNewIP(string instanceName)
        {
            throw new NotImplementedException();
        }

        public void OpenGCSAddRemoveUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void AuthenticateGCSUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void CloseGCSUserPopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void GCSUserToLeft(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void GCSUserToRight(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void AddRemoveGCSCandidates(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void GCSUserAddUserToDb(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void OpenGCSInstancePopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void CloseGCSInstancePopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void GCSSInstance(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void ShowChLDAPPwdPopup(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void ChangeLDAPPwd(object sender, ExecutedRoutedEventArgs e)
        {
            throw new NotImplementedException();
        }

        #endregion

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
