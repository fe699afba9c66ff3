/*
 * Loads and edits per-folder sync settings kept in plain "key=value" text files. The constructor
 * reads a folder list file of "path=pid" lines and calls ReadConfig for each path. ReadConfig
 * parses that folder's "get" file into a g2sConfig appended to configData, then fills historyData
 * and lockedFileData for the same path. SaveConfig and CreateConfig take an index into configData
 * and write that entry back to the folder's "get" and "put" files, while SaveCNWFolderFile
 * rewrites the folder list from configData. createConfigData adds an entry with default settings
 * without writing any file.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using g2sSysTrayApp.Properties;

namespace g2sSysTrayApp
{
    /// <summary>
    /// One instance keeps the state for every loaded folder. History and locked-file lists are
    /// keyed by the exact path string ReadConfig received, so lookups must use that same string,
    /// including any trailing backslash, because the dictionaries compare keys case-sensitively.
    /// </summary>
    public class g2sConfigModel
    {
        /// <summary>
        /// Holds one entry per folder whose "get" file existed at load, plus any added by
        /// createConfigData. The position in this collection is the index that SaveConfig and
        /// CreateConfig expect.
        /// </summary>
        public ObservableCollection<g2sConfig> configData;
        /// <summary>
        /// Fixed lookup from 0 to 3 to protocol names, filled once in the constructor. Adding one
        /// of these keys again would throw, so the entries belong only there.
        /// </summary>
        public Dictionary<int, string> ProtocolStringValue = new Dictionary<int, string>();

        /// <summary>
        /// Per-folder history rows, newest first. computeHistory replaces the collection for a key
        /// on every call rather than clearing it, so a reference taken earlier stops tracking later
        /// reloads.
        /// </summary>
        public Dictionary<string, ObservableCollection<g2sHistory>> historyData;
        //"C:\cnw-cli2\cnw_ws_s_31252\.cnw\cFileList?02/19/2014 18:00:00
        //"D:\cnw-cli2\cnw_ws_s_31252\.cnw\cFileList?02/19/2014 18:00:00
        public Dictionary<string, ObservableCollection<g2sLockedFile>> lockedFileData;

        /// <summary>
        /// Everything is built from the file at the given path. If that file does not exist, all
        /// three collections stay empty and no error is raised.
        /// </summary>
        public g2sConfigModel(string cnwFolderFile_Path)
        {
            ProtocolStringValue.Add(0, "ftp");
            ProtocolStringValue.Add(1, "ftps");
            ProtocolStringValue.Add(2, "smb");
            ProtocolStringValue.Add(3, "GoogleDrive");

            configData = new ObservableCollection<g2sConfig>();
            historyData = new Dictionary<string, ObservableCollection<g2sHistory>>();
            lockedFileData = new Dictionary<string, ObservableCollection<g2sLockedFile>>();

            //if the flag file exists 

            if (System.IO.File.Exists(cnwFolderFile_Path))
            {
                // Every read and write in this class uses Encoding.Default, so the text files
                // round-trip only while all readers and writers agree on that encoding.
                string[] cnwFolderFile_data = File.ReadAllLines(cnwFolderFile_Path, Encoding.Default);
                // Line order decides configData order. Folders without a "get" file add no entry,
                // so an index in configData can differ from the line's position in this file.
                foreach (string cnwFolderFile_dataLine in cnwFolderFile_data)
                {
                    // Blank lines are skipped; any other line must contain '='. Splitting at the
                    // last '=' keeps any '=' inside the path. For example, "D:\a=b\w=1234" yields
                    // path "D:\a=b\w" and drops "1234", matching the "Ldir=Watcherpid" lines
                    // SaveCNWFolderFile writes.
                    if (!cnwFolderFile_dataLine.Equals(""))
                    {
                        // continue reading and get data from the line 
                        var cnw_path = cnwFolderFile_dataLine.Substring(0, cnwFolderFile_dataLine.LastIndexOf('='));

                        // A line such as "=0" leaves an empty path and is ignored.
                        if (!cnw_path.Equals(""))
                        {
                            // reading the config file to show into the ui corresponding to cnw path
                            ReadConfig(cnw_path);

                            //ADD BEGIN 20191103 Synchnized before installed g2s
                            if (!File.Exists(Utility.getFilePath(cnw_path, "cFileList")))
                            {
                                // Makes sure each listed folder has a cFileList file. Create
                                // returns an open stream, which is closed at once so the timestamp
                                // can be set and the file is not held open.
                                File.Create(Utility.getFilePath(cnw_path, "cFileList")).Close();
                                // Backdates the new empty file to a fixed early UTC time.
                                // ReadConfig has already run for this path, so the LastSyncTime it
                                // set still shows the file as absent until the folder is read
                                // again.
                                System.IO.File.SetLastWriteTimeUtc(Utility.getFilePath(cnw_path, "cFileList"), new DateTime(1981, 01, 01));
                            }
                            //ADD END 20191103 Synchnized before installed g2s
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Get the config data from respective cnw path.
        /// </summary>
        /// <param name="CNWPath"></param>
        public void ReadConfig(string CNWPath)
        {
            //if the get config exists 

            if (System.IO.File.Exists(Utility.getFilePath(CNWPath, "get")))
            {
                // The path is captured before parsing; this file's last write time later becomes
                // the LastSyncTime text.
                string lastSyncedFile = Utility.getFilePath(CNWPath, "cFileList");
                string[] data = File.ReadAllLines(Utility.getFilePath(CNWPath, "get"), Encoding.Default);

                // validateConfigFile appends a missing readOnlySharedDir key to both files and
                // returns false. The lines are then read again, so the parse below sees that key
                // with an empty value.
                if (!validateConfigFile(data, CNWPath))
                {
                    //read the config file data again after appending the data 
                    data = File.ReadAllLines(Utility.getFilePath(CNWPath, "get"), Encoding.Default);
                }

                // The entry is added before any field is set. A folder whose "get" file exists
                // therefore always gets an entry, even when no line matches a known key.
                g2sConfig appconfig = new g2sConfig();
                configData.Add(appconfig);

                // When a key repeats, the later line wins. Unknown keys and lines without '=' are
                // ignored, and any property whose key is absent keeps whatever a new g2sConfig
                // starts with.
                foreach (string line in data)
                {
                    if (!line.Equals("") && line.Contains("="))
                    {
                        // The first '=' splits name from value, so a value may contain '='. For
                        // example, "password=a=b" gives name "password" and value "a=b". Names
                        // match case-sensitively, so "Protocol=ftp" is ignored.
                        var delimiter = line.IndexOf('=');
                        var paramName = line.Substring(0, delimiter);
                        var paramValue = line.Substring(delimiter + 1);

                        // Each key sets one property, and the value is kept as raw text. No number
                        // or flag is checked here, so a bad value only shows up where that
                        // property is used.
                        if (paramName.Equals("protocol"))//S3-Based Model
                        {
                            appconfig.Protocol = paramValue;
                        }
                        else if (paramName.Equals("ip"))//S3-Based Model
                        {
                            appconfig.Ip = paramValue;
                        }
                        else if (paramName.Equals("port"))//S3-Based Model
                        {
                            appconfig.Port = paramValue;
                        }
                        else if (paramName.Equals("dir"))//S3-Based Model
                        {
                            appconfig.Dir = paramValue;
                        }
                        else if (paramName.Equals("lip"))
                        {
                            appconfig.Lip = paramValue;
                        }
                        else if (paramName.Equals("ldir"))//S3-Based Model
                        {
                            appconfig.Ldir = paramValue;
                        }
                        else if (paramName.Equals("filename"))
                        {
                            appconfig.Filename = paramValue;
                        }
                        else if (paramName.Equals("sub"))
                        {
                            appconfig.Sub = paramValue;
                        }
                        else if (paramName.Equals("sync"))//S3-Based Model
                        {
                            appconfig.Sync = paramValue;
                        }
                        else if (paramName.Equals("multi"))
                        {
                            appconfig.Multi = paramValue;
                        }
                        else if (paramName.Equals("pasv"))
                        {
                            appconfig.Pasv = paramValue;
                        }
                        else if (paramName.Equals("epsv"))
                        {
                            appconfig.Epsv = paramValue;
                        }
                        else if (paramName.Equals("username"))//S3-Based Model
                        {
                            appconfig.Username = paramValue;
                        }
                        else if (paramName.Equals("password"))//S3-Based Model
                        {
                            appconfig.Password = paramValue;
                        }
                        else if (paramName.Equals("size"))//S3-Based Model
                        {
                            appconfig.Size = paramValue;
                        }
                        else if (paramName.Equals("buff"))
                        {
                            appconfig.Buff = paramValue;
                        }
                        else if (paramName.Equals("queue"))//S3-Based Model
                        {
                            appconfig.Queue = paramValue;
                        }
                        else if (paramName.Equals("chunksize"))//S3-Based Model
                        {
                            appconfig.Chunksize = paramValue;
                        }
                        else if (paramName.Equals("type"))//S3-Based Model
                        {
                            appconfig.Type = paramValue;
                        }
                        else if (paramName.Equals("resume"))
                        {
                            appconfig.Resume = paramValue;
                        }
                        else if (paramName.Equals("dio"))//S3-Based Model
                        {
                            appconfig.Dio = paramValue;
                        }
                        else if (paramName.Equals("timeout"))
                        {
                            appconfig.Timeout = paramValue;
                        }
                        else if (paramName.Equals("threshold"))
                        {
                            appconfig.Threshold = paramValue;
                        }
                        else if (paramName.Equals("preevent"))
                        {
                            appconfig.Preevent = paramValue;
                        }
                        else if (paramName.Equals("postevent"))
                        {
                            appconfig.Postevent = paramValue;
                        }
                        else if (paramName.Equals("encoding"))//S3-Based Model
                        {
                            appconfig.FileEncoding = paramValue;
                        }
                        else if (paramName.Equals("relay"))
                        {
                            appconfig.Relay = paramValue;
                        }
                        else if (paramName.Equals("relayDload"))
                        {
                            // CreateConfig and SaveConfig write the same relayDload key.
                            appconfig.Relaydload = paramValue;
                        }
                        else if (paramName.Equals("envfile"))
                        {
                            appconfig.Envfile = paramValue;
                        }
                        else if (paramName.Equals("verbose"))//S3-Based Model
                        {
                            appconfig.Verbose = paramValue;
                        }
                        else if (paramName.Equals("sync_threshold"))//S3-Based Model
                        {
                            appconfig.Sync_threshold = paramValue;
                        }
                        else if (paramName.Equals("sync_timestamp"))//S3-Based Model
                        {
                            appconfig.Sync_timestamp = paramValue;
                        }
                        //ADD BEGIN 20191002 FilteringSupport
                        else if (paramName.Equals("sizelimit"))
                        {
                            appconfig.Sizelimit = paramValue;
                        }
                        //ADD END 20191002 FilteringSupport
                        //ADD BEGIN 20191010 ignore parameter
                        else if (paramName.Equals("ignore"))
                        {
                            // Stored as one string. The default set by createConfigData separates
                            // patterns with '|', and nothing in this class splits them.
                            appconfig.Ignore = paramValue;
                        }
                        else if (paramName.Equals("ignore_dir"))
                        {
                            appconfig.Ignore_dir = paramValue;
                        }
                        //ADD END 20191010
                        else if (paramName.Equals("from"))//S3-Based Model
                        {
                            appconfig.From = paramValue;
                        }
                        else if (paramName.Equals("to"))//S3-Based Model
                        {
                            appconfig.To = paramValue;
                        }
                        else if (paramName.Equals("proxy"))//S3-Based Model
                        {
                            appconfig.Proxy = paramValue;
                        }
                        else if (paramName.Equals("proxyport"))//S3-Based Model
                        {
                            appconfig.Proxyport = paramValue;
                        }
                        else if (paramName.Equals("proxytype"))//S3-Based Model
                        {
                            appconfig.Proxytype = paramValue;
                        }
                        else if (paramName.Equals("proxyuser"))//S3-Based Model
                        {
                            appconfig.ProxyUser = paramValue;
                        }
                        else if (paramName.Equals("proxypwd"))//S3-Based Model
                        {
                            appconfig.Proxypwd = paramValue;
                        }
                        else if (paramName.Equals("auto"))//S3-Based Model
                        {
                            appconfig.Auto = paramValue;
                        }
                        else if (paramName.Equals("smb_copy"))//S3-Based Model
                        {
                            appconfig.Smbcopy = paramValue;
                        }
                        else if (paramName.Equals("autoconvert"))//S3-Based Model
                        {
                            appconfig.Autoconvert = paramValue;
                        }
                        else if (paramName.Equals("storage"))//S3-Based Model
                        {
                            appconfig.Storage = paramValue;
                        }
                        //Add BEGIN IM2837 20200114
                        else if (paramName.Equals("instance_name"))//S3-Based Model
                        {
                            appconfig.Instancename = paramValue;
                        }
                        //Add END IM2837 20200114
                        //Add BEGIN 20200218 For Converter wizard flag
                        else if (paramName.Equals("readOnlySharedDir"))
                        {
                            appconfig.ReadOnlySharedDir = paramValue;
                        }
                        //Add END 20200218 For Converter wizard flag
                    }
                }

                // These runtime fields never come from the file. Each load resets them to an idle
                // state with no watcher or operation process recorded.
                appconfig.Watcherpid = "0";
                appconfig.Operation = OperationStatus.READY;
                appconfig.OperationPID = 0;
                // With cFileList present, the text is the LastSyncedMsg resource followed by the
                // file's local write time, formatted by the current culture. Otherwise it is the
                // literal "Not Synched".
                appconfig.LastSyncTime = System.IO.File.Exists(lastSyncedFile) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(lastSyncedFile) : "Not Synched";

                // Both lists are keyed by CNWPath exactly as passed here, and each call replaces
                // any earlier list for that key.
                computeHistory(CNWPath);
                computeLockedFile(CNWPath);
            }
        }

        /// <summary>
        /// Rebuilds one folder's history list from its "history" file, whose lines are
        /// "seconds|event|item". A missing file leaves an empty list in place.
        /// </summary>
        public void computeHistory(string CNWPath)
        {
            ObservableCollection<g2sHistory> history = new ObservableCollection<g2sHistory>();

            // The new, empty collection is stored before reading, so the dictionary entry exists
            // even when the file is missing or every line fails to parse.
            if (!historyData.ContainsKey(CNWPath))
            {
                historyData.Add(CNWPath, history);
            }
            else
            {
                historyData[CNWPath] = history;
            }

            //if the history file exists 

            if (System.IO.File.Exists(Utility.getFilePath(CNWPath, "history")))
            {
                // The whole file is read into memory at once; an empty file yields no rows.
                string[] allData = File.ReadAllLines(Utility.getFilePath(CNWPath, "history"), Encoding.Default);
                // Reversing puts the file's last line first, so the most recently appended entries
                // lead the list.
                Array.Reverse(allData);

                /*
	            * Each line contains 3 parts:
	            * TimeStamp (seconds since 1970) | event | item
	            */

                foreach (string eachdata in allData)
                {
                    // An item containing '|' splits into more than three parts, and that whole
                    // line is skipped, as is any line with fewer parts.
                    string[] values = eachdata.Split('|');

                    //check whether it contains 3 parts
                    if (values.Length == 3)
                        //ADD BEGIN 2019/11/05 Errors when Japanese datetime format is shown
                        try
                        {
                            g2sHistory historyItem = new g2sHistory();
                            // The seconds are added to the Unix epoch. Because that DateTime has
                            // Unspecified kind, ToLocalTime treats it as UTC. For example, "3600"
                            // becomes one hour past the epoch in UTC, shifted to local time, then
                            // formatted and parsed back through the current culture. A non-numeric
                            // first part makes long.Parse throw, and the catch drops only that
                            // line.
                            historyItem.Date = DateTime.Parse(new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(long.Parse(values[0])).ToLocalTime().ToString());
                            historyItem.Event = values[1];
                            historyItem.Item = values[2];
                            history.Add(historyItem);
                        }
                        catch (Exception)
                        {
                        }
                        //ADD END 2019/11/05 Errors when Japanese datetime format is shown

                }
            }
        }

        /// <summary>
        /// Rebuilds one folder's locked-file list from the first line of a persistent memory-mapped
        /// file under the user's AppData folder. That line holds '|'-separated "path?date" entries;
        /// only entries under CNWPath are kept, newest first.
        /// </summary>
        public void computeLockedFile(string CNWPath)
        {
            ObservableCollection<g2sLockedFile> subdata = new ObservableCollection<g2sLockedFile>();

            // Uses the same replace-not-clear pattern as computeHistory, so the entry exists even
            // if reading fails below.
            if (!lockedFileData.ContainsKey(CNWPath))
            {
                lockedFileData.Add(CNWPath, subdata);
            }
            else
            {
                lockedFileData[CNWPath] = subdata;
            }
            // Any failure leaves the list holding whatever entries were added before it. Causes
            // include a missing mapped file, an empty view where ReadLine returns null, or an
            // unparsable date.
            try
            {
                string[] allData;
                // FileMode.Open requires the backing file to exist already; this call never
                // creates it.
                using (var mmf = MemoryMappedFile.CreateFromFile(Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\PersistentMMF.data", FileMode.Open, "G2SPersistentMappedFileObject"))
                {
                    using (var mmfViewStream = mmf.CreateViewStream())
                    {
                        // The reader uses Encoding.Default, like the other files in this class.
                        var mmfReader = new StreamReader(mmfViewStream, Encoding.Default);
                        // ReadLine stops at the first line break, so only that first line of the
                        // view is split into entries.
                        allData = mmfReader.ReadLine().Split('|');
                    }
                }
                // Reversed so the most recently appended entry comes first, matching the history
                // order.
                Array.Reverse(allData);

                /*
	            * Each entry is split by '?':
	            * file path ? date
	            */

                foreach (string eachdata in allData)
                {
                    // The prefix is CNWPath with trailing backslashes trimmed, plus one backslash.
                    // For "C:\w\" or "C:\w", an item such as "C:\w\a.txt" matches and
                    // "C:\w2\a.txt" does not, and the test is case-sensitive. A matching entry
                    // without '?' makes subvalues[1] throw, which ends the loop through the outer
                    // catch.
                    string[] subvalues = eachdata.Split('?');

                    //check whether it contains the cnw path 
                    if (subvalues[0].StartsWith(CNWPath.TrimEnd('\\') + "\\"))
                    {
                        g2sLockedFile lockedFile = new g2sLockedFile();
                        // The date is parsed with the current culture. Text without a zone gets
                        // Unspecified kind and is treated as UTC by ToLocalTime. Text with an
                        // offset is already local after Parse and stays unchanged.
                        lockedFile.Date = DateTime.Parse(subvalues[1]).ToLocalTime();
                        // Item holds the full path, not a path relative to CNWPath.
                        lockedFile.Item = subvalues[0];
                        subdata.Add(lockedFile);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the in-memory settings of configData[CurrentCNWFolder] into the "get" and "put"
        /// files of the folder named by its Ldir. The index must be valid for configData, or the
        /// first access throws.
        /// </summary>
        public void SaveConfig(int CurrentCNWFolder)
        {
            // if the get config file doesn't exist in the cnw folder create a new 
            if (!System.IO.File.Exists(Utility.getFilePath(configData[CurrentCNWFolder].Ldir, "get")))
            {
                // When no "get" file exists yet, CreateConfig first writes both files from memory,
                // so the merge below always has a file to read.
                CreateConfig(CurrentCNWFolder);
            }

            // Only keys already in the file are updated, in their existing order. A property whose
            // key is missing from the file is not written, and lines without '=' are copied
            // unchanged.
            string[] data_get = File.ReadAllLines(Utility.getFilePath(configData[CurrentCNWFolder].Ldir, "get"), Encoding.Default);

            for (int i = 0; i < data_get.Length; i++)
            {
                if (!data_get[i].Equals("") && data_get[i].Contains("="))
                {
                    var delimiter = data_get[i].IndexOf('=');
                    var paramName = data_get[i].Substring(0, delimiter);
                    var paramValue = data_get[i].Substring(delimiter + 1);

                    // Unmatched names such as "cmd" keep their old value, so their lines are
                    // rebuilt unchanged. A null property is written as an empty value, because
                    // string concatenation treats null as empty.
                    if (paramName.Equals("protocol"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Protocol;
                    }
                    else if (paramName.Equals("ip"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Ip;
                    }
                    else if (paramName.Equals("port"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Port;
                    }
                    else if (paramName.Equals("dir"))//S3-Based Model
                    {
                        // An empty remote directory is saved as "/". This pass also runs right
                        // after CreateConfig, so an empty Dir written there as "dir=" ends up as
                        // "dir=/" in both files.
                        paramValue = configData[CurrentCNWFolder].Dir.Equals("") ? "/" : configData[CurrentCNWFolder].Dir;
                    }
                    else if (paramName.Equals("lip"))
                    {
                        paramValue = configData[CurrentCNWFolder].Lip;
                    }
                    else if (paramName.Equals("ldir"))//S3-Based Model
                    {
                        // Ldir is both the value written here and the folder whose files this
                        // method reads and writes. A changed Ldir therefore saves into the new
                        // folder's files, creating them if its "get" file is missing.
                        paramValue = configData[CurrentCNWFolder].Ldir;
                    }
                    else if (paramName.Equals("filename"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Filename;
                    }
                    else if (paramName.Equals("sub"))
                    {
                        paramValue = configData[CurrentCNWFolder].Sub;
                    }
                    else if (paramName.Equals("sync"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Sync;
                    }
                    else if (paramName.Equals("multi"))
                    {
                        paramValue = configData[CurrentCNWFolder].Multi;
                    }
                    else if (paramName.Equals("pasv"))
                    {
                        paramValue = configData[CurrentCNWFolder].Pasv;
                    }
                    else if (paramName.Equals("epsv"))
                    {
                        paramValue = configData[CurrentCNWFolder].Epsv;
                    }
                    else if (paramName.Equals("username"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Username;
                    }
                    else if (paramName.Equals("password"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Password;
                    }
                    else if (paramName.Equals("size"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Size;
                    }
                    else if (paramName.Equals("buff"))
                    {
                        paramValue = configData[CurrentCNWFolder].Buff;
                    }
                    else if (paramName.Equals("queue"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Queue;
                    }
                    else if (paramName.Equals("chunksize"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Chunksize;
                    }
                    else if (paramName.Equals("type"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Type;
                    }
                    else if (paramName.Equals("resume"))
                    {
                        paramValue = configData[CurrentCNWFolder].Resume;
                    }
                    else if (paramName.Equals("dio"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Dio;
                    }
                    else if (paramName.Equals("timeout"))
                    {
                        paramValue = configData[CurrentCNWFolder].Timeout;
                    }
                    else if (paramName.Equals("threshold"))
                    {
                        paramValue = configData[CurrentCNWFolder].Threshold;
                    }
                    else if (paramName.Equals("preevent"))
                    {
                        paramValue = configData[CurrentCNWFolder].Preevent;
                    }
                    else if (paramName.Equals("postevent"))
                    {
                        paramValue = configData[CurrentCNWFolder].Postevent;
                    }
                    else if (paramName.Equals("encoding"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].FileEncoding;
                    }
                    else if (paramName.Equals("relay"))
                    {
                        paramValue = configData[CurrentCNWFolder].Relay;
                    }
                    else if (paramName.Equals("relayDload"))
                    {
                        paramValue = configData[CurrentCNWFolder].Relaydload;
                    }
                    else if (paramName.Equals("envfile"))
                    {
                        paramValue = configData[CurrentCNWFolder].Envfile;
                    }
                    else if (paramName.Equals("verbose"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Verbose;
                    }
                    else if (paramName.Equals("sync_threshold"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Sync_threshold;
                    }
                    else if (paramName.Equals("sync_timestamp"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Sync_timestamp;
                    }

                    //ADD BEGIN 20191002 FilteringSupport
                    else if (paramName.Equals("sizelimit"))
                    {
                        paramValue = configData[CurrentCNWFolder].Sizelimit;
                    }
                    //ADD END 20191002 FilteringSupport
                    //ADD BEGIN 20191010 ignore parameter
                    else if (paramName.Equals("ignore"))
                    {
                        paramValue = configData[CurrentCNWFolder].Ignore;
                    }
                    else if (paramName.Equals("ignore_dir"))
                    {
                        paramValue = configData[CurrentCNWFolder].Ignore_dir;
                    }
                    //ADD END 20191010
                    else if (paramName.Equals("from"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].From;
                    }
                    else if (paramName.Equals("to"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].To;
                    }
                    else if (paramName.Equals("proxy"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Proxy;
                    }
                    else if (paramName.Equals("proxyport"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Proxyport;
                    }
                    else if (paramName.Equals("proxytype"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Proxytype;
                    }
                    else if (paramName.Equals("proxyuser"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].ProxyUser;
                    }
                    else if (paramName.Equals("proxypwd"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Proxypwd;
                    }
                    else if (paramName.Equals("auto"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Auto;
                    }
                    else if (paramName.Equals("smb_copy"))
                    {
                        paramValue = configData[CurrentCNWFolder].Smbcopy;
                    }
                    else if (paramName.Equals("autoconvert"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Autoconvert;
                    }
                    else if (paramName.Equals("storage"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Storage;
                    }
                    //Add BEGIN 20200114 IM2837
                    else if (paramName.Equals("instance_name"))//S3-Based Model
                    {
                        paramValue = configData[CurrentCNWFolder].Instancename;
                    }
                    //Add END 20200114 IM2837
                    //Add BEGIN 20200218 For Converter wizard flag
                    else if (paramName.Equals("readOnlySharedDir"))
                    {
                        paramValue = configData[CurrentCNWFolder].ReadOnlySharedDir;
                    }
                    //Add END 20200218 For Converter wizard flag
                    data_get[i] = paramName + "=" + paramValue;
                }
            }

            // The "get" file is written first; the "put" file below receives the same lines with
            // only the command line changed.
            System.IO.File.WriteAllLines(Utility.getFilePath(configData[CurrentCNWFolder].Ldir, "get"), data_get, Encoding.Default);

            for (int i = 0; i < data_get.Length; i++)
            {
                // Only an exact "cmd=get" line is changed, and only the first one. If none exists,
                // the "put" file gets the same text as "get".
                if (data_get[i].Equals("cmd=get"))
                {
                    data_get[i] = "cmd=put";
                    break;
                }
            }
            // Both files end up with the same settings. Any separate edit to "put" is overwritten
            // on the next SaveConfig.
            System.IO.File.WriteAllLines(Utility.getFilePath(configData[CurrentCNWFolder].Ldir, "put"), data_get, Encoding.Default);
        }

        /// <summary>
        ///     Create new config data to the cnw folder.
        /// </summary>
        /// <param name="CNWFolderIndex">cnw path</param>
        public void CreateConfig(int CNWFolderIndex)
        {
            //创建get文件

            string[] data_get = {"cmd=get", "protocol=" + configData[CNWFolderIndex].Protocol,
                                "ip=" + configData[CNWFolderIndex].Ip, "port=" + configData[CNWFolderIndex].Port,
                                "dir=" + configData[CNWFolderIndex].Dir, "lip=" + configData[CNWFolderIndex].Lip,
                                "ldir=" + configData[CNWFolderIndex].Ldir, "filename=" + configData[CNWFolderIndex].Filename,
                                "sub=" + configData[CNWFolderIndex].Sub, "sync=" + configData[CNWFolderIndex].Sync,
                                "multi=" + configData[CNWFolderIndex].Multi, "pasv=" + configData[CNWFolderIndex].Pasv,
                                "epsv=" + configData[CNWFolderIndex].Epsv, "username=" + configData[CNWFolderIndex].Username,
                                "password=" + configData[CNWFolderIndex].Password, "size=" + configData[CNWFolderIndex].Size,
                                "buff=" + configData[CNWFolderIndex].Buff, "queue=" + configData[CNWFolderIndex].Queue,
                                "chunksize=" + configData[CNWFolderIndex].Chunksize, "type=" + configData[CNWFolderIndex].Type,
                                "resume=" + configData[CNWFolderIndex].Resume, "dio=" + configData[CNWFolderIndex].Dio,
                                "timeout=" + configData[CNWFolderIndex].Timeout, "threshold=" + configData[CNWFolderIndex].Threshold,
                                "preevent=" + configData[CNWFolderIndex].Preevent, "postevent=" + configData[CNWFolderIndex].Postevent,
                                "encoding=" + configData[CNWFolderIndex].FileEncoding, "relay=" + configData[CNWFolderIndex].Relay,
                                "relayDload=" + configData[CNWFolderIndex].Relaydload, "envfile=" + configData[CNWFolderIndex].Envfile,
                                "verbose=" + configData[CNWFolderIndex].Verbose, "sync_threshold=" + configData[CNWFolderIndex].Sync_threshold,
                                "sync_timestamp=" + configData[CNWFolderIndex].Sync_timestamp,
                                //ADD BEGIN 20191002 FilteringSupport
                                 "sizelimit=" + configData[CNWFolderIndex].Sizelimit,
                                 //ADD END 20191002 FilteringSupport
                                 //ADD BEGIN 20191010 ignore parameter
                                "ignore=" + configData[CNWFolderIndex].Ignore, "ignore_dir=" + configData[CNWFolderIndex].Ignore_dir,
                                //ADD END 20191010
                                "from=" + configData[CNWFolderIndex].From, "to=" + configData[CNWFolderIndex].To,
                                "proxy=" + configData[CNWFolderIndex].Proxy, "proxyport=" + configData[CNWFolderIndex].Proxyport,
                                "proxytype=" + configData[CNWFolderIndex].Proxytype,
                                "proxyuser=" + configData[CNWFolderIndex].ProxyUser,
                                "proxypwd=" + configData[CNWFolderIndex].Proxypwd, "auto=" + configData[CNWFolderIndex].Auto,
                                "smb_copy=" + configData[CNWFolderIndex].Smbcopy, "autoconvert=" + configData[CNWFolderIndex].Autoconvert,
                                "storage=" + configData[CNWFolderIndex].Storage,
                                "instance_name=" + configData[CNWFolderIndex].Instancename,
                                "readOnlySharedDir=" + configData[CNWFolderIndex].ReadOnlySharedDir};

            // Writes every key in a fixed order, starting with "cmd=get", and overwrites any
            // existing file. Null properties become empty values, for example "proxy=".
            System.IO.File.WriteAllLines(Utility.getFilePath(configData[CNWFolderIndex].Ldir, "get"), data_get, Encoding.Default);

            //put文件
            data_get[0] = "cmd=put";
            // Reuses the same array with the first element switched to "cmd=put", so "put" differs
            // from "get" only in that line.
            System.IO.File.WriteAllLines(Utility.getFilePath(configData[CNWFolderIndex].Ldir, "put"), data_get, Encoding.Default);
        }

        //Create/Update the cnw folder file which contains each cnwPath and its watcher pid
        public void SaveCNWFolderFile()
        {
            // One line per configData entry, in collection order, in the "Ldir=Watcherpid" form
            // that the constructor splits at the last '='.
            List<string> cnwFileList = new List<string>();

            // The list file is overwritten as a whole, so a folder no longer in configData drops
            // out of it.
            for (int index = 0; index < configData.Count; index++)
            {
                // For example, Ldir "C:\w" with Watcherpid "0" gives "C:\w=0"; the char '=' is
                // concatenated as text.
                cnwFileList.Add(configData[index].Ldir + '=' + configData[index].Watcherpid);
            }

            //Commit
            System.IO.File.WriteAllLines(g2sGlobals.CNWFolderFile, cnwFileList.ToArray(), Encoding.Default);
        }

        /// <summary>
        ///     This method will validate the config file; if the file doesn't contain the readOnlySharedDir parameter
        ///     it appends that parameter with empty data into the files put and get.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool validateConfigFile(string[] data, string CNWPath)
        {
            //if the parameter readOnlySharedDir does not exist add it
            if (data.Length == 0 || !data.Any(line => line.StartsWith("readOnlySharedDir=")))
            {
                // The key is appended after a line break so it never joins the last existing line.
                // AppendAllText creates the file if it is missing.
                System.IO.File.AppendAllText(Utility.getFilePath(CNWPath, "get"), Environment.NewLine + "readOnlySharedDir=", Encoding.Default);
                // The "put" file receives the same appended line, decided only by what the "get"
                // file contained.
                System.IO.File.AppendAllText(Utility.getFilePath(CNWPath, "put"), Environment.NewLine + "readOnlySharedDir=", Encoding.Default);

                //read the config file data again after appending the data 
                return false;
            }

            // True means the caller's lines are current and need no reread.
            return true;
        }

        /// <summary>
        /// Adds a configData entry for cnwPath with default settings, in memory only; SaveConfig or
        /// CreateConfig with its index writes it to disk. The entry is added first and any
        /// exception is swallowed, so a failure part-way leaves a partly filled entry.
        /// </summary>
        internal void createConfigData(string cnwPath)
        {
            try
            {
                g2sConfig appconfig = new g2sConfig();
                configData.Add(appconfig);

                appconfig.Protocol = "ftp";
                appconfig.Ip = "";
                appconfig.Port = "";
                appconfig.Dir = "/";
                appconfig.Lip = "";
                // SaveConfig later uses Ldir to decide which folder's files it writes.
                appconfig.Ldir = cnwPath;
                appconfig.Filename = "";
                // Flag-like settings are stored as text such as "0" and "1", the same form
                // ReadConfig reads from files.
                appconfig.Sub = "1";
                appconfig.Sync = "1";
                appconfig.Multi = "0";
                appconfig.Pasv = "1";
                appconfig.Epsv = "0";
                appconfig.Username = "";
                appconfig.Password = "";
                appconfig.Size = "0";
                appconfig.Buff = "0";
                appconfig.Queue = "3";
                // Chunksize and Threshold start at the same value, kept as text.
                appconfig.Chunksize = "134217728";
                appconfig.Type = "1";
                appconfig.Resume = "0";
                appconfig.Dio = "0";
                appconfig.Timeout = "60";
                appconfig.Threshold = "134217728";
                appconfig.Preevent = "";
                appconfig.Postevent = "";
                appconfig.FileEncoding = "UTF-8";
                appconfig.Relay = "0";
                appconfig.Relaydload = "0";
                appconfig.Envfile = "";
                appconfig.Verbose = "0";
                appconfig.Sync_threshold = "2";
                appconfig.Sync_timestamp = "60";
                //ADD BEGIN 20191002 FilteringSupport
                appconfig.Sizelimit = "30m";
                //ADD END 20191002 FilteringSupport
                //ADD BEGIN 20191010 Default Setting Import Excel
                appconfig.Ignore = "~*|^*|_rev*|.*|*.log|*.tmp|*.out|*.obj|*.dll|*.o|*.class|*.lo|*.la|*.al|*.lib|*.libs|*.so|*.a|*.pyc|*.pyo|*.rej|*.swp|*.part|*.suo|*.ncb|*.sdf|*.idb|*.pdb|*.exe|*.pch|*.ilk|*.msi|desktop.ini";
                // Unlike Ignore, the directory filter starts with a single pattern.
                appconfig.Ignore_dir = "*.TMP";
                //ADD END 20191010 Default Setting to import Excel
                appconfig.From = "";
                appconfig.To = "";
                appconfig.Proxy = "";
                appconfig.Proxyport = "";
                appconfig.Proxytype = "";
                appconfig.ProxyUser = "";
                appconfig.Proxypwd = "";
                appconfig.Auto = "1";
                appconfig.Smbcopy = "dat";
                appconfig.Autoconvert = "0";
                appconfig.Storage = "";
                appconfig.Instancename = "";
                appconfig.ReadOnlySharedDir = "";

                // Sets the same idle runtime state that ReadConfig sets on each load.
                appconfig.Watcherpid = "0";
                appconfig.Operation = OperationStatus.READY;
                appconfig.OperationPID = 0;
                // Follows the same rule as ReadConfig. No cFileList is created here, so a
                // brand-new folder shows "Not Synched".
                appconfig.LastSyncTime = System.IO.File.Exists(Utility.getFilePath(cnwPath, "cFileList")) ? Properties.Resources.LastSyncedMsg + System.IO.File.GetLastWriteTime(Utility.getFilePath(cnwPath, "cFileList")) : "Not Synched";
            }
            catch (Exception)
            {
            }
        }
    }
}
#pragma warning restore 1591
