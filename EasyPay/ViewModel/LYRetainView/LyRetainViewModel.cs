/*
 * Backs a retention purchase dialog. OnLoaded attaches the countdown and login-status handlers,
 * fetches a privilege item, rewrites its price from the fixed ComSetPriceModel values and wraps it
 * in SelectedPurchaseItem. Once the user is logged in and not VIP, GeneratedQRCode either reuses a
 * cached QR code under 20 minutes old or buys a new one, and QueryTradeStatus polls that order
 * until payment is seen. LyPayAction is a separate path: it opens an external payment popup whose
 * callback reports the purchase. OnClose and Close(bool) detach the handlers and cancel one shared
 * CancellationTokenSource that stops the pollers.
 */
using CommonLibrary.Help;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GlobalConfig;
using HandyControl.Tools.Extension;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyPay.ViewModel.LYRetainView
{
    /// <summary>
    /// 说明：联运留存页面ViewModel
    /// </summary>
    public class LyRetainViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region UI绑定属性
        /// <summary>
        /// Shows the three price parts joined by dashes; with the fixed model values it is
        /// "199-100-35".
        /// </summary>
        private string bottomPrice;

        public string BottomPrice
        {
            get { return bottomPrice; }
            set { Set(ref bottomPrice, value); }
        }
        private string leftPrice;

        /// <summary>
        /// Original price minus the first discount: 199 - 100 = 99.
        /// </summary>
        public string LeftPrice
        {
            get { return leftPrice; }
            set { Set(ref leftPrice, value); }
        }
        private string originalPrice;

        public string OriginalPrice
        {
            get { return originalPrice; }
            set { Set(ref originalPrice, value); }
        }

        private string discounts;
        public string Discounts
        {
            get { return discounts; }
            set { Set(ref discounts, value); }
        }

        private string discountsAgain;

        public string DiscountsAgain
        {
            get { return discountsAgain; }
            set { Set(ref discountsAgain, value); }
        }

        private string source = "直接购买";

        /// <summary>
        /// 直接购买 联运留存 暂定
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 对话框返回值
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭联运留存弹窗回调
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// 进入vip弹窗入口标识
        /// </summary>
        public string EnterVipViewLocation { get; set; }

        /// <summary>
        /// Refreshed by GetLoginMessage; PriceSelectionChange builds a QR code only while this is
        /// LoginStatus.Suc.
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        /// <summary>
        /// Stays null when CreatePurchaseItem gets no item or an unparseable price, and then no QR
        /// code is generated.
        /// </summary>
        private PurchaseItem selectedPurchaseItem;

        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set { Set(ref selectedPurchaseItem, value); }
        }

        /// <summary>
        /// Assigned by CreatePurchaseItem; when it is non-null, GeneratedQRCode purchases it
        /// directly instead of searching the account's Privileges.
        /// </summary>
        private PrivilegeItem selectedPrivilegeItem;

        public PrivilegeItem SelectedPrivilegeItem
        {
            get { return selectedPrivilegeItem; }
            set { Set(ref selectedPrivilegeItem, value); }
        }
        /// <summary>
        /// 显示倒计时
        /// </summary>
        private TimeSpan countDownTimeSpan;
        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            set { Set(ref countDownTimeSpan, value); }
        }

        private bool isDispalyLoginView;
        /// <summary>
        /// 显示登录提示页面
        /// </summary>
        public bool IsDispalyLoginView
        {
            get { return isDispalyLoginView; }
            set { Set(ref isDispalyLoginView, value); }
        }

        /// <summary>
        /// Only IsAliPay is read when choosing a channel: true selects LoginType.ALI and false
        /// selects Wechat, so the initial false/true pair means WeChat.
        /// </summary>
        private bool isAliPay;
        /// <summary>
        /// 选择支付宝支付
        /// </summary>
        public bool IsAliPay
        {
            get { return isAliPay; }
            set { Set(ref isAliPay, value); }
        }

        private bool isWechatPay = true;
        /// <summary>
        /// 选择微信支付
        /// </summary>
        public bool IsWechatPay
        {
            get { return isWechatPay; }
            set { Set(ref isWechatPay, value); }
        }

        /// <summary>
        /// Holds the LoginType name of the last QR code request, set in GeneratedQRCode.
        /// </summary>
        public string PayChannel { get; set; }

        /// <summary>
        /// 生成的支付二维码图片
        /// </summary>
        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set { Set(ref qRCode, value); }
        }

        /// <summary>
        /// True only while GeneratedQRCode waits for a cached or purchased code.
        /// </summary>
        private bool isShowProgressBar;

        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set { Set(ref isShowProgressBar, value); }
        }

        #endregion

        #region Command
        /// <summary>
        /// 关闭
        /// </summary>
        public RelayCommand OnCloseCommand { get; set; }
        /// <summary>
        /// 初始化数据
        /// </summary>
        public RelayCommand LoadCommand { get; set; }
        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand LoginCommand { get; set; }
        /// <summary>
        /// 选择支付宝支付
        /// </summary>
        public RelayCommand AliPayCommand { get; set; }
        /// <summary>
        /// 选择微信支付
        /// </summary>
        public RelayCommand WechatCommand { get; set; }

        #endregion

        #region 私有属性
        /// <summary>
        /// One token source serves the instance's whole lifetime. OnClose and Close(bool) cancel it
        /// and it is never replaced, so once it is cancelled every poller, including any started
        /// later, leaves its loop at the next check.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        #endregion

        public RelayCommand LyPayCommand { get; set; }
        #region 构造函数
        public LyRetainViewModel()
        {
            // The false argument is MvvmLight's keepTargetAlive, so each command holds its handler
            // weakly.
            LoadCommand = new RelayCommand(OnLoaded, false);
            OnCloseCommand = new RelayCommand(OnClose, false);
            LoginCommand = new RelayCommand(Login, false);
            AliPayCommand = new RelayCommand(OnAliPay, false);
            WechatCommand = new RelayCommand(OnWechat, false);
            LyPayCommand = new RelayCommand(LyPayAction, false);
        }
        #endregion

        #region 生命周期方法

        private async void OnLoaded()
        {
            // Handlers are attached on load rather than in the constructor;
            // CancelEventRegistration removes both.
            CountdownHelper.StartTimer();
            CountdownHelper.CountdownTask += CountdownHelper_CountdownTask;
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            // Runs before SelectedPurchaseItem exists, so for a logged-in non-VIP user its
            // PriceSelectionChange call does nothing; the call after the item is built covers that
            // case.
            GetLoginMessage();
            string key = "0600";
            // Fetches the privilege item for this fixed key; its price fields are overwritten
            // below from ComSetPriceModel.
            var vipitem = await ((NationUserAccount)UserAccountHelper.DefaultAccount)?.GetMaxPrivilegeItem(key);
            ABPriceModel priceModel = ComSetPriceModel();
            // With the fixed model, DigitalPrice becomes 64 + 100 = 164 and Price becomes "164";
            // CreatePurchaseItem later resets both to 64.
            vipitem.DigitalPrice = double.Parse(priceModel.price) + double.Parse(priceModel.discount);
            vipitem.Price = (double.Parse(priceModel.price) + double.Parse(priceModel.discount)).ToString();

            OriginalPrice = priceModel.orginPrice;
            Discounts = priceModel.discount;
            // The second discount is what remains after the first discount and the sale price: 199
            // - 100 - 64 = 35.
            DiscountsAgain = (double.Parse(priceModel.orginPrice) - double.Parse(Discounts) - double.Parse(priceModel.price)).ToString();
            BottomPrice = priceModel.orginPrice + "-" + Discounts + "-" + DiscountsAgain;
            LeftPrice = (double.Parse(priceModel.orginPrice) - double.Parse(Discounts)).ToString();
            UserAccountHelper.DefaultAccount.AgainToPriceSort();
            // CreatePurchaseItem also sets SelectedPrivilegeItem to vipitem, which GeneratedQRCode
            // later purchases.
            SelectedPurchaseItem = CreatePurchaseItem(vipitem);
            // A user already logged in gets the QR code now that the purchase item exists.
            PriceSelectionChange();

        }

        /// <summary>
        /// Returns a new model with fixed strings on each call. Every displayed amount and the
        /// purchase price derive from these three values, and the double.Parse calls rely on them
        /// being plain integers.
        /// </summary>
        public ABPriceModel ComSetPriceModel()
        {
            return new ABPriceModel()
            {
                discount = "100",
                price = "64",
                orginPrice = "199"
            };
        }

        public PurchaseItem CreatePurchaseItem(PrivilegeItem item)
        {
            double value;
            // Returns null when item is null or its Price does not parse; the parsed number only
            // gates this branch and is replaced below.
            if (item != null && double.TryParse(item.Price, out value))
            {
                value = 64d;
                item.Price = "64";
                item.DigitalPrice = value;
                SelectedPrivilegeItem = item;
                ABPriceModel priceModel = ComSetPriceModel();
                // The final price is ComSetPriceModel's price, so with current values Price and
                // DisplayPrice are "¥64" and RealPrice is "64".
                value = double.Parse(priceModel.price);
                item.Price = priceModel.price;
                item.DigitalPrice = value;
                SelectedPrivilegeItem.OriginalPrice = item.OriginalPrice;
                SelectedPrivilegeItem = item;
                // Price keeps the ¥ prefix: the QR cache compares it as "¥64", and GeneratedQRCode
                // trims the ¥ when matching account Privileges.
                return new PurchaseItem
                {
                    Price = "¥" + value.ToString(),
                    DisplayPrice = "¥" + value.ToString(),
                    RealPrice = value.ToString(),
                    Name = "永久",
                    StoreID = item.Key,
                    VIPType = item.VIPType,
                    IsRecommand = true,
                    OriginalPrivilegeItem = item
                };
            }
            return null;
        }
        /// <summary>
        /// Handlers are detached and the trade pollers stopped before closing so the long-lived
        /// account and countdown sources stop calling into this instance. Result false marks the
        /// dialog as dismissed.
        /// </summary>
        private void OnClose()
        {
            CancelEventRegistration();
            cancellationTokenSource.Cancel();
            Result = false;
            CloseAction?.Invoke();
        }



        #endregion

        #region 私有方法

        /// <summary>
        /// 打开登录窗口
        /// </summary>
        private async void Login()
        {
            // Only opens the login UI; the outcome reaches this view model through the
            // CurrentLoginStatusChanged handler attached in OnLoaded.
            UserAccountHelper.LoginUICommon();
        }
        /// <summary>
        /// 取消事件注册
        /// </summary>
        private void CancelEventRegistration()
        {
            // Called from several close paths; removing a handler that is not attached has no
            // effect, so repeated calls do nothing extra.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;
        }

        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            CountDownTimeSpan = obj;
            // At exactly zero the handler detaches itself, so CountDownTimeSpan stays at zero
            // after the countdown ends.
            if (obj == new TimeSpan(0))
            {
                CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;
            }
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            // Every login-status change re-runs the whole login evaluation, which may close the
            // dialog or regenerate the QR code.
            GetLoginMessage();
        }

        /// <summary>
        /// 获取登录相关信息
        /// </summary>
        public void GetLoginMessage()
        {
            // Dispatcher.Invoke runs the checks on the UI thread, whichever thread raised the
            // status change, because they set bound properties and may close the window.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    IsDispalyLoginView = false;
                    // A user who is already VIP has nothing to buy: handlers are detached, Result
                    // is set true, the dialog closes and the VIP info is shown.
                    if (UserAccountHelper.DefaultAccount.User.IsVIP)
                    {
                        CancelEventRegistration();
                        Result = true;
                        CloseAction?.Invoke();
                        UserAccountHelper.DefaultAccount.ShowVipInfo();
                    }
                    else
                    {
                        // A logged-in non-VIP user gets a QR code for the current item and
                        // channel.
                        PriceSelectionChange();
                    }
                }
                else
                {
                    // Any other status, or a successful status without a User, shows the login
                    // prompt.
                    IsDispalyLoginView = true;
                }
            });
        }
        /// <summary>
        /// 登录成功后 价格选择改变后重新生成二维码
        /// </summary>
        private void PriceSelectionChange()
        {
            // All four must hold: an item to buy, a successful login, a user object and no VIP
            // yet.
            if (SelectedPurchaseItem != null
                && UserLoginStatus == LoginStatus.Suc
                && UserAccountHelper.DefaultAccount.User != null
                && !UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                if (IsAliPay)
                {
                    GeneratedQRCode(LoginType.ALI);
                }
                else
                {
                    GeneratedQRCode(LoginType.Wechat);
                }
            }
        }
        /// <summary>
        /// 选择支付宝支付
        /// </summary>
        public void OnAliPay()
        {

        }
        /// <summary>
        /// 选择微信支付
        /// </summary>
        public void OnWechat()
        {

        }
        public void LyPayAction()
        {
            // Any exception, including the one thrown when SelectedPurchaseItem is null, is caught
            // and dropped, so the dialog stays open with no message.
            try
            {
                // IsUserMainFocus picks the popup: true uses the TorlaVex account id and token,
                // false uses the device account's id and token.
                if (DLLRepairNoLogin.AccountHelper.Instance.IsUserMainFocus)
                {
                    SetPayQRCodeEvritra(ConvertGoogitemToPrivilegeItem());
                }
                else
                {
                    SetPayQRCodeByLyDeviceId(ConvertGoogitemToPrivilegeItem(), DLLRepairNoLogin.AccountHelper.Instance.DeviceAccount.Id, DLLRepairNoLogin.AccountHelper.Instance.DeviceAccount.Token);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 转换
        /// </summary>
        /// <returns></returns>
        public TorlaVex.Payment.Model.PrivilegeItem ConvertGoogitemToPrivilegeItem()
        {
            // Reads SelectedPurchaseItem.OriginalPrivilegeItem, so it needs the item built in
            // OnLoaded.
            return LyPayHelp.TransPrivilegeItem(SelectedPurchaseItem.OriginalPrivilegeItem);
        }
        /// <summary>
        /// 设备移植过来的设备支付
        /// </summary>
        /// <param name="privilegeItem"></param>
        /// <param name="accountid"></param>
        /// <param name="token"></param>
        public void SetPayQRCodeByLyDeviceId(TorlaVex.Payment.Model.PrivilegeItem privilegeItem, string accountid, string token)
        {
            // The main window's Win32 handle is passed to the popup together with a platform value
            // cast from a number; a false return only shows a retry-later message.
            IntPtr intPtr = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            if (!TorlaVex.Payment.PaymentManager.Instance.PopUpLyPayByDevice(intPtr, privilegeItem, accountid, token, (TorlaVex.Common.Enums.DataServicesPlatform)19, DateTime.Now, DateTime.Now, PopUpLyPayCallback))
            {
                CamoryUI.CUI.ShowMessageBox("操作过于频繁，请稍后再试");
            }
        }
        /// <summary>
        /// 非设备唤醒的弹窗
        /// </summary>
        /// <param name="privilegeItem"></param>
        public void SetPayQRCodeEvritra(TorlaVex.Payment.Model.PrivilegeItem privilegeItem)
        {
            // Same as the device path, but it uses the id and token from TorlaVex's
            // AccountManager.
            IntPtr intPtr = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            if (!TorlaVex.Payment.PaymentManager.Instance.PopUpLyPay(intPtr, privilegeItem, TorlaVex.Account.AccountManager.Instance.EvritraId, TorlaVex.Account.AccountManager.Instance.EvritraToken, (TorlaVex.Common.Enums.DataServicesPlatform)19, DateTime.Now, DateTime.Now, PopUpLyPayCallback))
            {
                CamoryUI.CUI.ShowMessageBox("操作过于频繁，请稍后再试");
            }
        }

        private void PopUpLyPayCallback(bool paySuccess, string orderNo, TorlaVex.Payment.Model.PrivilegeItem privilegeItem)
        {
            // Only a successful payment acts; a failed one leaves the dialog open.
            if (paySuccess)
            {
                DLLRepairNoLogin.AccountHelper.Instance.RefreshAllVip();
                var local_account = UserAccountHelper.DefaultAccount;
                // AI-category items set PurchaseContent before NotifyPurchased is called.
                if (privilegeItem.Category == TorlaVex.Common.Enums.PrivilegeCategory.AI) local_account.PurchaseContent = "4";
                // The amount is sent in cents: DiscountPrice is scaled by 100 through decimal and
                // truncated to int, so 64 becomes 6400.
                local_account.NotifyPurchased((int)((decimal)privilegeItem.DiscountPrice * 100), "CNY",
                    LyPayHelp.PrivilegeItemTransLYItem(privilegeItem), UserAccountHelper.CurrentPlatform.ToString(),
                    orderNo, true);
                // Closes with Result true after refreshing VIP status and reporting the purchase.
                Close(true);
            }
        }
        /// <summary>
        /// May be called from the poller's thread-pool thread, so Result and CloseAction are set
        /// through the UI dispatcher; cancelling first stops the remaining pollers.
        /// </summary>
        public void Close(bool isPay)
        {
            CancelEventRegistration();
            cancellationTokenSource.Cancel();
            Application.Current.Dispatcher.Invoke(() =>
            {
                Result = isPay;
                CloseAction?.Invoke();
            });
        }
        private async void GeneratedQRCode(LoginType loginType)
        {
            // Proceeds when either the account has a Privileges list or an item was selected; with
            // neither, there is nothing to purchase.
            if (UserAccountHelper.DefaultAccount.Privileges != null || SelectedPrivilegeItem != null)
            {
                if (SelectedPurchaseItem != null)
                {

                    PayChannel = loginType.ToString();
                    IsShowProgressBar = true;

                    // The channel is set on the account before any Purchase call below.
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() =>
                    {
                        return loginType;
                    });
                    // Reuses a code with the same StoreID, displayed price and channel if it is at
                    // most 20 minutes old. For example, one made 19 minutes ago is reused, while
                    // one made 21 minutes ago leads to a new purchase.
                    var qrcode = NationUserAccount.QRCodes.FirstOrDefault(x =>
                            x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID &&
                            x.PurchaseItem?.Price == SelectedPurchaseItem.Price &&
                            x.CurrentLoginType == loginType &&
                            new TimeSpan(DateTime.Now.Ticks - x.CreatTime.Ticks).TotalMinutes <= 20
                        );
                    if (qrcode != null)
                    {
                        if (loginType == LoginType.Wechat)
                        {
                            QRCode = QRCodeHelper.GetWechatAliCode(qrcode.PayResult.SuccessMessage, 5, 4);
                        }
                        else
                        {
                            QRCode = QRCodeHelper.GetWechatAliCode(qrcode.PayResult.SuccessMessage, 5, 4);
                        }
                        QueryTradeStatus(loginType, qrcode.PayResult.PurchaseOrder, SelectedPurchaseItem);
                    }
                    else
                    {
                        PayResult payResult = null;
                        if (SelectedPrivilegeItem != null)
                        {
                            payResult = await UserAccountHelper.DefaultAccount.Purchase(SelectedPrivilegeItem);
                        }
                        else
                        {
                            // Without a selected privilege, the account item is matched by Price
                            // with the ¥ trimmed (for example "64") and by Key equal to StoreID;
                            // FirstOrDefault yields null when none matches.
                            var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Price == SelectedPurchaseItem.Price.TrimStart('¥') && v.Key == SelectedPurchaseItem.StoreID);
                            payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                        }
                        // A null or failed result leaves QRCode unchanged and adds nothing to the
                        // cache; only the progress bar is turned off.
                        if (payResult != null && payResult.IsSuccess)
                        {
                            if (loginType == LoginType.Wechat)
                            {
                                QRCode = QRCodeHelper.GetWechatAliCode(payResult.SuccessMessage, 5, 4);
                            }
                            else
                            {
                                QRCode = QRCodeHelper.GetWechatAliCode(payResult.SuccessMessage, 5, 4);
                            }
                            QueryTradeStatus(loginType, payResult.PurchaseOrder, SelectedPurchaseItem);
                            // The poller's first lookup comes after a one-second delay, which
                            // leaves time for this Add to land before the poller searches the
                            // cache for the order.
                            NationUserAccount.QRCodes.Add(new QRCodeModel() { CurrentLoginType = loginType, PayResult = payResult, PurchaseItem = SelectedPurchaseItem, CreatTime = DateTime.Now });
                        }
                    }
                    IsShowProgressBar = false;
                }
            }
        }

        /// <summary>
        /// Polls once per second on a thread-pool thread. The loop ends when the cached entry is
        /// marked reported, the trade status is Success, or the dialog closes. Reusing a cached QR
        /// code starts another poller for the same order.
        /// </summary>
        private void QueryTradeStatus(LoginType payWay, string tradeNo, PurchaseItem item)
        {
            Task.Run(async () =>
            {
                // Cancellation is checked only at the top of each iteration, so one more delay,
                // lookup and query can follow a close.
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    await Task.Delay(1000);
                    // QRCodes is reached through the type, so an order marked reported by another
                    // poller or dialog also ends this loop.
                    var isReportPayResult = NationUserAccount.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == tradeNo);
                    if (isReportPayResult.IsReported)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Result = true;
                            CloseAction?.Invoke();
                        });
                        return;
                    }
                    else
                    {
                        if (await TradeHelper.QueryTradeStatusAsync(payWay, tradeNo, item) == TradeStatus.Success)
                        {
                            // After payment, a further one-second wait precedes the user-info
                            // refresh that decides VIP status.
                            await Task.Delay(1000);
                            await UserAccountHelper.DefaultAccount.GetUserInfo();

                            // Only a VIP result closes the dialog; otherwise the return below ends
                            // polling with the dialog still open.
                            if (UserAccountHelper.DefaultAccount.User.IsVIP)
                            {
                                // Marking requires RealPrice to parse and a non-empty order
                                // number; for example, "64" qualifies.
                                if (double.TryParse(item.RealPrice, out double result) && !string.IsNullOrEmpty(tradeNo))
                                {
                                    var qrCode = NationUserAccount.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == tradeNo);
                                    // Only the first poller to see the entry unreported marks it,
                                    // so parallel pollers on one order mark it once.
                                    if (!qrCode.IsReported)
                                    {
                                        qrCode.IsReported = true;
                                        CancelEventRegistration();
                                    }
                                }

                                // Close(true) runs even if another poller already marked the
                                // entry.
                                Close(true);
                            }
                            return;
                        }
                    }
                }
            });
        }

        #endregion
    }
}
