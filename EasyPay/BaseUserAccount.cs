/*
 * Abstract base for the account types. Subclasses implement login, price loading, QR-code and
 * purchase flows and write User, MachineCodeUser, Privileges and the two status properties through
 * protected setters; this class turns those writes into events and holds the shared dialog entry
 * points. The login-status setter raises CurrentLoginStatusChanged and then
 * CurrentVipStatusChanged, so a subclass must assign User or MachineCodeUser before changing the
 * status for listeners to see the new VIP state. Users are cached as strings in the environment's
 * local data store, and the login and pay type choices come from delegates the host registers.
 */
using System;
using System.Web;
using System.Linq;

using System.Windows.Interop;


using RestSharp;
using System.Threading.Tasks;
using EasyPay.Model;
using EasyPay.Enums;
using EasyPay.Tool;
using EasyPay.JsonModel;
using System.Drawing.Imaging;
using QRCoder;
using System.Windows;
using EasyPay.View;
using System.Windows.Threading;
using EasyPay.Views;

using HandyControl.Controls;
using HandyControl.Tools.Extension;
using GlobalConfig;
using GalaSoft.MvvmLight.Messaging;
using ZenveTor.Utils;

namespace EasyPay
{
    public abstract class BaseUserAccount : IUserAccount
    {
        /// <summary>
        /// 初始化一个<see cref="BaseUserAccount"/>类型的新实例。
        /// </summary>
        public BaseUserAccount()
        {
            // Platform is set once at construction from the UWP check; its setter is protected, so
            // a subclass can change it later.
            CurrentPlatform = EnvironmentHelper.IsUWPEnvironment ? EasyPay.Enums.Platform.uwp : EasyPay.Enums.Platform.win32;
        }


        /// <summary>
        /// 账户类型
        /// </summary>
        public abstract UserAccountType AccountType { get; }

        /// <summary>
        /// 购买
        /// </summary>
        public abstract Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        /// <summary>
        /// 第三方登录
        /// </summary>
        public abstract Task<bool> ThirdPartLoginAsync();

        /// <summary>
        /// 退出登录
        /// </summary>
        public abstract bool UserLogoutAsync();

        /// <summary>
        /// 获取所有价格
        /// </summary>
        public abstract Task<bool> GetAllPrivilegeItem();

        /// <summary>
        /// 获取指定价格
        /// </summary>
        public abstract Task<bool> GetAllPrivilegeItem(string[] pricesIds);

        /// <summary>
        /// 生成支付二维码
        /// </summary>
        public abstract Task<PayResult> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType);

        /// <summary>
        /// 第三方自动登录
        /// </summary>
        public abstract Task<bool> ThirdPartAutoLoginAsync(bool useCache);

        /// <summary>
        /// 联想账户信息转为用户信息
        /// </summary>
        public abstract void LyAccountMsgTransUser();

        /// <summary>
        /// 联想自动登录
        /// </summary>
        public abstract Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false);

        /// <summary>
        /// 官方账户登录
        /// </summary>
        public abstract Task<bool> OfficialAccountLoginAsync();

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public abstract Task<bool> GetUserInfo();

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public abstract Task<bool> GetUserInfo(bool ChangeLoginStatus);

        /// <summary>
        /// Dialog host token for the login and purchase dialogs. ShowPurchaseView(string, …)
        /// overwrites it with its SuperWindow argument, and that value then stays for later
        /// ShowLoginView calls.
        /// </summary>
        public string WindowKey { get; set; } = "MainWindow";

        /// <summary>
        /// Null until SetWin32LoginType is called; a subclass that invokes it, such as the
        /// machine-code login, needs it registered first.
        /// </summary>
        protected Func<LoginType> GetLoginType { get; set; }

        protected Func<LoginType> GetPayType { get; set; }

        /// <summary>
        /// 购买会员来源
        /// </summary>
        public string PurchaseSource { get; set; }

        /// <summary>
        /// 购买会员内容
        /// </summary>
        public string PurchaseContent { get; set; }

        /// <summary>
        /// 是否续费
        /// </summary>
        public bool IsRenewal { get; set; }

        /// <summary>
        /// 是否第一次弹出更多优惠购买及特惠组合
        /// </summary>
        public bool IsHasShowVip { get; set; }


        /// <summary>
        /// AgainToPriceSort and ClearAllPriceSort call Count on this, so a subclass must have
        /// loaded the list before either runs.
        /// </summary>
        public PrivilegeItem[] Privileges { get; protected set; }

        public PrivilegeItem[] OncePriceList { get; protected set; }

        public UserInfo User { get; protected set; }

        /// <summary>
        /// Account tied to the machine code instead of a signed-in user; in role "b" of the
        /// no-login test its VIP flag also counts as VIP.
        /// </summary>
        public UserInfo MachineCodeUser { get; protected set; }

        public UserInfo MainUser { get; protected set; }

        /// <summary>
        /// Starts at Fail, so setting Fail first raises no events.
        /// </summary>
        private EasyPay.Enums.LoginStatus currentLoginStatus = EasyPay.Enums.LoginStatus.Fail;
        public EasyPay.Enums.LoginStatus CurrentLoginStatus
        {
            get => currentLoginStatus;
            protected set
            {
                // Events fire only on a real change: setting Suc again after only User changed
                // does not re-announce the VIP state.
                if (currentLoginStatus != value)
                {
                    currentLoginStatus = value;
                    CurrentLoginStatusChanged?.Invoke(value);

                    bool isVip = false;

                    // In no-login role "b", a VIP machine-code user or a VIP signed-in user is
                    // enough; in any other role only User counts and a null User means non-VIP.
                    // Example: role "b", MachineCodeUser VIP and User null gives true; the same
                    // data in role "a" gives false.
                    if (UserAccountHelper.ABNoLogin.Equals("b"))
                    {
                        //A/b设计 A 为默认 b 为无登陆
                        if (MachineCodeUser != null && MachineCodeUser.IsVIP)
                        {
                            isVip = true;
                        }
                        if (User != null && User.IsVIP)
                        {
                            isVip = true;
                        }
                    }
                    else
                    {
                        isVip = User != null ? User.IsVIP : false;
                    }
                    CurrentVipStatusChanged?.Invoke(isVip);
                }
            }
        }

        /// <summary>
        /// Same change-only rule as the login status, with no VIP recomputation.
        /// </summary>
        private EasyPay.Enums.PrivilegeStatus currentLPrivilegeStatus = EasyPay.Enums.PrivilegeStatus.Fail;
        public EasyPay.Enums.PrivilegeStatus CurrentLPrivilegeStatus
        {
            get => currentLPrivilegeStatus;
            protected set
            {
                if (currentLPrivilegeStatus != value)
                {
                    currentLPrivilegeStatus = value;
                    CurrentPrivilegeStatusChanged?.Invoke(value);
                }
            }
        }
        public EasyPay.Enums.Platform CurrentPlatform
        {
            get; protected set;
        }
        /// <summary>
        /// 自定义登录窗：窗口需要继承EasyPay.DialogWindow
        /// </summary>
        public System.Windows.Window CustomLoginWindow { get; set; }


        /// <summary>
        /// 当用户登陆状态改变（用户登陆后台状态改变）
        /// </summary>
        public event Action<EasyPay.Enums.LoginStatus> CurrentLoginStatusChanged;

        /// <summary>
        /// 当用户权限状态改变（用户可以使用的特权状态改变）
        /// </summary>
        public event Action<EasyPay.Enums.PrivilegeStatus> CurrentPrivilegeStatusChanged;

        //当会员状态改变 true VIP false 非VIP
        public event Action<bool> CurrentVipStatusChanged;

        /// <summary>
        /// 当用户购买成功通知关注者支付信息传递
        /// int : 支付数额 100单位元,string 时间单位{"4":月,"5":年,"8":小时}kind = 8&2 时 计量单位为：小时
        /// </summary>
        public event Action<int, string, int, string, string, bool, string, bool, string> VipPurchased;


        /// <summary>
        /// 关于备案号
        /// </summary>
        public event Action AboutUs;

        /// <summary>
        /// 登陆界面开启
        /// </summary>
        public event Action LoginUI;

        /// <summary>
        /// 切换登陆U p主或者普通登陆
        /// </summary>
        public virtual void ChangeLoginType()
        {

        }

        /// <summary>
        /// 当用户购买会员成功后通知
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="unit"></param>
        /// <param name="kind"></param>
        /// <param name="channel"></param>
        public void NotifyPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc)
        {
            // Listeners get the PurchaseSource, IsRenewal and PurchaseContent last stored by
            // ShowPurchaseView or ShowLoginView, whatever opened the current order.
            VipPurchased?.Invoke(amount, unit, kind, channel, orderNo, suc, PurchaseSource, IsRenewal, PurchaseContent);
            if (suc)
            {
                // A successful purchase announces VIP at once without waiting for a user refresh;
                // a failed one raises no VIP event.
                CurrentVipStatusChanged?.Invoke(true);
            }
        }
        /// <summary>
        /// 设置登录方式
        /// </summary>
        /// <param name="func"></param>
        public void SetWin32LoginType(Func<LoginType> func)
        {
            GetLoginType = func;
        }

        /// <summary>
        /// 设置支付方式
        /// </summary>
        /// <param name="func"></param>
        public void SetWin32PayType(Func<LoginType> func)
        {
            GetPayType = func;
        }

        /// <summary>
        /// Stores the User in its ToString form; a null User stores a null value.
        /// </summary>
        protected void SetUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            dataDispatcher.SetValue("UserInfo", User?.ToString());
        }
        /// <summary>
        /// Null when nothing is cached or the stored string does not match the format that
        /// UserInfo.ToUserInfo expects.
        /// </summary>
        protected UserInfo GetUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            return UserInfo.ToUserInfo(dataDispatcher.GetValue("UserInfo"));
        }
        /// <summary>
        /// Calls ToString without a null check, so MachineCodeUser must be set before this runs.
        /// </summary>
        protected void SetMachineCodeUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            dataDispatcher.SetValue("userInfoByMachineCode", MachineCodeUser.ToString());
        }

        protected UserInfo GetMachineCodeUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            return UserInfo.ToUserInfo(dataDispatcher.GetValue("userInfoByMachineCode"));
        }

        /// <summary>
        /// 显示登录界面
        /// </summary>
        public async void ShowLoginView(string purchaseSource)
        {
            // In Evritra LY mode a signed-in user gets the user-info dialog; otherwise the LY
            // auto-login runs through UserAccountHelper.DefaultAccount, not this instance, and its
            // result is sent on the messenger token "LoginStatue" as "1" when a User came back and
            // "-1" otherwise, with no dialog. Outside that mode the user-info dialog is always
            // shown.
            if (UserAccountHelper.IsEvritraLYMode)
            {
                //联想用户
                if (CurrentLoginStatus == EasyPay.Enums.LoginStatus.Suc)
                {
                    //联想用户已经登录了
                    await Dialog.Show<View.UserInfo>(WindowKey).GetResultAsync<bool>();
                }
                else
                {
                    try
                    {
                        await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);
                        if (UserAccountHelper.DefaultAccount.User != null)
                        {
                            Messenger.Default.Send<string>("1", "LoginStatue");
                        }
                        else
                        {
                            Messenger.Default.Send<string>("-1", "LoginStatue");
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            else
            {
                await Dialog.Show<View.UserInfo>(WindowKey).GetResultAsync<bool>();
            }

            // Stored only after the awaited dialog or login finishes. Because the method is async
            // void, an exception from the auto-login is raised on the synchronization context
            // rather than to the caller.
            PurchaseSource = purchaseSource;
        }

        /// <summary>
        /// 显示购买视图
        /// </summary>
        public void ShowPurchaseView(string purchaseSource, bool isRenewal, string purchaseContent, string SuperWindow = "MainWindow", bool isShow618ActivityView = false)
        {
            // IsHasShowVip is set to true on the first call and this class never clears it, so
            // later calls only restore and activate the main window; the source, content, renewal
            // flag and window token stay as the first call set them.
            if (IsHasShowVip)
            {
                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Activate();
            }
            else
            {
                PurchaseSource = purchaseSource;
                PurchaseContent = purchaseContent;
                IsRenewal = isRenewal;
                IsHasShowVip = true;
                WindowKey = SuperWindow;
                ShowPurchaseView(false, isShow618ActivityView);
            }
        }

        /// <summary>
        /// 显示购买视图
        /// </summary>
        public void ShowPurchaseView(bool isRightNowBuy = false, bool isShow618ActivityView = false)
        {
            // Opens the VIP products dialog on WindowKey without awaiting the result, so the
            // caller goes on as soon as the dialog is up.
            Dialog.Show<View.VipProductsWindow>(WindowKey).Initialize(new Action<ViewModel.BuyVIPViewModel>((v) =>
             {
             })).GetResultAsync<bool>();
        }

        /// <summary>
        /// 打开会员信息
        /// </summary>
        public async void ShowVipInfo()
        {
            try
            {
                // Always hosted on "MainWindow", not WindowKey; any exception from showing or
                // awaiting the dialog is caught and dropped.
                await Dialog.Show<View.VipInfoTip>("MainWindow").Initialize(new Action<ViewModel.DeviceUserInfoViewModel>((v) =>
                {

                })).GetResultAsync<bool>();
            }
#pragma warning disable CS0168 // 声明了变量“ex”，但从未使用过: 
            catch (Exception ex)
#pragma warning restore CS0168 // 声明了变量“ex”，但从未使用过: 
            {
            }
        }


        /// <summary>
        /// 通知关于备案
        /// </summary>
        public void JumpToAboutUs()
        {
            AboutUs?.Invoke();
        }




        /// <summary>
        /// 重新计算购买价格   优惠券用
        /// </summary>
        public void AgainToPriceSort()
        {
            //更新价钱

            if (Privileges.Count() != 0)
            {
                // Orders the list by DigitalPrice, highest first, after coupon prices change:
                // prices 30, 98, 68 become 98, 68, 30.
                Privileges = Privileges.OrderByDescending(v => v.DigitalPrice).ToArray();
            }
        }

        /// <summary>
        /// 清空所有价钱 价钱在后续有地方调用
        /// </summary>
        public void ClearAllPriceSort()
        {
            if (Privileges.Count() != 0)
            {
                // An empty array rather than null, so later Count calls on Privileges still work.
                Privileges = new PrivilegeItem[] { };

            }

        }
    }
}
