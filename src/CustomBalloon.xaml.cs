using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using H.NotifyIcon;

using System.Windows.Media.Animation;


namespace g2sSysTrayApp
{
    public partial class CustomBalloon
    {
        /// <summary>
        /// Set by OnBalloonClosing.
        /// </summary>
        private bool isClosing;
        public CustomBalloonViewModel cbvm;
        public CustomBalloon(string message, string title)
        {
            this.InitializeComponent();

            //the close operation is handled internally.
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            cbvm = new CustomBalloonViewModel(message, title);
            DataContext = cbvm;
        }

        /// <summary>
        /// Marking the event handled keeps the balloon open. The popup is closed only in
        /// OnFadeOutCompleted.
        /// </summary>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            //if you don't want the ballon to close, handle the event
            e.Handled = true;

            isClosing = true;
        }

        //the storyboard completed, so the balloon can be closed.
        private void OnFadeOutCompleted(object sender, System.EventArgs e)
        {
            // Assumes the balloon is hosted directly in a Popup. Any other parent makes this cast
            // throw.
            Popup pp = (Popup)this.Parent;
            pp.IsOpen = false;
        }
    }
}
