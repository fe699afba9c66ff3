/*
 * Declares the routed commands used by the application's interface, each a single static
 * RoutedCommand instance shared by every element that refers to it. A RoutedCommand holds no logic
 * of its own: executing one routes through the element tree and does nothing until a
 * CommandBinding for that exact instance handles it. Handlers and command sources must therefore
 * refer to these same fields.
 */
using System.Windows.Input;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Every field is created once, when the class is first used, and the class has no other
    /// members.
    /// </summary>
    public static class g2sCommands
    {
        /// <summary>
        /// The fields are public and not readonly, so any code can replace an instance. Bindings
        /// made to the old instance would then no longer match the new one.
        /// </summary>
        public static RoutedCommand setSettingsVisibility = new RoutedCommand();
        public static RoutedCommand setShowHideBalloon = new RoutedCommand();
        public static RoutedCommand saveConfiguration = new RoutedCommand();
        public static RoutedCommand AddFileFilter = new RoutedCommand();
        public static RoutedCommand RemoveFileFilter = new RoutedCommand();
        public static RoutedCommand AddFolderFilter = new RoutedCommand();
        public static RoutedCommand RemoveFolderFilter = new RoutedCommand();
        public static RoutedCommand OpenProcess = new RoutedCommand();
        public static RoutedCommand RegisterLicenseKeyInstance = new RoutedCommand();
        public static RoutedCommand ExitRegisterLicenseKey = new RoutedCommand();
        public static RoutedCommand ScheduleNewEvent = new RoutedCommand();
        public static RoutedCommand ExitScheduleEvent = new RoutedCommand();
        public static RoutedCommand DataTransfer = new RoutedCommand();
        public static RoutedCommand AddCNWFolder = new RoutedCommand();
        public static RoutedCommand RemoveCNWFolder = new RoutedCommand();
        public static RoutedCommand FolderBrowserDialog = new RoutedCommand();
        public static RoutedCommand StartCNW = new RoutedCommand();
        public static RoutedCommand StopCNW = new RoutedCommand();
        public static RoutedCommand ExitApplication = new RoutedCommand();

        public static RoutedCommand OpenGCSUserPopup = new RoutedCommand();
        public static RoutedCommand AuthenticateGCSUserPopup = new RoutedCommand();
        public static RoutedCommand CloseGCSUserPopup = new RoutedCommand();
        public static RoutedCommand GCSUserToRight = new RoutedCommand();
        public static RoutedCommand GCSUserToLeft = new RoutedCommand();
        public static RoutedCommand AddRemoveGCSCandidates = new RoutedCommand();
        public static RoutedCommand AddGCSUserToDb = new RoutedCommand();
        public static RoutedCommand OpenGCSInstancePopup = new RoutedCommand();
        public static RoutedCommand CloseGCSInstancePopup = new RoutedCommand();
        public static RoutedCommand StartGCSInstance = new RoutedCommand();
        public static RoutedCommand LeftClickTaskBarIconCmd = new RoutedCommand();
        public static RoutedCommand ShowChPwdPopUp = new RoutedCommand();
        public static RoutedCommand ChangeLDAPPwd = new RoutedCommand();
    }
}
