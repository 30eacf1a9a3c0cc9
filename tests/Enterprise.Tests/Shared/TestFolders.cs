using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Enterprise.Tests
{
    internal static class TestFolders
    {
        private static string folder;

        /// <summary>
        /// Before any test starts the product's code, the user's folders (settings, application data, documents,
        /// desktop; off Windows they follow these variables) and the temp folder point at a fresh folder of the
        /// tests' own, removed when the run ends. The first call does it; later calls do nothing.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshFolders()
        {
            if (folder != null) return;
            folder = Path.Combine(Path.GetTempPath(), "enterprise-tests-" + Guid.NewGuid().ToString("N"));
            // One folder each, inside the fresh one: the code appends "\\name" to some of them, which off Windows is a sibling.
            foreach (string name in new[] { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "TMPDIR", "TMP", "TEMP" })
                Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(folder, name)).FullName);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { Directory.Delete(folder, true); } catch (IOException) { } };
        }
    }
}
