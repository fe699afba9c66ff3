namespace g2sSysTrayApp
{
    /// <summary>
    /// Interaction logic for Schedule.xaml
    /// </summary>
    public partial class Schedule
    {
        private readonly g2sScheduleViewModel g2sSVM;

        public Schedule(g2sScheduleViewModel g2sSVM)
        {
            InitializeComponent();
            this.g2sSVM = g2sSVM;
            DataContext = g2sSVM;
        }
    }
}
