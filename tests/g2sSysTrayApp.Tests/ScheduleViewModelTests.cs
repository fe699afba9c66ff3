/*
 * Drives g2sScheduleViewModel.ScheduleNewEvent and reads back the schtasks arguments it logs, one
 * per line, to the file named by SCHTASKS_LOG. Refused input must set exactly one InvalidField
 * entry and create no log. Accepted input must produce the exact /create argument list.
 */
using System;
using System.IO;
using g2sSysTrayApp.Properties;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class ScheduleViewModelTests
    {
        private static g2sScheduleViewModel newSchedule(string log)
        {
            // Set before the view model is built, so each test's arguments go to its own file.
            Environment.SetEnvironmentVariable("SCHTASKS_LOG", log);
            g2sScheduleViewModel schedule = new g2sScheduleViewModel(new g2sConfigModel(Path.Combine(TestEnvironment.Root, "no-such-cnwfolder.txt")));
            schedule.ScheduleName = "Nightly";
            schedule.WatcherFolder = @"C:\Work Dir\proj";
            schedule.Action = Resources.LocalRemoteMirror;
            schedule.EventDate = "3/7/2024";
            // No Hour and no ScheduleType are set here, so a schedule from this helper alone lacks
            // a time, which the noTime case relies on.
            schedule.CurrentOS = "eng";
            return schedule;
        }

        [Fact]
        public void RefusesAMissingNameDateTimeOrWeekday()
        {
            string log = Path.Combine(TestEnvironment.Root, "schtasks-refused.log");
            g2sScheduleViewModel noName = newSchedule(log);
            noName.ScheduleName = "";
            // Hour is set so that the name is the only thing missing.
            noName.Hour = 9;
            Assert.Equal(Resources.SchedulenameRequiredMsg, noName["ScheduleName"]);
            g2sScheduleViewModel noDate = newSchedule(log);
            noDate.EventDate = "";
            g2sScheduleViewModel noTime = newSchedule(log);
            g2sScheduleViewModel noDay = newSchedule(log);
            noDay.Hour = 9;
            // Weekly with no weekday ticked.
            noDay.ScheduleType = Resources.Weekly;

            Assert.False(noName.ScheduleNewEvent(""));
            Assert.False(noDate.ScheduleNewEvent(""));
            Assert.False(noTime.ScheduleNewEvent(""));
            Assert.False(noDay.ScheduleNewEvent(""));

            Assert.Equal(new[] { 39 }, noName.InvalidField);
            Assert.Equal(new[] { 42 }, noDate.InvalidField);
            Assert.Equal(new[] { 43 }, noTime.InvalidField);
            Assert.Equal(new[] { 45 }, noDay.InvalidField);
            // None of the refused requests may reach schtasks, so the shared log file must not
            // exist.
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void WeeklyRepeatingTaskGivesSchtasksItsArguments()
        {
            string log = Path.Combine(TestEnvironment.Root, "schtasks-weekly.log");
            g2sScheduleViewModel schedule = newSchedule(log);
            schedule.ScheduleType = Resources.Weekly;
            schedule.RecurDays = "2";
            schedule.HasMonday = true;
            schedule.HasWednesday = true;
            schedule.Hour = 9;
            schedule.Minutes = 5;
            schedule.IsRepeatTask = true;
            schedule.RepeatTime = "15 minutes";
            schedule.RepeatDuration = "1 hour";

            Assert.True(schedule.ScheduleNewEvent(""));

            string gbdir = Environment.GetEnvironmentVariable("GBDIR");
            // The config name comes from the watched folder path: C:\Work Dir\proj gives
            // C_Work_Dir_proj_put.config. Hour 9 and minutes 5 become 09:05:00, 3/7/2024 becomes
            // 03/07/2024, "15 minutes" gives /ri 15 and "1 hour" gives /du 01:00.
            Assert.Equal(new[]
            {
                "/create", "/tn", "Nightly", "/tr",
                "\"" + gbdir + "bin\\gbftp.exe\" -f \"" + TestEnvironment.Root + "\\zentabex\\gabatto\\C_Work_Dir_proj_put.config\" -mir -bg -path \"C:\\Work Dir\\proj\"",
                "/sc", "weekly", "/mo", "2", "/d", "Mon,Wed", "/st", "09:05:00", "/sd", "03/07/2024", "/ri", "15", "/du", "01:00",
            }, File.ReadAllLines(log));
        }

        [Fact]
        public void DriveRootStaysInsideItsQuotes()
        {
            string log = Path.Combine(TestEnvironment.Root, "schtasks-root.log");
            g2sScheduleViewModel schedule = newSchedule(log);
            schedule.WatcherFolder = @"C:\";
            schedule.Hour = 9;

            Assert.True(schedule.ScheduleNewEvent(""));

            string gbdir = Environment.GetEnvironmentVariable("GBDIR");
            // The root C:\ is passed as C:\\ so its trailing backslash does not escape the closing
            // quote on the command line. With no ScheduleType set, the task runs once.
            Assert.Equal(new[]
            {
                "/create", "/tn", "Nightly", "/tr",
                "\"" + gbdir + "bin\\gbftp.exe\" -f \"" + TestEnvironment.Root + "\\zentabex\\gabatto\\C__put.config\" -mir -bg -path \"C:\\\\\"",
                "/sc", "once", "/st", "09:00:00", "/sd", "03/07/2024",
            }, File.ReadAllLines(log));
        }
    }
}
