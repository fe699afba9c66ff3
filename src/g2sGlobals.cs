/*
 * Static settings shared across the tray app. Broker connection fields are filled in elsewhere,
 * and several fields hold process ids of launched helper processes. Per-user data and installer
 * paths are built from environment variables, alongside download addresses and the request
 * separator token. Every initialized field is computed once, on first use of the class, so later
 * changes to those environment variables are not seen during the run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.IO.Pipes;

namespace g2sSysTrayApp
{
    public static class g2sGlobals
    {
        public static string gMasterBrokerIP;
        public static string gMasterBrokerProtocol;
        public static string gMasterBrokerPort;

        public static int puttyPid;
        public static int puttyPid2;
        public static int puttyPid3;
        public static int puttyPid4;

        public static string gabattoPath = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\";
        public static string CNWFolderFile = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\cnwfolder.txt";
        /// <summary>
        /// Plain concatenation, so the GBDIR value must already end with a backslash for bin\\ to
        /// land inside that directory.
        /// </summary>
        public static string executablePath = Environment.GetEnvironmentVariable("GBDIR") + "bin\\";
        /// <summary>
        /// Evaluated once at type initialization; if the bin directory is missing,
        /// Directory.GetFiles throws, which surfaces as a TypeInitializationException on first
        /// access to any member.
        /// </summary>
        public static bool PPKexist= Directory.GetFiles(Environment.GetEnvironmentVariable("GBDIR") + "bin", "*.ppk", SearchOption.TopDirectoryOnly).Length > 0;

        /// <summary>
        /// Only the culture names ja and ja-JP give jpn; any other culture name gives eng.
        /// </summary>
        public static string runningOSlocale = CultureInfo.CurrentCulture.Name.Equals("ja") || CultureInfo.CurrentCulture.Name.Equals("ja-JP") ? "jpn" : "eng";


        /// <summary>
        /// Each local installer path pairs with the download address below that has the same
        /// suffix.
        /// </summary>
        public static string g2sFile_JPN = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\g2s_JPN.msi";
        public static string g2s4x64File_JPN = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\g2s4x64_JPN.msi";
        public static string g2sFile = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\g2s.msi";
        public static string g2s4x64File = Environment.GetEnvironmentVariable("AppData") + "\\zentabex\\gabatto\\g2s4x64.msi";

        public static string uri4g2s= "http://www.vendor.example/product/gabatto/download/dist/g2s.msi";
        public static string uri4g2s4x64 = "http://www.vendor.example/product/gabatto/download/dist/g2s4x64.msi";
        public static string uri4g2s_JPN = "http://www.vendor.example/product/gabatto/download/dist/g2s_JPN.msi";
        public static string uri4g2s4x64_JPN = "http://www.vendor.example/product/gabatto/download/dist/g2s4x64_JPN.msi";

        public static string gbDriveURI = "drive.google.com";
        public static string URLof3i = "www.vendor.example";

        /// <summary>
        /// Separator token; being multi-character, it can sit in text that already uses '|' as a
        /// field separator.
        /// </summary>
        public static string g2sSEP = "(!g2sSep!)";
        public static int puttyPid5 = 0;
    }
}
