/*
 * Checks that RepairGlobalConfig hands out one shared instance with a fixed DLL-repair download
 * URL.
 */
using RepairCore.Config;
using Xunit;

namespace Enterprise.Tests.RepairCoreConfigPart
{
    public class RepairGlobalConfigTests
    {
        [Fact]
        public void DownloadUrlComesFromTheSingleInstance()
        {
            Assert.Same(RepairGlobalConfig.Instance, RepairGlobalConfig.Instance);
            Assert.Equal("http://scannerfeedback.downloads.example/dllrepair", RepairGlobalConfig.Instance.DllRepairDownloadUrl);
        }
    }
}
