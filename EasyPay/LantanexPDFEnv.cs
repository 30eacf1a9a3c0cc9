namespace EasyPay
{
    /// <summary>
    /// 提供当前的环境信息
    /// </summary>
    public static class LantanexPDFEnv
    {
        /// <summary>
        /// 自研PDF转换器的启动程序，UWP程序专用
        /// </summary>
        public static bool IsLantanexPDFLauncher { get; set; } = false;

        /// <summary>
        /// 配置文件名
        /// </summary>
        public static string SettingsFileName { get; set; }

        /// <summary>
        /// 通道名
        /// </summary>
        public static string WlChannelName { get; set; } = null;
    }
}
