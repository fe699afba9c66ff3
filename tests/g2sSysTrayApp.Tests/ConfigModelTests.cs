/*
 * Exercises g2sConfigModel against real files in fresh work folders. It covers rewriting a
 * folder's get file and deriving its put file, a create-then-read round trip, the watched-folder
 * list with watcher pids, history parsing, and locked files fed in through g2sNamedPipeServer.
 * Each model starts with no folders, so configData holds only what a test adds.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class ConfigModelTests
    {
        /// <summary>
        /// Points at a folder list file these tests never write.
        /// </summary>
        private static g2sConfigModel emptyModel()
        {
            return new g2sConfigModel(Path.Combine(TestEnvironment.Root, "no-such-cnwfolder.txt"));
        }

        [Fact]
        public void SaveConfigRewritesKnownKeysInPlaceAndWritesThePutFile()
        {
            string folder = TestEnvironment.NewWorkFolder();
            g2sConfigModel model = emptyModel();
            model.createConfigData(folder);
            // The comment, custom=kept and the trailing empty line have no field in the model and
            // must survive the rewrite unchanged.
            File.WriteAllLines(Utility.getFilePath(folder, "get"), new[] { "cmd=get", "protocol=ftp", "dir=/old", "# kept", "custom=kept", "ip=", "" });
            model.configData[0].Protocol = "smb";
            // An empty remote dir is written as "/".
            model.configData[0].Dir = "";
            model.configData[0].Ip = "127.0.0.1";

            model.SaveConfig(0);

            Assert.Equal(new[] { "cmd=get", "protocol=smb", "dir=/", "# kept", "custom=kept", "ip=127.0.0.1", "" }, File.ReadAllLines(Utility.getFilePath(folder, "get")));
            // The put file gets the same lines with only the first changed to cmd=put.
            Assert.Equal(new[] { "cmd=put", "protocol=smb", "dir=/", "# kept", "custom=kept", "ip=127.0.0.1", "" }, File.ReadAllLines(Utility.getFilePath(folder, "put")));
        }

        [Fact]
        public void CreateConfigWritesEverySettingThatReadConfigReadsBack()
        {
            string folder = TestEnvironment.NewWorkFolder();
            g2sConfigModel model = emptyModel();
            model.createConfigData(folder);
            g2sConfig created = model.configData[0];

            model.CreateConfig(0);
            g2sConfigModel reader = emptyModel();
            reader.ReadConfig(folder);

            g2sConfig read = Assert.Single(reader.configData);
            // Every string property of g2sConfig must survive CreateConfig followed by ReadConfig
            // in a second model, so a setting written but not read back, or the reverse, fails
            // here by name.
            foreach (var property in typeof(g2sConfig).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                Assert.True(Equals(property.GetValue(created), property.GetValue(read)), property.Name + " was not read back");
            }
            Assert.Equal("0", read.Relaydload);
            Assert.Equal("cmd=put", File.ReadAllLines(Utility.getFilePath(folder, "put"))[0]);
        }

        [Fact]
        public void SaveCNWFolderFileListsEachFolderWithItsWatcherPid()
        {
            string first = TestEnvironment.NewWorkFolder();
            string second = TestEnvironment.NewWorkFolder();
            g2sConfigModel model = emptyModel();
            model.createConfigData(first);
            model.CreateConfig(0);
            model.createConfigData(second);
            model.CreateConfig(1);
            // The first folder's pid is never set and is written as 0.
            model.configData[1].Watcherpid = "4321";

            model.SaveCNWFolderFile();

            Assert.Equal(new[] { first + "=0", second + "=4321" }, File.ReadAllLines(g2sGlobals.CNWFolderFile));
            // Reading the list back gives the folders in file order, with the pid part stripped
            // from Ldir.
            Assert.Equal(new[] { first, second }, new g2sConfigModel(g2sGlobals.CNWFolderFile).configData.Select(c => c.Ldir));
        }

        [Fact]
        public void HistoryIsNewestFirstAndDropsMalformedLines()
        {
            string folder = TestEnvironment.NewWorkFolder();
            File.WriteAllLines(Utility.getFilePath(folder, "history"), new[]
            {
                "86400|Upload|a.txt",
                "no separators here",
                "172800|Download|b.txt|more",
                "yesterday|Delete|c.txt",
                "259200|Delete|c.txt",
            });
            g2sConfigModel model = emptyModel();

            model.computeHistory(folder);

            // Only lines with three fields and a numeric time are kept: the line without
            // separators, the four-field line and the non-numeric time are dropped. The rest come
            // newest first.
            Assert.Equal(new[] { "Delete c.txt", "Upload a.txt" }, model.historyData[folder].Select(h => h.Event + " " + h.Item));
            // 259200 seconds is exactly three days after the Unix epoch; the date is compared in
            // local time.
            Assert.Equal(new DateTime(1970, 1, 4, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), model.historyData[folder][0].Date);
        }

        [Fact]
        public void LockedFilesAddedAndRemovedThroughThePipeServerAreListedPerFolder()
        {
            string folder = TestEnvironment.NewWorkFolder();
            string other = TestEnvironment.NewWorkFolder();
            g2sConfigModel model = emptyModel();
            g2sNamedPipeServer server = new g2sNamedPipeServer(model, new g2sConfigViewModel(model, new GCSModel(), new GDriveModel()), new GDriveModel());

            server.modifyMMFEntry("A", folder + @"\a.txt");
            server.modifyMMFEntry("A", folder + @"\b.txt");
            server.modifyMMFEntry("A", folder + @"\b.txt");
            server.modifyMMFEntry("A", other + @"\c.txt");
            // R removes a path added with A, and adding b.txt twice lists it once; each folder's
            // list holds only paths under it.
            server.modifyMMFEntry("R", folder + @"\a.txt");
            model.computeLockedFile(folder);
            model.computeLockedFile(other);

            Assert.Equal(new[] { folder + @"\b.txt" }, model.lockedFileData[folder].Select(l => l.Item));
            Assert.Equal(new[] { other + @"\c.txt" }, model.lockedFileData[other].Select(l => l.Item));
            // The lock date must fall between five minutes before and one minute after the
            // present.
            Assert.InRange(model.lockedFileData[folder][0].Date, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
        }
    }
}
