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
        }
    }
}
