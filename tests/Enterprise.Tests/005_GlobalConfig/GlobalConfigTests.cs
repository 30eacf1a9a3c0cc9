using System;
using System.IO;
using System.Runtime.CompilerServices;
using Config.Net;
using GlobalConfig;
using Xunit;

namespace Enterprise.Tests.GlobalConfigPart
{
    internal static class GlobalConfigSetup
    {
        /// <summary> Before any test starts GlobalConfig: its settings file names a save folder that is gone. </summary>
        [ModuleInitializer]
        internal static void WriteSettingsFile()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDFConvert", "PDFConverterConfig.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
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
            Assert.Contains("DefaultSavePath=" + documents, File.ReadAllText(GlobalConfig.GlobalConfig.GetConfigFilePath()));
        }

        [Fact]
        public void TemporaryVariableKeepsValueSetInTheRun()
        {
            Assert.False(GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
            GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures = true;
            Assert.True(GlobalConfig.GlobalConfig.TemporaryVariableConfig.IsUsingFeatures);
        }

        [Fact]
        public void IniSettingsStartFromDefaultsAndAChangeIsReadByANewBuilder()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.ini");
            var first = new ConfigurationBuilder<IPDFConverterConfig>().UseIniFile(file).Build();
            Assert.True(first.UserConfig.ShowPDF2WordTip);
            Assert.Equal("PDF转换器", first.UserConfig.WatermarkConfig.Content);
            Assert.Equal(0.5f, first.UserConfig.WatermarkConfig.Transparency);
            Assert.False(first.ActivityConfig.WeekVip_NotRemindAgain);

            first.UserConfig.WatermarkConfig.Transparency = 0.25f;
            first.ActivityConfig.WeekVip_NotRemindAgain = true;

            var second = new ConfigurationBuilder<IPDFConverterConfig>().UseIniFile(file).Build();
            Assert.Equal(0.25f, second.UserConfig.WatermarkConfig.Transparency);
            Assert.True(second.ActivityConfig.WeekVip_NotRemindAgain);
            string text = File.ReadAllText(file);
            Assert.Contains("[ActivityConfig]", text);
            Assert.Contains("WatermarkConfig.Transparency=0.25", text);
        }
    }
}
