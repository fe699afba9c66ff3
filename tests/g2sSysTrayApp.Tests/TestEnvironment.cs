using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The program keeps its state in static fields and shared files, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace g2sSysTrayApp.Tests
{
    /// <summary>
    /// Points AppData, APPDATA, GBDIR and SYSTEMROOT at a new temporary folder before any test
    /// touches g2sGlobals, whose static fields read them once.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static string Root;

        /// <summary>The folder that holds the config, history and folder files.</summary>
        internal static string GabattoDir
        {
            get { return Path.Combine(Root, "zentabex", "gabatto"); }
        }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Path.Combine(Path.GetTempPath(), "g2sTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(GabattoDir);
            Directory.CreateDirectory(Path.Combine(Root, "gb", "bin"));
            Environment.SetEnvironmentVariable("AppData", Root);
            Environment.SetEnvironmentVariable("APPDATA", Root);
            Environment.SetEnvironmentVariable("GBDIR", Path.Combine(Root, "gb") + "/");
            Environment.SetEnvironmentVariable("SYSTEMROOT", Root);
            // schtasks starts in SYSTEMROOT + "\\system32\\", a working folder that MONO_IOMAP does
            // not map, so a folder of that very name must exist; mkdir makes it unmapped.
            Process.Start(new ProcessStartInfo("mkdir", "'" + Root + "/system32\\'") { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// A new work folder's path as Windows writes it; the program only mangles it into the
        /// names of its files, so the folder itself need not exist.
        /// </summary>
        internal static string NewWorkFolder()
        {
            return @"C:\Work Dir\" + Guid.NewGuid().ToString("N");
        }
    }
}
