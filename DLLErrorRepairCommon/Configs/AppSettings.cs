using TorlaVex.Common.Enums;

namespace DLLErrorRepairCommon.Configs
{
    /// <summary> 使用本库的程序的设置，由程序在启动时设定 </summary>
    public class AppSettings
    {
        public static AppSettings Default { get; } = new AppSettings();

        /// <summary> 发布渠道 </summary>
        public DataServicesPlatform Platform { get; set; } = DataServicesPlatform.Standard;

        /// <summary> 是否 DirectX 修复版本 </summary>
        public bool IsDirectX { get; set; }
    }
}
