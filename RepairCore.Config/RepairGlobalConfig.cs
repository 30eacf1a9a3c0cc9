/*
 * Provides one shared, lazily created settings object whose download address property callers can
 * read or replace at run time.
 */
using System;

namespace RepairCore.Config
{
    public class RepairGlobalConfig
    {
        /// <summary>
        /// Lazy's default thread-safe mode builds exactly one instance, even when threads read
        /// Instance concurrently.
        /// </summary>
        private static readonly Lazy<RepairGlobalConfig> _instance = new Lazy<RepairGlobalConfig>(() => new RepairGlobalConfig());
        public static RepairGlobalConfig Instance => _instance.Value;
        public string DllRepairDownloadUrl { get; set; } = "http://scannerfeedback.downloads.example/dllrepair";

        private RepairGlobalConfig() { }
    }
}
