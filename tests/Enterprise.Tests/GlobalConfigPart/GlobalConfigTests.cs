/*
 * Checks how GlobalConfig starts from a settings file written before any test runs. The module
 * initializer first redirects the user folders through TestFolders and then writes an ini whose
 * DefaultSavePath does not exist. The tests expect that path to be replaced by the Documents
 * folder and saved back to the file, while CajConversionTimes keeps its value of 3.
 * TemporaryVariableConfig is expected to start false and keep a value set during the run.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Enterprise.Tests.GlobalConfigPart
{
    internal static class GlobalConfigSetup
    {
        /// <summary> Before any test starts GlobalConfig: its settings file, in the tests' own folders, names a save folder that is gone. </summary>
        [ModuleInitializer]
        internal static void WriteSettingsFile()
        {
            // Calling this here redirects the folders before the ini path is computed, whichever
            // initializer runs first. Its null check makes any later call do nothing.
            TestFolders.UseFreshFolders();
            // The test at 287 reads the file back through GetConfigFilePath, so this path has to
            // match the one that method returns.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDFConvert", "PDFConverterConfig.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // CajConversionTimes=3 is there to prove that replacing the save path leaves the other
            // values alone.
            File.WriteAllText(file, "[UserConfig]\nDefaultSavePath=/no/such/folder\nCajConversionTimes=3\n");
        }
    }

    public class GlobalConfigTests
    {
        [Fact]
        public void StartReplacesMissingSavePathWithDocumentsAndKeepsOtherValues()
        {
            var userConfig = GlobalConfig.GlobalConfig.PDFConverterConfig.UserConfig;
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            Assert.Equal(documents, userConfig.DefaultSavePath);
            Assert.Equal(3, userConfig.CajConversionTimes);
            // The replaced path must have been written to the file, not just changed in memory.
            Assert.Contains("DefaultSavePath=" + documents, File.ReadAllText(GlobalConfig.GlobalConfig.GetConfigFilePath()));
        }

        [Fact]
        public void TemporaryVariableKeepsValueSetInTheRun()
        {
            // The value starts false in a fresh run and is only expected to hold for the rest of
            // that run.
            Assert.False(GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
            GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures = true;
            Assert.True(GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
        }
    }
}
