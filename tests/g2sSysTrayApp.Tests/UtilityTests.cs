/*
 * Checks two helpers against fixed examples: Utility.getFilePath, which names each per-folder file
 * inside g2sGlobals.gabattoPath, and the default ignore lists built by
 * g2sConfigModel.createConfigData, which Utility.tokenizeIgnoreList turns into regex patterns.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void GetFilePathNamesEachFileAfterTheMangledFolder()
        {
            // The drive colon is dropped and backslashes and spaces become underscores, so C:\Work
            // Dir\proj becomes C_Work_Dir_proj.
            string prefix = g2sGlobals.gabattoPath + "C_Work_Dir_proj";

            Assert.Equal(prefix + "_get.config", Utility.getFilePath(@"C:\Work Dir\proj", "get"));
            Assert.Equal(prefix + "_put.config", Utility.getFilePath(@"C:\Work Dir\proj", "put"));
            Assert.Equal(prefix + "_gberror.txt", Utility.getFilePath(@"C:\Work Dir\proj", "err"));
            Assert.Equal(prefix + "_gberror_history.txt", Utility.getFilePath(@"C:\Work Dir\proj", "errHistory"));
            Assert.Equal(prefix + "_history.txt", Utility.getFilePath(@"C:\Work Dir\proj", "history"));
            Assert.Equal(prefix + "_history_archive", Utility.getFilePath(@"C:\Work Dir\proj", "archive"));
            Assert.Equal(prefix + "_createdFileList.txt", Utility.getFilePath(@"C:\Work Dir\proj", "cFileList"));
            // The eFileList kind adds no suffix, only the .txt extension.
            Assert.Equal(prefix + ".txt", Utility.getFilePath(@"C:\Work Dir\proj", "eFileList"));
            // A UNC path loses its leading backslashes, giving server_share_dir.
            Assert.Equal(g2sGlobals.gabattoPath + "server_share_dir_get.config", Utility.getFilePath(@"\\server\share\dir", "get"));
        }

        [Fact]
        public void DefaultIgnorePatternsMatchWhatTheyNameAndNoMore()
        {
            g2sConfigModel model = new g2sConfigModel("no-such-cnwfolder.txt");
            model.createConfigData(TestEnvironment.NewWorkFolder());
            // Ignore and Ignore_dir are each a '|'-separated list of tokens.
            Regex[] files = Utility.tokenizeIgnoreList(model.configData[0].Ignore.Split('|')).Select(p => new Regex(p)).ToArray();
            Regex[] folders = Utility.tokenizeIgnoreList(model.configData[0].Ignore_dir.Split('|')).Select(p => new Regex(p)).ToArray();

            foreach (string name in new[] { "~$report.docx", "^draft", "_rev12", ".git", "build.log", "a.tmp", "lib.so", "setup.exe", "desktop.ini" })
                Assert.Contains(files, r => r.IsMatch(name));
            // These names show the patterns are anchored and literal: a.login escapes the log
            // rule, and desktopXini shows the dot is not a wildcard.
            foreach (string name in new[] { "report.docx", "catalog.txt", "a.login", "desktopXini", "main.c", "tmp", "x~" })
                Assert.DoesNotContain(files, r => r.IsMatch(name));
            Assert.Contains(folders, r => r.IsMatch("cache.TMP"));
            // Folder matching is case-sensitive: cache.TMP matches, while cache.tmp and a bare TMP
            // do not.
            Assert.DoesNotContain(folders, r => r.IsMatch("cache.tmp") || r.IsMatch("TMP"));
        }
    }
}
