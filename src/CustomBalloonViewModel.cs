/*
 * Holds the message, display title and icon that a custom tray balloon binds to, all set in the
 * constructor from the message and title passed in. Each property setter raises PropertyChanged so
 * a bound view refreshes. The title argument is compared with resource strings to pick the icon,
 * then matched against four fixed keys to get a localized title. Any other title is shown
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace g2sSysTrayApp
{
    public class CustomBalloonViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Writing these backing fields directly skips the setters, so no change notification is
        /// raised.
        /// </summary>
        public string _BalloonMessage = null;
        public String _BalloonTitle;
        public BitmapImage _BalloonImage;
        public event PropertyChangedEventHandler PropertyChanged;

        public CustomBalloonViewModel(string message,string title)
        {
            BalloonMessage = message;

            // title must not be null, since calling Equals on it would throw. The icon is chosen
            // from the raw title before it is mapped, so a key such as "SyncUpload" gets the About
            // icon.
            if (title.Equals(Properties.Resources.LastSyncedPast24HMsg))
            {
                BalloonImage = new BitmapImage(new
               Uri(@"Images\Warning.png", UriKind.Relative));
            }
            else if (title.Equals(Properties.Resources.ErrorMsg))
            {
                BalloonImage = new BitmapImage(new
               Uri(@"Images\Error.png", UriKind.Relative));
            }
            else
            {
                BalloonImage = new BitmapImage(new
               Uri(@"Images\About.png", UriKind.Relative));
            }

            if (title.Equals("SyncUpload"))
            {
                BalloonTitle = Properties.Resources.LocalRemoteSync;
            }
            else if (title.Equals("SyncDownload"))
            {
                BalloonTitle = Properties.Resources.RemoteLocalSync;
            }
            else if (title.Equals("MirrorUpload"))
            {
                BalloonTitle = Properties.Resources.LocalRemoteMirror;
            }
            else if (title.Equals("MirrorDownload"))
            {
                BalloonTitle = Properties.Resources.RemoteLocalMirror;
            }
            else
            {
                // Titles that match no key are shown as given, including the warning and error
                // resource strings.
                BalloonTitle = title;
            }
        }

        public string BalloonMessage
        {
            get
            {
                return _BalloonMessage;
            }
            set
            {
                _BalloonMessage = value;
                OnPropertyChanged("BalloonMessage");
            }
        }

        public String BalloonTitle
        {
            get
            {
                return _BalloonTitle;
            }
            set
            {
                _BalloonTitle = value;
                OnPropertyChanged("BalloonTitle");
            }
        }

        public BitmapImage BalloonImage
        {
            get
            {
                return _BalloonImage;
            }
            set
            {
                _BalloonImage = value;
                OnPropertyChanged("BalloonImage");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
