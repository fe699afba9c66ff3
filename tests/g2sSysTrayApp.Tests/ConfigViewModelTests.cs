/*
 * Checks that g2sConfigViewModel builds its two history charts from a folder's history file:
 * counts per event type and counts per day.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class ConfigViewModelTests
    {
        private static long unixSeconds(DateTime local)
        {
            // Unix seconds from a local time, so the history lines decode back to these local
            // days.
            return (long)(local.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        [Fact]
        public void HistoryChartsCountEachEventAndEachDay()
        {
            string folder = TestEnvironment.NewWorkFolder();
            DateTime day1 = new DateTime(2024, 3, 5, 10, 0, 0);
            DateTime day2 = new DateTime(2024, 3, 6, 9, 30, 0);
            File.WriteAllLines(Utility.getFilePath(folder, "history"), new[]
            {
                unixSeconds(day1) + "|Upload|" + folder + @"\a.txt",
                unixSeconds(day1.AddHours(1)) + "|Upload|" + folder + @"\b.txt",
                unixSeconds(day2) + "|Delete|" + folder + @"\a.txt",
            });
            g2sConfigModel model = new g2sConfigModel(Path.Combine(TestEnvironment.Root, "no-such-cnwfolder.txt"));
            g2sConfigViewModel viewModel = new g2sConfigViewModel(model, new GCSModel(), new GDriveModel());
            Assert.Equal("", viewModel.nonSynchedCNWFolder);

            viewModel.computeHistoryGridData(folder);

            // Event order is not asserted, hence the sort. The day chart is checked in order,
            // newest day first: day1 has two uploads an hour apart and day2 one delete.
            Assert.Equal(new[] { "Delete:1", "Upload:2" }, viewModel.FileChartData.Select(c => c.Item + ":" + c.Occurance).OrderBy(s => s));
            Assert.Equal(new[] { day2.ToShortDateString() + ":1", day1.ToShortDateString() + ":2" }, viewModel.EventChartData.Select(c => c.Item + ":" + c.Occurance));
        }
    }
}
