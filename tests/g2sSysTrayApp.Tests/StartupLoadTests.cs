/*
 * Writes a folder list naming two folders, plus their get and put files, then checks what the
 * g2sConfigModel constructor loads and what it writes back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class StartupLoadTests
    {
        [Fact]
        public void LoadsEachListedFolderAndCompletesItsFiles()
        {
            string folder = TestEnvironment.NewWorkFolder();
            File.WriteAllLines(Utility.getFilePath(folder, "get"), new[] { "cmd=get", "protocol=ftps", "ip=127.0.0.1", "port=990", "dir=/remote", "ldir=" + folder, "username=alice" });
            File.WriteAllLines(Utility.getFilePath(folder, "put"), new[] { "cmd=put", "protocol=ftps" });
            string shared = TestEnvironment.NewWorkFolder();
            File.WriteAllLines(Utility.getFilePath(shared, "get"), new[] { "cmd=get", "ldir=" + shared, @"readOnlySharedDir=C:\ro" });
            File.WriteAllLines(Utility.getFilePath(shared, "put"), new[] { "cmd=put", @"readOnlySharedDir=C:\ro" });
            string folderFile = Path.Combine(TestEnvironment.Root, "startup-cnwfolder.txt");
            // Each line is folder=pid; the empty last line yields no folder.
            File.WriteAllLines(folderFile, new[] { folder + "=1234", shared + "=0", "" });

            g2sConfigModel model = new g2sConfigModel(folderFile);

            Assert.Equal(2, model.configData.Count);
            Assert.Equal(@"C:\ro", model.configData[1].ReadOnlySharedDir);
            // The shared folder keeps its own readOnlySharedDir value, and no empty entry is added
            // to its get file.
            Assert.DoesNotContain("readOnlySharedDir=", File.ReadAllLines(Utility.getFilePath(shared, "get")));
            g2sConfig config = model.configData[0];
            Assert.Equal("ftps", config.Protocol);
            Assert.Equal("127.0.0.1", config.Ip);
            Assert.Equal("990", config.Port);
            Assert.Equal("/remote", config.Dir);
            Assert.Equal(folder, config.Ldir);
            Assert.Equal("alice", config.Username);
            // The first folder had no readOnlySharedDir line, so its value is empty and the key is
            // added to both its files.
            Assert.Equal("", config.ReadOnlySharedDir);
            // The 1234 in the list is not taken; the pid reads as 0.
            Assert.Equal("0", config.Watcherpid);
            Assert.Contains("readOnlySharedDir=", File.ReadAllLines(Utility.getFilePath(folder, "get")));
            Assert.Contains("readOnlySharedDir=", File.ReadAllLines(Utility.getFilePath(folder, "put")));
            // The folder's cFileList file is created with the fixed write time this assertion
            // names.
            Assert.Equal(new DateTime(1981, 1, 1), File.GetLastWriteTimeUtc(Utility.getFilePath(folder, "cFileList")));
        }
    }
}
