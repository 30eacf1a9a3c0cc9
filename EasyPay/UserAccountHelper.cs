/*
 * Holds the module's static state: the current account built by Initialize, the release channel,
 * test-group strings, price settings and the first-launch time. LoginUICommon and OpenVipByCommon
 * dereference DefaultAccount directly, so they need Initialize to have run. The countdown event
 * builds a shared one-second timer on the first subscription and reuses it afterwards.
 */
using System;
using System.Windows.Threading;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using GalaSoft.MvvmLight.Messaging;
using TorlaVex.Account;
using TorlaVex.Common.Enums;

namespace EasyPay
{
    /// <summary>
    /// 支付模块的入口：当前账户、渠道、A/B 测试分组、价格测试配置和设备号。宿主程序先设置 A/B 分组，再调用 Initialize。
    /// </summary>
    public static class UserAccountHelper
    {
        /// <summary> 当前账户 </summary>
        public static BaseUserAccount DefaultAccount { get; private set; }

        /// <summary> 发布渠道 </summary>
        public static DataServicesPlatform CurrentPlatform { get; private set; } = DataServicesPlatform.Standard;

        /// <summary> 设备号，用于免登录的设备账户 </summary>
        public static string MachineCode { get; set; } = AccountManager.Instance.DeviceId;

        /// <summary> 合作方渠道 </summary>
        public static bool IsEvritraLYMode => CurrentPlatform == DataServicesPlatform.EvritraIntermodal;

        /// <summary> 投放渠道 </summary>
        public static bool IsPutPlatform => CurrentPlatform == DataServicesPlatform.com_nativeiOSPut_app;

        /// <summary>
        /// 按渠道创建账户：商店版为微软账户；免登录分组（ABNoLogin 为 "b"）为设备账户；其余为第三方账户。
        /// 账户的会员状态变化以 "TrackVip" 消息转给上报模块。
        /// </summary>
        public static void Initialize(DataServicesPlatform platform, UserAccountType accountType = UserAccountType.Nation)
        {
            // The channel is stored first, so IsEvritraLYMode and IsPutPlatform reflect it on
            // every account path.
            CurrentPlatform = platform;
            // The account type check comes before the test group, so a Mircosoft account ignores
            // ABNoLogin.
            if (accountType == UserAccountType.Mircosoft)
            {
                DefaultAccount = new MicrosoftUserAccount();
            }
            else if ("b".Equals(ABNoLogin))
            {
                DefaultAccount = new MachineCodeUserAccount();
                // The device account gets a login-type delegate that always returns MachineCode.
                DefaultAccount.SetWin32LoginType(() => LoginType.MachineCode);
            }
            else
            {
                // Every other case uses NationUserAccount, whose default login is WeChat scanning.
                DefaultAccount = new NationUserAccount();
            }
            // Each call builds a new account, and handlers attached to an earlier DefaultAccount
            // stay on that earlier object.
            DefaultAccount.CurrentVipStatusChanged += isVip => Messenger.Default.Send(isVip, "TrackVip");
        }

        #region A/B 测试分组（"a" 为测试关闭时的分组）
        /// <summary>
        /// Every group defaults to "a". Only ABNoLogin is read in this class, and it is compared
        /// case-sensitively with "b".
        /// </summary>
        public static string UsetRole { get; set; } = "a";
        public static string EditUserRole { get; set; } = "a";
        public static string TransAPIRole { get; set; } = "a";
        public static string DoubleElevenRole { get; set; } = "a";
        public static string TrialRole { get; set; } = "a";
        public static string AnniversaryRole { get; set; } = "a";
        public static string AbLYOneDayVipRole { get; set; } = "a";
        public static string NewAbLYOneDayVipRole { get; set; } = "a";
        public static string AbLYPriceTestRoleName { get; set; } = "a";
        public static string ABAlipaySubscriptionTestRole { get; set; } = "a";
        public static string ABLY618ActivityTestRole { get; set; } = "a";
        public static string ABBlindBoxActivityTestRole { get; set; } = "a";
        public static string ABQH360ConvertLimitNumTestRole { get; set; } = "a";
        public static string ConversionPreviewTestRole { get; set; } = "a";
        public static string ConversionResultPreviewTestRole { get; set; } = "a";
        public static string ABIsLimitedTimeBuyPermanentVip { get; set; } = "a";
        public static string WeekVipTestRole { get; set; } = "a";
        public static string QuarterlyAnnualVipTestRole { get; set; } = "a";
        public static string ABIsPopFreeTimeRunOutTip { get; set; } = "a";
        public static string ABUninstallCoupons { get; set; } = "a";
        public static string ABNewVipWindow { get; set; } = "a";
        public static string ABGiftAccelerator { get; set; } = "a";
        public static string ABDirectEnterVip { get; set; } = "a";
        public static string ABNoLogin { get; set; } = "a";
        public static string ABHWOneTimeFree { get; set; } = "a";
        public static string ABBackhaulTiming { get; set; } = "a";
        public static string ABBackhaulRatio { get; set; } = "a";
        public static string ABNewVIPRatio { get; set; } = "a";
        public static string ABNewVIPSEMRatio { get; set; } = "a";
        public static string ABDllNewVIPSEMRatio { get; set; } = "a";
        public static string ABDllabDLLLyThemRatio { get; set; } = "a";
        #endregion

        #region 价格
        /// <summary> 价格测试配置 </summary>
        public static ABPriceTestModel PriceModel { get; set; }
        public static ABPriceTestModel PriceModel_old { get; set; }
        /// <summary> 本渠道的价格配置 </summary>
        public static ABPriceTestModel OtherPriceModel { get; set; }

        /// <summary> 按次购买的价格 </summary>
        public static PrivilegeItem[] OnceDaysPrices => DefaultAccount?.OncePriceList;

        /// <summary> 周会员的支付宝签约配置 </summary>
        public static AlipaySigningConfigModel WeekVipAlipaySigningConfigModel { get; set; }
        #endregion

        #region 界面
        /// <summary> 是否显示广告 </summary>
        public static bool IsDisplayAdvertisement { get; set; } = true;

        /// <summary> 是否弹出卸载优惠券窗口 </summary>
        public static bool IsPopUninstallCouponWindow { get; set; } = true;

        /// <summary> 打开登录界面 </summary>
        public static void LoginUICommon()
        {
            // Passes the account's own PurchaseSource.
            DefaultAccount.ShowLoginView(DefaultAccount.PurchaseSource);
        }

        /// <summary> 打开购买界面 </summary>
        public static void OpenVipByCommon()
        {
            // The VIP flag is false when no user is logged in.
            DefaultAccount.ShowPurchaseView(DefaultAccount.PurchaseSource, DefaultAccount.User?.IsVIP == true, DefaultAccount.PurchaseContent);
        }
        #endregion

        #region 首次启动后的优惠倒计时
        /// <summary> 首次启动的时间（第一次读取时记录） </summary>
        public static string FirstLaunchTime
        {
            get
            {
                // Read and written through the shared local store, so the first reading fixes the
                // value for later launches.
                var localData = LocalDataFactory.GetLocalDataByCurrentEnv();
                string time = localData.GetValue(nameof(FirstLaunchTime));
                // An empty stored value is treated as missing and replaced with the current time.
                if (string.IsNullOrEmpty(time))
                {
                    time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    localData.SetValue(nameof(FirstLaunchTime), time);
                }
                return time;
            }
        }

        /// <summary> 每秒触发的倒计时计时器；有订阅时运行 </summary>
        public static DispatcherTimer CouponCountDownTimer { get; private set; }

        private static EventHandler countdownTask;

        /// <summary> 倒计时每秒触发 </summary>
        public static event EventHandler CountdownTask
        {
            add
            {
                // Every subscription starts the timer, even if it was stopped. The timer is built
                // only once, and each tick calls whatever handlers are attached at that moment.
                countdownTask += value;
                if (CouponCountDownTimer == null)
                {
                    // A DispatcherTimer ticks on the dispatcher of the thread that created it, so
                    // the first subscriber's thread decides where handlers run.
                    CouponCountDownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                    CouponCountDownTimer.Tick += (s, e) => countdownTask?.Invoke(s, e);
                }
                CouponCountDownTimer.Start();
            }
            remove
            {
                // Removing the last handler does not stop the timer; later ticks find a null
                // delegate and do nothing.
                countdownTask -= value;
            }
        }
        #endregion
    }
}
