using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Enterprise.Tests
{
    internal static class TestFolders
    {
        private static string folder;

        /// <summary> Before any test runs, the user's folders (off Windows) and the temp folder point into a fresh folder, removed at the end. </summary>
        [ModuleInitializer]
        internal static void UseFreshFolders()
        {
            if (folder != null) return;
            folder = Path.Combine(Path.GetTempPath(), "enterprise-tests-" + Guid.NewGuid().ToString("N"));
            // One folder each: the code appends "\\name" to some, which off Windows names a sibling.
            foreach (string name in new[] { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "TMPDIR", "TMP", "TEMP" })
                Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(folder, name)).FullName);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { Directory.Delete(folder, true); } catch (IOException) { } };
        }
    }
}
