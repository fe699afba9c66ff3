/*
 * Hosts the scheduling form over g2sScheduleViewModel and routes its two commands: create hands
 * the password box's text to ScheduleNewEvent, and exit closes without scheduling.
 */
using System.Windows;
using System.Windows.Input;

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

            CommandBindings.Add(new CommandBinding(g2sCommands.ScheduleNewEvent, ScheduleNewEvent));
            CommandBindings.Add(new CommandBinding(g2sCommands.ExitScheduleEvent, ExitScheduleEvent));
        }

        private void ScheduleNewEvent(object sender, ExecutedRoutedEventArgs e)
        {
            // A false result keeps the window open and shows only the generic error message under
            // the window title, so the entries can be corrected.
            if (g2sSVM.ScheduleNewEvent(XP.Password))
            {
                Close();
            }
            else
            {
                MessageBox.Show(Properties.Resources.ErrorMsg, Title);
            }
        }

        private void ExitScheduleEvent(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
