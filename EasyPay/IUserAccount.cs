using EasyPay.Enums;
using EasyPay.Model;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace EasyPay
{
    /// <summary>
    /// 用户人账户类
    /// </summary>
    public interface IUserAccount
    {
        /// <summary>
        /// 当前登录状态
        /// </summary>
        LoginStatus CurrentLoginStatus { get; }

        /// <summary>
        /// 当前特权状态
        /// </summary>
        PrivilegeStatus CurrentLPrivilegeStatus { get;  }
        /// <summary>
        /// 当前平台
        /// </summary>
        Platform CurrentPlatform { get; }

        /// <summary>
        /// 当前登录状态改变
        /// </summary>
        event Action<LoginStatus> CurrentLoginStatusChanged;
        
        /// <summary>
        /// 当前特权状态改变
        /// </summary>
        event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;
        /// <summary>
        /// 关于我们
        /// </summary>
        event Action AboutUs;

        /// <summary>
        /// 当前用户Vip状态改变
        /// </summary>
        event Action<bool> CurrentVipStatusChanged;
        /// <summary>
        /// 自定义登录窗口
        /// </summary>
        Window CustomLoginWindow { get; set; }

        /// <summary>
        /// 用户购买vip事件
        /// </summary>
        event Action<int,string,int, string, string, bool, string,bool,string> VipPurchased;

        /// <summary>
        /// 设置无登录窗口的登录方式(注意：可选枚举限制为微信或支付宝)
        /// </summary>
        void SetWin32LoginType(Func<LoginType> func);
        /// <summary>
        /// This is the payment counterpart of SetWin32LoginType. The choice comes back as a
        /// LoginType, not a PayType, so Wechat here is 1 and ALI is 2. The PayType values WeCahat
        /// (0) and AliPay (1) cannot be passed through by number. Because the choice is a delegate,
        /// the implementation can call it when it needs the type rather than only once here.
        /// </summary>
        void SetWin32PayType(Func<LoginType> func);

        /// <summary>
        /// 切换微信和支付宝登录类型(3个控件（微信、支付宝、机器码）之间不能相互切换、需要单独调用函数切换)
        /// </summary>
        void ChangeLoginType();

        /// <summary>
        /// 用户特权账户类型
        /// </summary>
        UserAccountType AccountType { get; }

        /// <summary>
        /// 特权项列表
        /// </summary>
        PrivilegeItem[] Privileges { get; }

        /// <summary>
        /// 单次体验/购买 商品项列表
        /// </summary>
        PrivilegeItem[] OncePriceList { get; }

        /// <summary>
        /// 用户账号数据
        /// </summary>
        UserInfo User { get; }

        /// <summary>
        /// 机器码登录对象
        /// </summary>
        UserInfo MachineCodeUser { get; }
        
        /// <summary>
        /// 缓存主账户数据, 用于微信支付时判断调起哪个account
        /// </summary>
        UserInfo MainUser { get; }


        /// <summary>
        /// 获取用户账户信息
        /// </summary>
        Task<bool> GetUserInfo();
        /// <summary>
        /// This overload takes a ChangeLoginStatus flag. It is a separate interface member, not a
        /// default argument, so every implementation must supply both forms. Both forms only return
        /// true or false, and a false result carries no reason.
        /// </summary>
        Task<bool> GetUserInfo(bool ChangeLoginStatus);
        
        /// <summary>
        /// 第三方登录
        /// </summary>
        Task<bool> ThirdPartLoginAsync();

        /// <summary>
        /// 自动登录
        /// </summary>
        /// <param name="useCache">是否使用缓存</param>
        /// <returns>是否登录成功</returns>
        Task<bool> ThirdPartAutoLoginAsync(bool useCache = true);

        /// <summary>
        /// 将本地登录账户转换成LY客户端账户
        /// </summary>
        void LyAccountMsgTransUser();
        /// <summary>
        /// LY客户端账号自动登录
        /// </summary>
        Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache=false);
        /// <summary>
        /// 官方账号登录
        /// </summary>
        Task<bool> OfficialAccountLoginAsync();

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="privilegeItem">缴费列表</param>
        Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        /// <summary>
        /// 退出登录模式
        /// </summary>
        bool UserLogoutAsync();

        /// <summary>
        /// 获取用户特权信息
        /// </summary>
        Task<bool> GetAllPrivilegeItem();

        /// <summary>
        /// 获取用户特权信息
        /// </summary>
        Task<bool> GetAllPrivilegeItem(string[] priceIds);

        /// <summary>
        /// 微信支付二维码生成
        /// </summary>
        Task<PayResult> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType);


        /// <summary>
        /// 显示登录窗口
        /// </summary>
        void ShowLoginView(string purchaseSource);

        /// <summary>
        /// 显示购买界面
        /// </summary>
        /// <param name="purchaseSource">打开购买界面的来源</param>
        /// <param name="isRenewal">是否续费弹出的</param>
        /// <param name="purchaseContent">文案</param>
        /// <param name="SuperWindow">父窗口</param>
        /// <param name="isShowActvityView">默认显示订阅界面，还是活动界面</param>
        void ShowPurchaseView(string purchaseSource = "", bool isRenewal = false, string purchaseContent = "", string SuperWindow = "MainWindow",bool isShowActvityView=false);
        
        /// <summary>
        /// 如果是会员显示详情，如果不是显示会员特权
        /// </summary>
        void ShowVipInfo();

        /// <summary>
        /// 跳转到关于我们
        /// </summary>
        void JumpToAboutUs();

        /// <summary>
        /// This is a price-ordering member paired with ClearAllPriceSort. It returns void, so the
        /// caller gets no success signal and must read Privileges or OncePriceList again to see the
        /// new order.
        /// </summary>
        void AgainToPriceSort();
        /// <summary>
        /// It takes no arguments, so it cannot be aimed at just one list.
        /// </summary>
        void ClearAllPriceSort();
    }
}
