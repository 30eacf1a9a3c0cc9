/*
 * Drives a retention payment dialog with a countdown. On load it fetches the account's top
 * privilege item for "0705" and turns it into a fixed-price monthly purchase item. For a logged-in
 * non-VIP user it then requests a WeChat order and an Alipay order and shows their QR codes,
 * caching and reusing each order in NationUserAccount.QRCodes for 20 minutes. Payment is confirmed
 * through the 360 SDK pay event on the PaoWan platform, or elsewhere by polling the trade status
 * once a second. A confirmed VIP purchase is reported once, marked IsReported, and closes the
 * dialog with Result true, while timeout and the close command close it with false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using EasyPay.Utils;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using TorlaVex.Account;
using TorlaVex.Common.Enums;
using SDK360Pay;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 续费分流（续费成功后关闭界面）
    /// </summary>
    public class QHRetainViewModel : GalaSoft.MvvmLight.ViewModelBase, IDialogResultable<bool>
    {
        #region 属性
        /// <summary>
        /// Text shown to the user, such as "59秒后失效", rebuilt on every countdown tick.
        /// </summary>
        private string countDownTimeSpanText;

        /// <summary>
        /// 倒计时（文本）
        /// </summary>
        public string CountDownTimeSpanText
        {
            get => countDownTimeSpanText;
            set => Set(nameof(CountDownTimeSpanText), ref countDownTimeSpanText, value, true);
        }

        /// <summary>
        /// Remaining seconds from the latest tick; its integer part drives both the text and the
        /// timeout check.
        /// </summary>
        private double countDownTime;

        /// <summary>
        /// 倒计时（数字倒数）
        /// </summary>
        public double CountDownTime
        {
            get => countDownTime;
            set => Set(nameof(CountDownTime), ref countDownTime, value, true);
        }

        /// <summary>
        ///     支付通道
        /// </summary>
        public string PayChannel { get; set; }

        /// <summary>
        /// 用户登录状态
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        /// <summary>
        /// Built by CreatePurchaseItem from the max privilege item. Its StoreID and Price form the
        /// cache key for reusing orders, and while it is null no QR code is requested.
        /// </summary>
        private PurchaseItem selectedPurchaseItem;

        /// <summary>
        /// 选中的价格
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            set => Set(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value, true);
        }

        /// <summary>
        /// Privilege item after CreatePurchaseItem has repriced it. When set, GeneratedQRCode
        /// purchases it directly instead of looking the privilege up by StoreID.
        /// </summary>
        private PrivilegeItem selectedPrivilegeItem;

        /// <summary>
        /// 选中的价格
        /// </summary>
        public PrivilegeItem SelectedPrivilegeItem
        {
            get => selectedPrivilegeItem;
            set => Set(nameof(SelectedPrivilegeItem), ref selectedPrivilegeItem, value, true);
        }

        /// <summary>
        /// Its Price becomes the OriginalPrice of the item CreatePurchaseItem builds, so it has to
        /// be set before loading reaches that call.
        /// </summary>
        private PurchaseItem vipForverPurchaseItem;

        /// <summary>
        /// 永久会员购买参数
        /// </summary>
        public PurchaseItem VipForverPurchaseItem
        {
            get => vipForverPurchaseItem;
            set => Set(nameof(VipForverPurchaseItem), ref vipForverPurchaseItem, value, true);
        }

        /// <summary>
        /// Assigned only on the PaoWan platform, built from the pay result's SuccessMessage.
        /// </summary>
        private BitmapImage wxQrcode;

        /// <summary>
        ///   微信二维码
        /// </summary>
        public BitmapImage WxQrcode
        {
            get => wxQrcode;
            set => Set(nameof(WxQrcode), ref wxQrcode, value, true);
        }

        private BitmapImage aliQrcode;

        /// <summary>
        ///	支付宝二维码
        /// </summary>
        public BitmapImage AliQrcode
        {
            get => aliQrcode;
            set => Set(nameof(AliQrcode), ref aliQrcode, value, true);
        }

        /// <summary>
        /// Starts true so a loading state shows until the first Alipay code. Only the
        /// fresh-purchase PaoWan branch clears it; reusing a cached order leaves it unchanged.
        /// </summary>
        private bool aliQrcodeLoading = true;

        /// <summary>
        ///	支付宝二维码是否正在加载
        /// </summary>
        public bool AliQrcodeLoading
        {
            get => aliQrcodeLoading;
            set => Set(nameof(AliQrcodeLoading), ref aliQrcodeLoading, value, true);
        }

        private bool wxQrcodeLoading = true;

        /// <summary>
        ///	微信二维码是否正在加载
        /// </summary>
        public bool WxQrcodeLoading
        {
            get => wxQrcodeLoading;
            set => Set(nameof(WxQrcodeLoading), ref wxQrcodeLoading, value, true);
        }

        #endregion
        #region 结果

        /// <summary>
        /// 窗体返回值
        /// </summary>
        public bool Result { get; set; }

        #endregion


        #region 窗体事件

        /// <summary>
        /// 关闭窗体方法，用于传递该ViewModel给View
        /// </summary>
        public Action CloseAction { get; set; }

        #endregion
        /// <summary>
        ///关闭窗体命令
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 加载命令
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public QHRetainViewModel()
        {
            // Only the commands are created here; event subscriptions wait for LoadCommand, so
            // nothing is hooked before the view loads.
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
        }

        /// <summary>
        /// 窗体加载方法
        /// </summary>
        private async void OnLoaded()
        {
            // Subscribing before the await means a login that happens during the fetch still
            // triggers GetLoginMessage. CancelEventRegistration removes this handler again.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            var maxPrivilegeItem = await (UserAccountHelper.DefaultAccount as NationUserAccount)?.GetMaxPrivilegeItem("0705");
            // If no item comes back, no purchase item is created and no QR code is requested, but
            // the countdown still starts.
            if (maxPrivilegeItem != null)
            {
                SelectedPurchaseItem = CreatePurchaseItem(maxPrivilegeItem);
                GetLoginMessage();
            }

            // Records when the dialog was last shown, as a local-time string under
            // QH_VIPretain_lasttime.
            DLLRepairNoLogin.AccountHelper.Instance.SetRegistryKey("QH_VIPretain_lasttime",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            //开启倒数计时
            CountdownHelper.QHStartTimer();

            // Attached after the timer starts; CancelCountDown detaches it.
            CountdownHelper.QHCountdownTask += CountdownHelper_CountdownTask;
        }


        /// <summary>
        /// Example: a tick of 59.7 seconds shows "59秒后失效". Because the value is truncated, 0.9
        /// seconds already counts as 0, and the dialog closes with Result false.
        /// </summary>
        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            this.CountDownTime = obj.TotalSeconds;
            this.CountDownTimeSpanText = $"{(int)CountDownTime}秒后失效";
            if (((int)CountDownTime) <= 0)
            {
                Result = false;
                CancelEventRegistration();
                CancelCountDown();
                this.CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// 创建购买参数
        /// </summary>
        /// <param name="item"></param>
        public PurchaseItem CreatePurchaseItem(PrivilegeItem item)
        {

            // Returns null when item is null or its Price is not a number, and in that case
            // SelectedPrivilegeItem is left as it was.
            if (item != null && double.TryParse(item.Price, out var realPrice))
            {
                item.Price = realPrice.ToString();
                item.DigitalPrice = realPrice;
                this.SelectedPrivilegeItem = item;
                // From here the price is fixed at 19 whatever was parsed. For example, a server
                // price of "30" becomes "19" with DigitalPrice 19, and the returned item shows
                // "¥19".
                realPrice = 19;
                item.Price = "19";
                item.DigitalPrice = realPrice;
                SelectedPrivilegeItem.OriginalPrice = item.OriginalPrice;
                this.SelectedPrivilegeItem = item;
                // StoreID comes from item.Key, which GeneratedQRCode matches against Privileges
                // keys and cached entries. The "¥19" Price is also part of that cache key.
                return new PurchaseItem
                {
                    Price = "¥" + realPrice.ToString(),
                    DisplayPrice = "¥" + realPrice.ToString(),
                    RealPrice = realPrice.ToString(),
                    Name = "月度",
                    StoreID = item.Key,
                    VIPType = item.VIPType,
                    IsRecommand = true,
                    OriginalPrivilegeItem = item,
                    OriginalPrice = VipForverPurchaseItem.Price
                };
            }

            return null;
        }

        /// <summary>
        /// 关闭窗体方法
        /// </summary>
        private void OnClose()
        {
            CancelEventRegistration();
            // A manual close reports Result false, the same as a timeout.
            Result = false;
            CancelCountDown();
            this.CloseAction?.Invoke();
        }

        /// <summary>
        /// 关闭窗体，取消倒计时的显示
        /// </summary>
        public void CancelCountDown()
        {
            // Any exception from stopping the timer or detaching the handler is swallowed, so the
            // close path still reaches CloseAction.
            try
            {
                //取消倒计时的显示
                CountdownHelper.QHStopTimer();
                CountdownHelper.QHCountdownTask -= CountdownHelper_CountdownTask;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 取消订阅事件
        /// </summary>
        private void CancelEventRegistration()
        {
            // This can run several times (timeout, close, VIP found, poller report). Removing a
            // delegate that is not subscribed does nothing, and cancelling an already-cancelled
            // source does nothing either.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            // The dialog is done, so its trade pollers stop and the 360 SDK's pay event no longer
            // reaches it.
            cancellationTokenSource.Cancel();
            // Detaches the shared static handler that QueryTradeStatus attaches on PaoWan.
            Sdk360PayHelper.PayStatusChanged -= _360SDKTool.Sdk360PayHelper_PayStatusChanged;
        }

        /// <summary>
        /// One source per dialog. Once it is cancelled, every polling loop of this instance exits
        /// at its next check.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            // Re-runs the login check on every status change, so logging in while the dialog is
            // open produces the QR codes.
            GetLoginMessage();
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public void GetLoginMessage()
        {
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // Runs the lambda on the UI thread and waits for it. The lambda has no await, so all
            // its work is done by the time Invoke returns.
            dispatcher.Invoke(new Func<Task>(async () =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;

                //已登录获取用户信息 并生成二维码
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    //非会员则生成二维码
                    if (!UserAccountHelper.DefaultAccount.User.IsVIP)
                    {
                        // The WeChat order is requested first and the Alipay order after a 250 ms
                        // pause on the UI thread. GeneratedQRCode is async void, so each call runs
                        // only until its first await before the next one starts.
                        PriceSelectionChange(false);
                        System.Threading.Thread.Sleep(250);
                        PriceSelectionChange(true);
                    }
                    else
                    {
                        // The user is already VIP, so the dialog closes as a success without
                        // requesting any order.
                        CancelEventRegistration();
                        Result = true;
                        this.CloseAction?.Invoke();
                    }
                }
            }));
        }

        /// <summary>
        /// 切换支付方式
        /// </summary>
        /// <param name="IsAliPay"></param>
        private void PriceSelectionChange(bool IsAliPay)
        {
            // Repeats the login and VIP checks, so no order is requested for a logged-out or VIP
            // user whoever calls this method.
            if (SelectedPurchaseItem != null && UserLoginStatus == LoginStatus.Suc &&
                UserAccountHelper.DefaultAccount.User != null &&
                !UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                if (IsAliPay)
                    GeneratedQRCode(LoginType.ALI);
                else
                    GeneratedQRCode(LoginType.Wechat);
            }
        }

        /// <summary>
        /// 切换支付方式
        /// </summary>
        /// <param name="loginType"></param>
        private async void GeneratedQRCode(LoginType loginType)
        {
            // Proceeds if either source is available. With SelectedPrivilegeItem null, the
            // purchase falls back to a lookup in Privileges by StoreID.
            if (UserAccountHelper.DefaultAccount.Privileges != null || SelectedPrivilegeItem != null)
            {
                if (SelectedPurchaseItem is PurchaseItem purchaseItem)
                {
                    // Both record the channel of the latest request. After the WeChat-then-Alipay
                    // sequence, Alipay is what remains.
                    PayChannel = loginType.ToString();
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => loginType);

                    // Reuse rule: same StoreID, Price and channel, created no more than 20 minutes
                    // ago. An entry made 19 minutes ago reuses its order, while at 21 minutes a
                    // new purchase is made. Stale entries stay in the list and are only filtered
                    // out here.
                    var qrcodeModels = NationUserAccount.QRCodes.FirstOrDefault(x =>
                        x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID &&
                        x.PurchaseItem?.Price == SelectedPurchaseItem.Price && x.CurrentLoginType == loginType &&
                        new TimeSpan(DateTime.Now.Ticks - x.CreatTime.Ticks).TotalMinutes <= 20);
                    if (qrcodeModels != null)
                    {
                        // Only PaoWan builds a QR image from the SuccessMessage; other platforms
                        // just start payment confirmation.
                        if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.PaoWan)
                        {
                            if (loginType == LoginType.Wechat)
                                WxQrcode = QRCodeHelper.Code(qrcodeModels.PayResult.SuccessMessage, 5, 8);
                            else
                                AliQrcode = QRCodeHelper.Code(qrcodeModels.PayResult.SuccessMessage, 5, 8);
                        }

                        // Restarts confirmation for the existing order number without making a new
                        // purchase.
                        QueryTradeStatus(loginType, qrcodeModels.PayResult.PurchaseOrder, SelectedPurchaseItem);
                    }
                    else
                    {

                        PayResult result = null;

                        if (SelectedPrivilegeItem != null  )
                        {
                            result = await UserAccountHelper.DefaultAccount.Purchase(this.SelectedPrivilegeItem);
                        }
                        else
                        {
                            var selectedPrivilegeItem = UserAccountHelper.DefaultAccount.Privileges
                                .FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                            result = await UserAccountHelper.DefaultAccount.Purchase(selectedPrivilegeItem);
                        }
                        // A null or failed result leaves the QR image and loading flag unchanged
                        // and caches nothing.
                        if (result != null && result.IsSuccess)
                        {
                            // Setting the bound image properties and adding to the shared cache
                            // list both happen on the UI thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                           {
                               if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.PaoWan)
                               {
                                   if (loginType == LoginType.Wechat)
                                       WxQrcode = QRCodeHelper.Code(result.SuccessMessage, 5, 8);
                                   else
                                       AliQrcode = QRCodeHelper.Code(result.SuccessMessage, 5, 8);
                                   if (LoginType.Wechat == loginType)
                                   {
                                       WxQrcodeLoading = false;
                                   }
                                   else
                                   {

                                       this.AliQrcodeLoading = false;
                                   }
                               }
                               // Confirmation starts before the entry is cached. Both steps finish
                               // inside this Invoke, well before the poller's first lookup one
                               // second later.
                               QueryTradeStatus(loginType, result.PurchaseOrder, SelectedPurchaseItem);
                               //加载完成后  存储本地
                               NationUserAccount.QRCodes.Add(new QRCodeModel
                               {
                                   CurrentLoginType = loginType,
                                   PayResult = result,
                                   PurchaseItem = SelectedPurchaseItem,
                                   CreatTime = DateTime.Now
                               });
                           });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询支付状态
        /// </summary>
        /// <param name="payWay"></param>
        /// <param name="tradeNo"></param>
        /// <param name="item"></param>
        private void QueryTradeStatus(LoginType payWay, string tradeNo, PurchaseItem item)
        {
            // PaoWan confirmation comes through the 360 SDK event. PaySuccessAction is replaced on
            // every call, so only the latest request's closure, and its dialog, receives it.
            if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.PaoWan)
            {
                // Removing before adding keeps at most one subscription of this handler, even
                // though every QR request calls this method.
                Sdk360PayHelper.PayStatusChanged -= _360SDKTool.Sdk360PayHelper_PayStatusChanged;
                _360SDKTool.PaySuccessAction = e =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Func<Task>(async () =>
                    {
                        // Refreshes the account once if the user is not yet VIP. If the user is
                        // still not VIP afterwards, the event is ignored and the dialog stays
                        // open.
                        if (!UserAccountHelper.DefaultAccount.User.IsVIP)
                        {
                            await TorlaVex.Account.AccountManager.Instance.RefreshCurrentAccount();
                        }

                        if (!UserAccountHelper.DefaultAccount.User.IsVIP)
                        {
                            return;
                        }

                        // The purchase is reported by the order id from the SDK request, and that
                        // request's Amount is cast to int.
                        if (!string.IsNullOrEmpty(e.OrderContext.OrderRequest.OrderId))
                        {
                            var qrCodeModel = NationUserAccount.QRCodes.FirstOrDefault(x =>
                                x.PayResult.PurchaseOrder == e.OrderContext.OrderRequest.OrderId);
                            if ( !qrCodeModel.IsReported)
                            {
                                UserAccountHelper.DefaultAccount.NotifyPurchased(
                                    (int)e.OrderContext.OrderRequest.Amount,
                                    "CNY",
                                    (int)qrCodeModel.PurchaseItem.VIPType,
                                    "QH360LY",
                                    e.OrderContext.OrderRequest.OrderId,
                                    true);
                                // Both confirmation paths check this flag, so each order is
                                // reported only once.
                                qrCodeModel.IsReported = true;

                            }
                        }

                        // Closes as a success once the user is VIP, even when the event carried no
                        // order id.
                        Result = true;
                        this.CloseAction?.Invoke();
                    }));
                };
                Sdk360PayHelper.PayStatusChanged += _360SDKTool.Sdk360PayHelper_PayStatusChanged;
            }
            else
            {
                // Polls once per second. It stops when the order is marked reported, by this loop
                // or by the SDK path, once the trade status reports success, or when the dialog is
                // done.
                Task.Run(async () =>
                {
                    while (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // The first check happens one second after the poller starts.
                        await Task.Delay(1000);
                        //判断是否已经订阅成功了
                        var qrCodeModel =
                            NationUserAccount.QRCodes?.FirstOrDefault(x => x.PayResult.PurchaseOrder == tradeNo);
                        // The order was already reported by another path, so this dialog just
                        // closes as a success.
                        if (qrCodeModel != null && qrCodeModel.IsReported)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                Result = true;
                                this.CloseAction?.Invoke();
                            });
                            break;
                        }

                        if (await TradeHelper.QueryTradeStatusAsync(payWay, tradeNo, item) == TradeStatus.Success)
                        {
                            // Waits another second before re-fetching user info, so the VIP flag
                            // reflects the paid order.
                            await Task.Delay(1000);
                            //判断是否已经订阅成功了
                            await UserAccountHelper.DefaultAccount.GetUserInfo();
                            if (UserAccountHelper.DefaultAccount.User.IsVIP)
                            {
                                // If RealPrice does not parse or tradeNo is empty, nothing is
                                // reported, but the dialog still closes as a success below.
                                if (double.TryParse(item.RealPrice, out var RealPrice))
                                {
                                    if (!string.IsNullOrEmpty(tradeNo))
                                    {
                                        var codeModel =
                                            NationUserAccount.QRCodes?.FirstOrDefault(x =>
                                                x.PayResult.PurchaseOrder == tradeNo);
                                        if (!codeModel.IsReported)
                                        {
                                            var account = UserAccountHelper.DefaultAccount;
                                            // Yuan to fen: RealPrice "19.9" reports 1990.
                                            account.NotifyPurchased((int)((decimal)RealPrice * 100), "CNY",
                                                (int)item.VIPType, "QH360LY", tradeNo, true);

                                            codeModel.IsReported = true;
                                            // Cancels the shared source, which also stops the
                                            // poller running for the other payment channel.
                                            CancelEventRegistration();
                                        }
                                    }
                                }

                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Result = true;
                                    this.CloseAction?.Invoke();
                                });
                            }

                            // A successful trade status ends this poller either way. If the user
                            // was not yet seen as VIP, this loop does not close the dialog.
                            return;
                        }
                    }
                });
            }
        }
    }
}
