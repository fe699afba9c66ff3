/*
 * Holds a sync schedule's settings for a bound form, checks them through IDataErrorInfo, and turns
 * them into a schtasks.exe command that runs gbftp.exe. The constructor fills the choice lists,
 * and it fills the watcher folders from config entries whose Protocol is not "GoogleDrive".
 * Failing fields are tracked as numeric codes in the shared InvalidField list. The indexer adds or
 * removes field codes whenever bindings query it. ScheduleNewEvent adds codes for date, time and
 * weekday, and it goes on only when the list is empty. It then builds the gbftp command line,
 * wraps it in schtasks arguments, runs schtasks and reports exit code 0 as success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Text.RegularExpressions;

namespace g2sSysTrayApp
{
    /// <summary>
    /// The Model containing the schedule's properties/attributes.
    /// </summary>
    public class g2sScheduleViewModel : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        #region PrivateData
        /// <summary>
        /// The G2SConfigModel containing configuration's proprties/attributes.
        /// </summary>
        private readonly g2sConfigModel _g2sCM;
        #endregion

        #region PublicData
        /// <summary>
        /// These public backing fields sit behind the properties below. Writing one directly skips
        /// PropertyChanged and the dependent resets in OnPropertyChanged.
        /// </summary>
        public string _UserName;
        public List<string> _WatcherList;
        public List<string> _ActionList;
        public List<string> _RepeatTimeList;
        public List<string> _RepeatDurationList;
        public string _WatcherFolder;
        public string _ScheduleName;
        public string _Action;
        public string _ScheduleType;
        public bool _IsRepeatTask;
        public string _RepeatTime;
        public string _RepeatDuration;
        public string _RecurDays;
        public bool _HasSunday;
        public bool _HasMonday;
        public bool _HasTuesday;
        public bool _HasWednesday;
        public bool _HasThursday;
        public bool _HasFriday;
        public bool _HasSaturday;
        public string _EventDate;
        public string _EventTime;
        public string _CurrentOS;
        public int _Hour;
        public int _Minutes;
        public int _Seconds;
        /// <summary>
        /// Codes of fields that are currently invalid. The indexer keeps 39, 40, 41, 44, 46, 47 and
        /// 48, and ScheduleNewEvent keeps 42, 43 and 45. Any entry blocks task creation.
        /// </summary>
        public List<int> _InvalidField;
        #endregion

        #region CTORS
        /// <summary>
        /// Constructor of the g2sScheduleViewModel.
        /// </summary>
        /// <param name="g2sCM">g2sConfigModel containing the config's properties/attributes</param>
        public g2sScheduleViewModel(g2sConfigModel g2sCM)
        {
            // The setters below raise PropertyChanged, but no handler can be attached yet. So the
            // dependent resets in OnPropertyChanged do not run during construction.
            this._g2sCM = g2sCM;

            # region InstantiateLocalVars
            WatcherList = new List<string>();
            ActionList = new List<string>();
            RepeatTimeList = new List<string>();
            RepeatDurationList = new List<string>();
            // CurrentOS is compared with "XP" to decide whether the task gets /ru and /rp
            // credentials and whether repeat options are written.
            CurrentOS = g2sGlobals.runningOSlocale;
            InvalidField = new List<int>();

            WatcherFolder = "";
            Action = "";
            RecurDays = "";
            ScheduleName = "";
            RepeatTime = "";
            RepeatDuration = "";
            UserName = "";
            Hour = 0;
            Minutes = 0;
            Seconds = 0;

            // Action holds one of these four resource texts. createGbftpArguments matches it
            // against the same resources to choose the config suffix and the -mir flag.
            ActionList.Add(g2sSysTrayApp.Properties.Resources.RemoteLocalSync);
            ActionList.Add(g2sSysTrayApp.Properties.Resources.LocalRemoteSync);
            ActionList.Add(g2sSysTrayApp.Properties.Resources.RemoteLocalMirror);
            ActionList.Add(g2sSysTrayApp.Properties.Resources.LocalRemoteMirror);

            // setScheduleTask_Parameters reads the leading number as the /ri interval. "5 minutes"
            // gives 5, and "1 hour", which lacks "minutes", gives 60.
            RepeatTimeList.Add("5 minutes");
            RepeatTimeList.Add("10 minutes");
            RepeatTimeList.Add("15 minutes");
            RepeatTimeList.Add("30 minutes");
            RepeatTimeList.Add("1 hour");

            // setScheduleTask_Parameters turns these into /du values. "15 minutes" becomes 00:15,
            // "1 hour" becomes 01:00, "12 hour" becomes 12:00 and "1 day" becomes 24:00.
            RepeatDurationList.Add("15 minutes");
            RepeatDurationList.Add("30 minutes");
            RepeatDurationList.Add("1 hour");
            RepeatDurationList.Add("12 hour");
            RepeatDurationList.Add("1 day");
            #endregion

            #region PopulateWatcherData
            // Each config's Ldir is added in config order, except for configs whose Protocol is
            // exactly "GoogleDrive".
            foreach (g2sConfig g2s in _g2sCM.configData)
            {
                if (!g2s.Protocol.Equals("GoogleDrive"))
                    WatcherList.Add(g2s.Ldir);
            }
            #endregion

            ScheduleType = g2sSysTrayApp.Properties.Resources.OneTime;
            // This is a short date in the current culture's format. setScheduleTask_Parameters
            // later splits it on its first non-digit character to build /sd.
            EventDate = DateTime.Today.ToShortDateString();
        }
        #endregion

        #region Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Raises PropertyChanged, then applies dependent resets. Switching ScheduleType to OneTime
        /// or Daily clears the time, RecurDays and all seven day flags, while Weekly keeps them.
        /// Any IsRepeatTask change clears both repeat choices, and a CurrentOS other than "XP"
        /// clears UserName. The resets run only while a handler is attached, and each one goes
        /// through its setter, so it raises its own notification.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // handler list.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                if (name.Equals("ScheduleType"))
                {
                    if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.OneTime))
                    {
                        Hour = 0;
                        Minutes = 0;
                        Seconds = 0;
                        RecurDays = "";
                        HasSunday = false;
                        HasMonday = false;
                        HasTuesday = false;
                        HasWednesday = false;
                        HasThursday = false;
                        HasFriday = false;
                        HasSaturday = false;
                    }
                    else if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Daily))
                    {
                        Hour = 0;
                        Minutes = 0;
                        Seconds = 0;
                        RecurDays = "";
                        HasSunday = false;
                        HasMonday = false;
                        HasTuesday = false;
                        HasWednesday = false;
                        HasThursday = false;
                        HasFriday = false;
                        HasSaturday = false;
                    }
                }
                else if (name.Equals("IsRepeatTask"))
                {
                    // This runs for either new value, so turning repetition on starts from empty
                    // choices. The indexer then flags those as codes 46 and 47 when queried.
                    RepeatTime = "";
                    RepeatDuration = "";
                }
                else if (name.Equals("CurrentOS"))
                {
                    if (!CurrentOS.Equals("XP")) UserName = "";
                }
            }
        }

        #region ViewModelProperties
        public string UserName
        {
            set
            {
                _UserName = value;
                OnPropertyChanged("UserName");
            }
            get { return _UserName; }
        }

        public List<string> WatcherList
        {
            set
            {
                _WatcherList = value;
                OnPropertyChanged("WatcherList");
            }
            get { return _WatcherList; }
        }

        public List<string> ActionList
        {
            set
            {
                _ActionList = value;
                OnPropertyChanged("ActionList");
            }
            get { return _ActionList; }
        }

        public List<string> RepeatTimeList
        {
            set
            {
                _RepeatTimeList = value;
                OnPropertyChanged("RepeatTimeList");
            }
            get { return _RepeatTimeList; }
        }

        public List<string> RepeatDurationList
        {
            set
            {
                _RepeatDurationList = value;
                OnPropertyChanged("RepeatDurationList");
            }
            get { return _RepeatDurationList; }
        }

        public string WatcherFolder
        {
            set
            {
                _WatcherFolder = value;
                OnPropertyChanged("WatcherFolder");
            }
            get { return _WatcherFolder; }
        }

        public string ScheduleName
        {
            set
            {
                _ScheduleName = value;
                OnPropertyChanged("ScheduleName");
            }
            get { return _ScheduleName; }
        }

        public string Action
        {
            set
            {
                _Action = value;
                OnPropertyChanged("Action");
            }
            get { return _Action; }
        }

        /// <summary>
        /// The value is compared against the OneTime, Daily and Weekly resources. Setting it
        /// triggers the resets in OnPropertyChanged.
        /// </summary>
        public string ScheduleType
        {
            set
            {
                _ScheduleType = value;
                OnPropertyChanged("ScheduleType");
            }
            get { return _ScheduleType; }
        }

        /// <summary>
        /// Turning this on makes RepeatTime and RepeatDuration required. Outside XP it also adds
        /// /ri and /du to the task.
        /// </summary>
        public bool IsRepeatTask
        {
            set
            {
                _IsRepeatTask = value;
                OnPropertyChanged("IsRepeatTask");
            }
            get { return _IsRepeatTask; }
        }

        public string RepeatTime
        {
            set
            {
                _RepeatTime = value;
                OnPropertyChanged("RepeatTime");
            }
            get { return _RepeatTime; }
        }

        public string RepeatDuration
        {
            set
            {
                _RepeatDuration = value;
                OnPropertyChanged("RepeatDuration");
            }
            get { return _RepeatDuration; }
        }

        /// <summary>
        /// This is passed as written as the /mo modifier for Daily and Weekly schedules. The
        /// indexer only requires it to be nonempty, and only for those two types (code 44).
        /// </summary>
        public string RecurDays
        {
            set
            {
                _RecurDays = value;
                OnPropertyChanged("RecurDays");
            }
            get { return _RecurDays; }
        }

        public bool HasSunday
        {
            set
            {
                _HasSunday = value;
                OnPropertyChanged("HasSunday");
            }
            get { return _HasSunday; }
        }

        public bool HasMonday
        {
            set
            {
                _HasMonday = value;
                OnPropertyChanged("HasMonday");
            }
            get { return _HasMonday; }
        }

        public bool HasTuesday
        {
            set
            {
                _HasTuesday = value;
                OnPropertyChanged("HasTuesday");
            }
            get { return _HasTuesday; }
        }

        public bool HasWednesday
        {
            set
            {
                _HasWednesday = value;
                OnPropertyChanged("HasWednesday");
            }
            get { return _HasWednesday; }
        }

        public bool HasThursday
        {
            set
            {
                _HasThursday = value;
                OnPropertyChanged("HasThursday");
            }
            get { return _HasThursday; }
        }

        public bool HasFriday
        {
            set
            {
                _HasFriday = value;
                OnPropertyChanged("HasFriday");
            }
            get { return _HasFriday; }
        }

        public bool HasSaturday
        {
            set
            {
                _HasSaturday = value;
                OnPropertyChanged("HasSaturday");
            }
            get { return _HasSaturday; }
        }

        public string EventDate
        {
            set
            {
                _EventDate = value;
                OnPropertyChanged("EventDate");
            }
            get { return _EventDate; }
        }

        public string EventTime
        {
            set
            {
                _EventTime = value;
                OnPropertyChanged("EventTime");
            }
            get { return _EventTime; }
        }

        /// <summary>
        /// Changing this to anything but "XP" empties UserName through OnPropertyChanged.
        /// </summary>
        public string CurrentOS
        {
            set
            {
                _CurrentOS = value;
                OnPropertyChanged("CurrentOS");
            }
            get { return _CurrentOS; }
        }

        /// <summary>
        /// Hour, Minutes and Seconds make up the /st start time. ScheduleNewEvent rejects all three
        /// being zero with code 43.
        /// </summary>
        public int Hour
        {
            set
            {
                _Hour = value;
                OnPropertyChanged("Hour");
            }
            get { return _Hour; }
        }

        public int Minutes
        {
            set
            {
                _Minutes = value;
                OnPropertyChanged("Minutes");
            }
            get { return _Minutes; }
        }

        public int Seconds
        {
            set
            {
                _Seconds = value;
                OnPropertyChanged("Seconds");
            }
            get { return _Seconds; }
        }

        public List<int> InvalidField
        {
            set
            {
                _InvalidField = value;
                OnPropertyChanged("InvalidField");
            }
            get { return _InvalidField; }
        }
        #endregion

        #region LocalSchedulingMethods
        /// <summary>
        /// Sets up the event using the user inputted values.
        /// </summary>
        /// <returns>TRUE if the scheduled task was created, FALSE otherwise.</returns>
        internal bool ScheduleNewEvent(string password)
        {
            // password is used only on XP, where it becomes /rp. Any exception thrown while
            // building the arguments or starting schtasks is swallowed, and the method returns
            // false.
            try
            {
                // The three checks are exclusive. An empty date adds only 42; otherwise a zero
                // time adds 43; otherwise a Weekly type with no day adds 45. Codes 42, 43 and 45
                // are removed together only when every check passes.
                if (EventDate.Equals(""))
                {
                    if (!InvalidField.Contains(42))
                        InvalidField.Add(42);
                }
                else
                {
                    if ((Hour == 0 && Minutes == 0) && Seconds == 0)
                    {
                        if (!InvalidField.Contains(43))
                            InvalidField.Add(43);
                    }
                    else if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Weekly) && (!HasSunday && !HasMonday && !HasTuesday && !HasWednesday && !HasThursday && !HasFriday && !HasSaturday))
                    {
                        if (!InvalidField.Contains(45))
                            InvalidField.Add(45);
                    }
                    else InvalidField.RemoveAll(code => code == 42 || code == 43 || code == 45);
                }

                // The count also includes the indexer's codes. So a field such as ScheduleName,
                // last reported empty by the binding as code 39, blocks creation here too.
                if (InvalidField.Count == 0)
                {
                    // The gbftp command line is built first because it becomes the /tr value
                    // inside the schtasks arguments.
                    String gbftpArg = createGbftpArguments();
                    String eventParameters = setScheduleTask_Parameters(gbftpArg, password);

                    if (createScheduleTask(eventParameters))
                        return true;
                    else return false;
                }
                else return false;
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Creates the gbftp arguments based on the informations given by the user.
        /// </summary>
        /// <returns>String - the list of parameters needed to schedule the episync task</returns>
        private string createGbftpArguments()
        {
            // Every quote here is written as backslash-quote because the whole string is later
            // placed inside the double-quoted /tr argument. Unescaping that argument leaves plain
            // quotes around each path in the task command.
            String gbftpArgs = "";

            // GBDIR is joined to "bin" with no separator added, so its value has to end with a
            // backslash.
            gbftpArgs = "\\\"" +
                        System.Environment.GetEnvironmentVariable("GBDIR") +
                        "bin\\gbftp.exe\\\"";

            // The folder is flattened into a file name. C:\My Docs\Sync becomes C_My_Docs_Sync,
            // and \\server\share becomes server_share because the double backslash is removed
            // before single ones turn into underscores.
            gbftpArgs += " -f \\\"" +
                        System.Environment.GetEnvironmentVariable("APPDATA") +
                        "\\zentabex\\gabatto\\" +
                        WatcherFolder.Replace(":\\", "_").Replace("\\\\", string.Empty).Replace("\\", "_").Replace(" ", "_").Replace(":", "_");

            // _put is used for local-to-remote actions and _get for remote-to-local, and the
            // mirror actions also add -mir. For the folder above with LocalRemoteMirror, the -f
            // path ends in C_My_Docs_Sync_put.config followed by -mir.
            if (Action.Equals(g2sSysTrayApp.Properties.Resources.LocalRemoteSync))
                gbftpArgs += "_put.config\\\"";
            else if (Action.Equals(g2sSysTrayApp.Properties.Resources.RemoteLocalSync))
                gbftpArgs += "_get.config\\\"";
            else if (Action.Equals(g2sSysTrayApp.Properties.Resources.LocalRemoteMirror))
                gbftpArgs += "_put.config\\\" -mir";
            else if (Action.Equals(g2sSysTrayApp.Properties.Resources.RemoteLocalMirror))
                gbftpArgs += "_get.config\\\" -mir";

            // The folder path is escaped twice, for gbftp's own command line and then for the /tr
            // argument around it, so a trailing backslash such as C:\ cannot escape either quote.
            gbftpArgs += " -bg -path \\\"" + escapeArgument(escapeArgument(WatcherFolder)) + "\\\"";

            return gbftpArgs;
        }

        /// <summary>
        /// Escapes a value so that it stays a single quoted argument on the command line.
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        internal static string escapeArgument(string value)
        {
            // Null or empty values come back unchanged. A null then concatenates as an empty
            // string in setScheduleTask_Parameters.
            if (string.IsNullOrEmpty(value))
                return value;

            // Backslashes directly before a quote are doubled, and the quote gets its own
            // backslash. So a"b becomes a\"b and a\"b becomes a\\\"b, and a parser that halves
            // backslash runs before a quote gives back the input.
            string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled because the caller appends a closing quote. C:\
            // becomes C:\\, which a parser reads as C:\ followed by the end of the quoted
            // argument.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");

            return escaped;
        }

        /// <summary>
        /// Sets the eventparameters to schedule the task.
        /// </summary>
        /// <param name="gbftpArg">The gbftp command line the task would run</param>
        /// <param name="password">The password of the user running the task (XP only)</param>
        /// <returns>The arguments passed to schtasks</returns>
        private string setScheduleTask_Parameters(String gbftpArg, String password)
        {
            // Builds the schtasks argument string in a fixed order: name, command, XP credentials,
            // schedule type with its modifiers, start time, start date and, outside XP,
            // repetition.
            String eventParameters = "";

            eventParameters = " /create";
            // ScheduleName, UserName and password are escaped once because each sits directly in
            // its own quoted argument. gbftpArg is inserted as built, because its quotes are
            // already escaped.
            eventParameters += " /tn \"" + escapeArgument(ScheduleName) + "\"";
            eventParameters += " /tr \"" + gbftpArg + "\"";

            if (CurrentOS.Equals("XP"))
            {
                eventParameters += " /ru \"" + escapeArgument(UserName) + "\"";
                eventParameters += " /rp \"" + escapeArgument(password) + "\"";
            }

            // If ScheduleType matches none of the three resources, no /sc option is written.
            if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.OneTime))
                eventParameters += " /sc once";
            else if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Daily))
            {
                eventParameters += " /sc daily" +
                                   " /mo \"" + RecurDays + "\"";
            }
            else if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Weekly))
            {
                eventParameters += " /sc weekly";

                // Days are appended in Sunday-to-Saturday order, each followed by a comma, and the
                // last comma is then removed. Monday and Friday give Mon,Fri.
                String days = "";
                if (HasSunday)
                    days += "Sun,";

                if (HasMonday)
                    days += "Mon,";

                if (HasTuesday)
                    days += "Tue,";

                if (HasWednesday)
                    days += "Wed,";

                if (HasThursday)
                    days += "Thu,";

                if (HasFriday)
                    days += "Fri,";

                if (HasSaturday)
                    days += "Sat,";

                // At least one day must be set here: on an empty string LastIndexOf returns -1 and
                // Remove throws. ScheduleNewEvent's code 45 check stops a Weekly schedule with no
                // day before this point.
                days = days.Remove(days.LastIndexOf(','));

                if (!days.Equals(""))
                    eventParameters += " /mo \"" + RecurDays + "\" /d \"" + days + "\"";
            }

            // Each time part is its number's digits, padded with a leading zero when below 10.
            // Hour 9, Minutes 5 and Seconds 0 give /st "09:05:00".
            String getHour = "";

            if (Hour.ToString() != "")
                getHour = Hour.ToString();
            else
                getHour = "0";

            string getMin = "";

            if (Minutes.ToString() != "")
                getMin = Minutes.ToString();
            else
                getMin = "0";

            string getSec = "";

            if (Seconds.ToString() != "")
                getSec = Seconds.ToString();
            else
                getSec = "0";

            if (int.Parse(getHour) < 10)
                getHour = "0" + getHour;

            if (int.Parse(getMin) < 10)
                getMin = "0" + getMin;

            if (int.Parse(getSec) < 10)
                getSec = "0" + getSec;

            eventParameters += " /st \"" + getHour + ":" + getMin + ":" + getSec + "\"";

            #region sd
            // Each part between separators is padded to at least two digits and rejoined in its
            // original order. Parts 3, 7 and a four-digit year become 03, 07 and the year, joined
            // by the same separator. An EventDate with no non-digit character makes Substring
            // throw, and ScheduleNewEvent catches that and returns false.
            String date = EventDate;
            String datePattern = Regex.Replace(EventDate, @"[\d]", "").Substring(0, 1);
            string[] dateParts = date.Split(datePattern.ToCharArray());

            string datePart = "";

            eventParameters += " /sd \"";
            for (int i = 0; i < dateParts.Length; i++)
            {
                datePart = dateParts[i];
                datePart = datePart.PadLeft(2, '0');
                eventParameters += datePart;

                if (i != dateParts.Length - 1)
                    eventParameters += datePattern;
            }

            eventParameters += "\"";

            #endregion

            // Repetition options are written only outside XP and only when IsRepeatTask is set.
            if (!CurrentOS.Equals("XP") && IsRepeatTask)
            {
                String durationlength = "";

                // Minute durations take the first two characters, which fits the two-digit "15"
                // and "30" entries. "30 minutes" gives 00:30.
                if (RepeatDuration.Contains("minutes"))
                {
                    durationlength += "00:" + RepeatDuration.Substring(0, 2);
                }
                else if (RepeatDuration.Contains("hour"))
                {
                    // Hour durations take the number before the space and pad a one-digit value.
                    // "1 hour" gives 01:00, "12 hour" gives 12:00, and "1 day" is written as
                    // 24:00.
                    durationlength += RepeatDuration.Substring(0, RepeatDuration.IndexOf(" ")) + ":00";

                    if (RepeatDuration.Substring(0, RepeatDuration.IndexOf(" ")).Length < 2)
                        durationlength = "0" + durationlength;
                }
                else if (RepeatDuration.Contains("day"))
                {
                    durationlength += "24:00";
                }

                durationlength = "\"" + durationlength + "\"";

                string repeattasklength = "";

                // Minute entries give the number before the space, and any other entry gives 60.
                // "10 minutes" gives /ri "10", and "1 hour" gives /ri "60".
                if (RepeatTime.Contains("minutes"))
                    repeattasklength = RepeatTime.Substring(0, RepeatTime.IndexOf(" "));
                else
                    repeattasklength = "60";

                repeattasklength = "\"" + repeattasklength + "\"";

                // When RepeatDuration contains the Indefinitely resource text, /du is left out and
                // only /ri is written.
                if (!RepeatDuration.Contains(g2sSysTrayApp.Properties.Resources.Indefinitely))
                    eventParameters += " /ri " + repeattasklength + " /du " + durationlength;
                else
                    eventParameters += " /ri " + repeattasklength;
            }

            return eventParameters;
        }

        /// <summary>
        /// Start the creating of the task for Episync Schedule.
        /// </summary>
        /// <param name="eventParameter">The arguments passed to schtasks</param>
        /// <returns>A Boolean value TRUE or FALSE depending on the events success.</returns>
        private bool createScheduleTask(string eventParameter)
        {
            // Runs schtasks.exe with no window and waits for it, and exit code 0 is the only
            // success. UseShellExecute must be false for the stream redirection below. If the
            // process cannot start, Start throws and ScheduleNewEvent returns false.
            Process schtask = new Process();
            schtask.StartInfo.FileName = "schtasks.exe";
            schtask.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("SYSTEMROOT") + "\\system32\\";
            schtask.StartInfo.CreateNoWindow = true;
            schtask.StartInfo.UseShellExecute = false;
            schtask.StartInfo.RedirectStandardOutput = false;
            schtask.StartInfo.RedirectStandardError = false;
            schtask.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            schtask.StartInfo.ErrorDialog = true;
            schtask.StartInfo.Verb = "Open";
            schtask.EnableRaisingEvents = true;

            schtask.StartInfo.Arguments = eventParameter;

            // This later setting overrides the false above, so standard error is piped and read
            // below.
            schtask.StartInfo.RedirectStandardError = true;
            schtask.StartInfo.RedirectStandardInput = false;

            schtask.Start();

            // Standard error is read to the end before WaitForExit so schtasks cannot block on a
            // full pipe. The text is discarded.
            schtask.StandardError.ReadToEnd();
            schtask.WaitForExit();
            // The exit code is read before Dispose, which releases the process handle.
            int exitCode = schtask.ExitCode;
            schtask.Dispose();

            if (exitCode == 0)
                return true;
            else
                return false;
        }
        #endregion

        #region ViewModelValidation
        /// <summary>
        /// Null means the object as a whole has no error. All messages come per property from the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Called by data binding with a property name. Returns that field's message, or an empty
        /// string when the field is valid, and adds or removes the field's code in InvalidField as
        /// it does so. Codes change only when a property is queried, so InvalidField reflects each
        /// field as of its last query.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String result = "";

                if (columnName.Equals("ScheduleName"))
                {
                    if (string.IsNullOrEmpty(ScheduleName))
                    {
                        result = g2sSysTrayApp.Properties.Resources.SchedulenameRequiredMsg;

                        if (!InvalidField.Contains(39))
                            InvalidField.Add(39);
                    }
                    else
                    {
                        if (InvalidField.Contains(39))
                            InvalidField.Remove(39);
                    }
                }

                if (columnName.Equals("RecurDays"))
                {
                    // Code 44 applies only to Daily and Weekly schedules. For other types it is
                    // cleared even when RecurDays is empty.
                    if (ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Daily) || ScheduleType.Equals(g2sSysTrayApp.Properties.Resources.Weekly))
                    {
                        if (string.IsNullOrEmpty(RecurDays))
                        {
                            result = g2sSysTrayApp.Properties.Resources.RecursionfrequencyRequiredMsg;

                            if (!InvalidField.Contains(44))
                                InvalidField.Add(44);
                        }
                        else
                        {
                            if (InvalidField.Contains(44))
                                InvalidField.Remove(44);
                        }
                    }
                    else
                    {
                        if (InvalidField.Contains(44))
                            InvalidField.Remove(44);
                    }
                }

                if (columnName.Equals("UserName"))
                {
                    // UserName is required only on XP, where it becomes /ru. On other systems code
                    // 48 is cleared.
                    if (CurrentOS.Equals("XP"))
                    {
                        if (string.IsNullOrEmpty(UserName))
                        {
                            result = g2sSysTrayApp.Properties.Resources.EmptyValueMsg;

                            if (!InvalidField.Contains(48))
                                InvalidField.Add(48);
                        }
                        else
                        {
                            if (InvalidField.Contains(48))
                                InvalidField.Remove(48);
                        }
                    }
                    else
                    {
                        if (InvalidField.Contains(48))
                            InvalidField.Remove(48);
                    }
                }

                // WatcherFolder (code 40) feeds both the config file name and the -path value in
                // createGbftpArguments.
                if (columnName.Equals("WatcherFolder"))
                {
                    if (string.IsNullOrEmpty(WatcherFolder))
                    {
                        if (!InvalidField.Contains(40))
                            InvalidField.Add(40);

                        result = g2sSysTrayApp.Properties.Resources.SelectGabattoFolderMsg;
                    }
                    else
                    {
                        if (InvalidField.Contains(40))
                            InvalidField.Remove(40);
                    }
                }

                // Action (code 41) is checked only for being nonempty.
                if (columnName.Equals("Action"))
                {
                    if (string.IsNullOrEmpty(Action))
                    {
                        if (!InvalidField.Contains(41))
                            InvalidField.Add(41);

                        result = g2sSysTrayApp.Properties.Resources.ActionRequiredMsg;
                    }
                    else
                    {
                        if (InvalidField.Contains(41))
                            InvalidField.Remove(41);
                    }
                }

                if (columnName.Equals("RepeatTime"))
                {
                    // RepeatTime (code 46) and RepeatDuration (code 47) are required only while
                    // IsRepeatTask is set. Otherwise their codes are cleared.
                    if (IsRepeatTask)
                    {
                        if (string.IsNullOrEmpty(RepeatTime))
                        {
                            if (!InvalidField.Contains(46))
                                InvalidField.Add(46);

                            result = g2sSysTrayApp.Properties.Resources.RepeatIntervalRequiredMsg;
                        }
                        else
                        {
                            if (InvalidField.Contains(46))
                                InvalidField.Remove(46);
                        }
                    }
                    else
                    {
                        if (InvalidField.Contains(46))
                            InvalidField.Remove(46);
                    }
                }

                if (columnName.Equals("RepeatDuration"))
                {
                    if (IsRepeatTask)
                    {
                        if (string.IsNullOrEmpty(RepeatDuration))
                        {
                            if (!InvalidField.Contains(47))
                                InvalidField.Add(47);

                            result = g2sSysTrayApp.Properties.Resources.RepeatDurationRequiredMsg;
                        }
                        else
                        {
                            if (InvalidField.Contains(47))
                                InvalidField.Remove(47);
                        }
                    }
                    else
                    {
                        if (InvalidField.Contains(47))
                            InvalidField.Remove(47);
                    }
                }

                return result;
            }
        }
        #endregion
    }
}
