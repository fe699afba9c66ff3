/*
 * Binds the window's two routed commands to the view model that is also its DataContext. Register
 * sends the typed administrator password and closes only on success. Exit closes at once.
 */
using System.Windows.Input;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Interaction logic for RegisterLicenseKey.xaml
    /// </summary>
    public partial class RegisterLicenseKey
    {
        private readonly g2sRegisterLicenseKeyViewModel g2sLKVM;

        public RegisterLicenseKey(g2sRegisterLicenseKeyViewModel g2sLKVM)
        {
            InitializeComponent();
            this.g2sLKVM = g2sLKVM;
            DataContext = g2sLKVM;

            CommandBindings.Add(new CommandBinding(g2sCommands.RegisterLicenseKeyInstance, RegisterLicenseKeyInstance));
            CommandBindings.Add(new CommandBinding(g2sCommands.ExitRegisterLicenseKey, ExitRegisterLicenseKey));
        }

        private void RegisterLicenseKeyInstance(object sender, ExecutedRoutedEventArgs e)
        {
            // The PasswordBox value is handed over here rather than bound; on failure the window
            // stays open for another try.
            if (g2sLKVM.register(AdminPassword.Password))
            {
                Close();
            }
        }

        private void ExitRegisterLicenseKey(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
