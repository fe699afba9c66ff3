/*
 * Holds the email, licence key and instance name typed into the registration window and raises
 * PropertyChanged for each. register asks the broker through GCSModel. Only an answer equal to the
 * Professional or StandardLbl resource is written to the key file, after which GCSModel reloads it
 * and a balloon names the instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using g2sSysTrayApp.Properties;

namespace g2sSysTrayApp
{
    /// <summary>
    /// The Register License window's fields. Only the broker's answer registers a key.
    /// </summary>
    public class g2sRegisterLicenseKeyViewModel : INotifyPropertyChanged
    {
        private readonly GCSModel gcsM;
        private string _Email;
        private string _LicenseKey;
        private string _InstanceName;

        public event PropertyChangedEventHandler PropertyChanged;

        public g2sRegisterLicenseKeyViewModel(GCSModel gcsM)
        {
            this.gcsM = gcsM;
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; OnPropertyChanged("Email"); }
        }

        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; OnPropertyChanged("LicenseKey"); }
        }

        public string InstanceName
        {
            get { return _InstanceName; }
            set { _InstanceName = value; OnPropertyChanged("InstanceName"); }
        }

        /// <summary>
        /// Sends the registration to the broker. A licence type in its answer is kept in the key
        /// file with the administrator password; true then.
        /// </summary>
        public bool register(string password)
        {
            string type = gcsM.brokerRequest("register", "email", Email, "key", LicenseKey, "instance", InstanceName);
            // Any other answer shows the failure balloon and writes nothing.
            if (!type.Equals(Resources.Professional) && !type.Equals(Resources.StandardLbl))
            {
                MainWindow.main.createCustomBalloon(Resources.UnsuccessfulRegistrationMsg, Resources.ErrorMsg);
                return false;
            }

            // One line per registration, email|key|type|instance|password, with the password as
            // Base64 of its UTF-8 bytes. The file is appended to, so older lines for the same
            // instance stay. The folder must already exist, since AppendAllText creates no
            // directories.
            File.AppendAllText(Environment.GetEnvironmentVariable("APPDATA") + "\\zentabex\\gabatto\\.key",
                Email + "|" + LicenseKey + "|" + type + "|" + InstanceName + "|" + new MyBase64str("UTF-8").Encode(password) + Environment.NewLine, Encoding.Default);
            // Reloads GCSModel's key file data so the line just written takes effect.
            gcsM.populateKeyFileData();
            MainWindow.main.createCustomBalloon(InstanceName, Resources.CompletedMsg);
            return true;
        }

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
