/*
 * Holds a set of string settings plus four values that announce their own changes. Most properties
 * are plain auto-properties that store a string and raise no event. LastSyncTime, Watcherpid,
 * Operation and OperationPID instead write a backing field and then call OnPropertyChanged. That
 * method raises PropertyChanged so that any listener, such as a data binding, can reread the new
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;


namespace g2sSysTrayApp
{
    public class g2sConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing fields are public, so assigning one directly changes the value without
        /// raising PropertyChanged, and listeners keep showing the old value.
        /// </summary>
        public String _LastSyncTime, _Watcherpid;
        public Int32 _Operation, _OperationPID;

        //g2S Parameters
        public String Protocol { get; set; }
        /// <summary>
        /// Auto-properties like this one raise no change event, so a listener bound to one of them
        /// does not refresh when code sets it after the binding reads it.
        /// </summary>
        public String Ip { get; set; }
        public String Port { get; set; }
        public String Dir { get; set; }
        public String Lip { get; set; }
        public String Ldir { get; set; }
        public String Filename { get; set; }
        public String Sub { get; set; }
        public String Sync { get; set; }
        public String Multi { get; set; }
        public String Pasv { get; set; }
        public String Epsv { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String Size { get; set; }
        public String Buff { get; set; }
        public String Queue { get; set; }
        public String Chunksize { get; set; }
        public String Type { get; set; }
        public String Resume { get; set; }
        public String Dio { get; set; }
        public String Timeout { get; set; }
        public String Threshold { get; set; }
        public String Preevent { get; set; }
        public String Postevent { get; set; }
        public String FileEncoding { get; set; }
        public String Relay { get; set; }
        public String Relaydload { get; set; }
        public String Envfile { get; set; }
        public String Verbose { get; set; }
        public String Sync_threshold { get; set; }
        public String Sync_timestamp { get; set; }
        public String Sizelimit { get; set; }
        public String Ignore { get; set; }
        public String Ignore_dir { get; set; }
        public String From { get; set; }
        public String To { get; set; }
        public String Proxy { get; set; }
        public String Proxyport { get; set; }
        public String Proxytype { get; set; }
        public String ProxyUser { get; set; }
        public String Proxypwd { get; set; }
        public String Auto { get; set; }
        public String Smbcopy { get; set; }
        public String Autoconvert { get; set; }
        public String Storage { get; set; }
        public String Instancename { get; set; }
        public String ReadOnlySharedDir { get; set; }
        public String FolderSize { get; set; }
        public String Nooffiles { get; set; }
        public String Nooffolders { get; set; }


        public String LastSyncTime
        {
            get
            {
                return _LastSyncTime;
            }
            set
            {
                _LastSyncTime = value;
                // The event fires on every set, even when the new value equals the old one. The
                // name string must match the property name exactly, or listeners filtering by name
                // will ignore it.
                OnPropertyChanged("LastSyncTime");
            }
        }

        public String Watcherpid
        {
            get
            {
                return _Watcherpid;
            }
            set
            {
                _Watcherpid = value;
                OnPropertyChanged("Watcherpid");
            }
        }

        public Int32 Operation
        {
            get
            {
                return _Operation;
            }
            set
            {
                _Operation = value;
                OnPropertyChanged("Operation");
            }
        }

        public Int32 OperationPID
        {
            get
            {
                return _OperationPID;
            }
            set
            {
                _OperationPID = value;
                OnPropertyChanged("OperationPID");
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each of the four notifying setters calls this after storing its value. It does nothing
        /// when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
