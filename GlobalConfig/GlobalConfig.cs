/*
 * Builds the application's settings objects once, in a static constructor, using Config.Net. User
 * settings are bound to an INI file under the roaming application data folder; if building that
 * store or reading from it throws, they are bound to the app config instead. Either way the
 * default save path is made to point at an existing folder, falling back to the user's Documents
 * folder. A separate temporary-variable object is always bound to the app config. The interfaces
 * declare the setting keys, their defaults and the sections they nest into.
 */
using System;
using System.IO;
using Config.Net;

namespace GlobalConfig
{
    /// <summary>
    /// Every member is set up by the static constructor, which runs before the first access to any
    /// of them.
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// Public and writable, so other code can replace these objects after startup.
        /// </summary>
        public static IPDFConverterConfig PDFConverterConfig;
        public static ITemporaryVariable TemporaryVariableConfig;

        private const string _configFileName = "PDFConverterConfig.ini";

        private static readonly string _configDirectory;
        private static readonly string _configFilePath;

        static GlobalConfig()
        {
            // Joined with a literal backslash, so the path has Windows form, e.g.
            // <AppData>\PDFConvert.
            _configDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDFConvert";
            // Must be set before the try block, because the builder below reads it through
            // GetConfigFilePath.
            _configFilePath = Path.Combine(_configDirectory, _configFileName);
            try
            {
                PDFConverterConfig = new ConfigurationBuilder<IPDFConverterConfig>()
                    .UseIniFile(GetConfigFilePath())
                    .Build();

                // An empty or missing folder makes Directory.Exists false, so the setter writes
                // the Documents folder back into the store.
                if (!Directory.Exists(PDFConverterConfig.UserConfig.DefaultSavePath))
                {
                    PDFConverterConfig.UserConfig.DefaultSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            catch (Exception)
            {
                // Any exception from the INI path ends up here; the save path is then set to
                // Documents without checking what the app config held.
                PDFConverterConfig = new ConfigurationBuilder<IPDFConverterConfig>()
                    .UseAppConfig()
                    .Build();
                PDFConverterConfig.UserConfig.DefaultSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            //使用appConfig临时保存
            //比如CAJ使用时设置为true 关闭CAJ使用时设置为false
            TemporaryVariableConfig = new ConfigurationBuilder<ITemporaryVariable>()
                .UseAppConfig()
                .Build();
        }
        /// <summary> 获取用户设定的文件路径 </summary>

        public static string GetConfigFilePath()
        {
            // The directory is not created here; only the path is returned.
            return _configFilePath;
        }
    }

    /// <summary> 用户设置 </summary>
    public interface IUserConfig
    {
        /// <summary>
        /// Has no declared default; the static constructor replaces it whenever the folder does not
        /// exist.
        /// </summary>
        string DefaultSavePath { get; set; }

        /// <summary> 显示退出提示 </summary>
        [Option(DefaultValue = false)]
        bool IsShowCloseTip { get; set; }

        /// <summary>
        /// Nested interface, so Config.Net reads these keys as their own section.
        /// </summary>
        IWatermarkConfig WatermarkConfig { get; set; }

        /// <summary> 是否打开之前隐藏过设置默认打开方式 true没有隐藏 false隐藏了</summary>
        [Option(DefaultValue = true)]
        bool IsDefaultOpenMethod { get; set; }

        /// <summary> 显示pdf转化为word提示，默认显示 </summary>
        [Option(DefaultValue = true)]
        bool ShowPDF2WordTip { get; set; }

        /// <summary>
        /// 是否使用无痕模式 设置的时候不应该缓存之前的状态 每次设置
        /// </summary>
        [Option(DefaultValue = false)]
        bool IncognitoMode { get; set; }

        /// <summary>
        /// caj转换次数
        /// </summary>
        [Option(DefaultValue = 0)]
        int CajConversionTimes { get; set; }
        /// <summary>
        /// 卸载后优惠券数量
        /// </summary>
        [Option(DefaultValue = 0)]
        int UninstallCoupon { get; set; }
    }
    /// <summary>
    /// Size defaults to 0 and Transparency to 0.5, on a 0 to 1 scale.
    /// </summary>
    public interface IWatermarkConfig
    {
        /// <summary> 内容 </summary>
        [Option(DefaultValue = "PDF转换器")]
        string Content { get; set; }

        /// <summary> 添加水印的大小 pt </summary>
        [Option(DefaultValue = 0f)]
        float Size { get; set; }

        /// <summary> 透明度 0-1 </summary>
        [Option(DefaultValue = 0.5f)]
        float Transparency { get; set; }
    }
    public interface IActivityConfig
    {
        /// <summary> 618会员活动提示不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool VipTipNotRemindAgain { get; set; }

        /// <summary> 新用户福利不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool NewUserDiscountsRemindAgain { get; set; }

        /// <summary> 06.18 常规会员活动不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool LY618VIPActivities_NotRemindAgain { get; set; }

        /// <summary> 06.18 盲盒会员活动不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool LY618BlindBox_NotRemindAgain { get; set; }

        /// <summary> 限时购买永久会员活动不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool LimitedBuyPermanentVip { get; set; }

        /// <summary> 周会员不再提醒  </summary>
        [Option(DefaultValue = false)]
        bool WeekVip_NotRemindAgain { get; set; }
    }

    /// <summary>
    /// Root of the INI-backed settings, made of the user section and the activity section.
    /// </summary>
    public interface IPDFConverterConfig
    {
        IUserConfig UserConfig { get; set; }

        IActivityConfig ActivityConfig { get; set; }
    }

    /// <summary>
    /// 临时变量
    /// </summary>
    public interface ITemporaryVariable
    {
        /// <summary>
        /// 是否正在使用旧的功能
        /// </summary>
        [Option(DefaultValue = false)]
        bool IsUsingFeatures { get; set; }
    }
}
