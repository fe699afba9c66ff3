using System;
using System.ComponentModel;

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
        /// Sends the registration to the broker; true when it accepted the key.
        /// </summary>
        public bool RegisterLicenseKey(string password)
        {
            throw new NotImplementedException();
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
