/*
 * Drives a purchase popup: it lists coupons for the selected purchase item, works out the best
 * discounted price and requests a payment QR code through the shared account helper. LoadCommand
 * subscribes to login-status and VIP-purchase events, reads the login state and calls
 * PriceSelectionChange. For a logged-in user who is not a forever VIP, that call starts the
 * aggregate, Alipay or WeChat purchase path, and ProcessResult turns the result into QRCode.
 * Coupon status changes from the CouponsConfig singleton refresh the list and price through the
 * handler set in the constructor. OnClose and the VipPurchased handler both detach all three
 * handlers.
 */
using CouponsMg.Coupons;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Properties;
using EasyPay.Utils;
using EasyPay.View;
using EasyPay.View.Activity;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using TorlaVex.Common;
using TorlaVex.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 购物弹窗视图模型
    /// </summary>
    public class KeepPopupViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region 构造方法

        /// <summary>
        /// The commands are created here so bindings find them before LoadCommand runs. The coupon
        /// subscription is made at construction, not on load, so it stays attached until OnClose or
        /// the VipPurchased handler removes it.
        /// </summary>
        public KeepPopupViewModel()
        {
            var couponsConfig = CouponsConfig.GetInstance();
            // Kept so that closing the dialog can detach it from the shared config.
            couponsStatusChanged = () =>
            {
                // The coupon list is refreshed before the price so both reflect the new pickup and
                // expiry status. The price step can also start a new purchase request through
                // PriceSelectionChange.
                UpdateCouponsForSelectedPurchaseItem(SelectedPurchaseItem);
                UpdateProductDiscountInformation();
            };
            couponsConfig.CouponsStatusChanged += couponsStatusChanged;

            // CanPickupCoupons gates each coupon's button, and PickupCoupons re-raises
            // CanExecuteChanged so that state is read again after a pickup.
            CouponsPickupCmd = new RelayCommand<CouponsBaseModel>(PickupCoupons, CanPickupCoupons);
            LoadCommand = new RelayCommand(OnLoaded);
            OnCloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
        }

        private readonly Action couponsStatusChanged;

        /// <summary>
        /// 结束更新商品优惠信息
        /// </summary>
        private void UpdateProductDiscountInformation()
        {
            // Recomputes RealPrice and Discount from the coupons that apply to the selected item.
            // A missing item, a price of zero or less, or an empty or null coupon list leaves the
            // previous values in place.
            if (SelectedPurchaseItem is null)
                return;

            var originalPrice = SelectedPurchaseItem.DigitalDisplayPrice;

            if (originalPrice > 0)
            {
                var coupons = CouponsConfig.GetInstance().GetCoupons(originalPrice, SelectedPurchaseItem.VIPType, selectedPurchaseItem.Key);
                if (coupons?.Count > 0)
                {
                    // Example: with a display price of 100 and a best price of 80, RealPrice
                    // becomes "80" and Discount becomes "20".
                    var realPrice = CaculateBestDiscountPrice(coupons, originalPrice);

                    var discountPrice = originalPrice - realPrice;

                    // Both values are stored as strings from the default ToString, so their
                    // formatting follows the current culture.
                    SelectedPurchaseItem.RealPrice = realPrice.ToString();
                    SelectedPurchaseItem.Discount = discountPrice.ToString();

                    // Overwrites DigitalPrice on the privilege with the same StoreID, so later
                    // lookups of that privilege by StoreID see the discounted price.
                    UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID).DigitalPrice = realPrice;

                    // Re-requests the payment so the QR code is built for the new price once the
                    // user is logged in.
                    PriceSelectionChange();
                }
            }
        }

        #endregion

        #region 属性

        private PurchaseItem selectedPurchaseItem;
        /// <summary>
        /// 选中的购物项
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            set
            {
                // The setter only refreshes the coupon list. The discounted price is recomputed by
                // UpdateProductDiscountInformation, not here.
                Set(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value);
                UpdateCouponsForSelectedPurchaseItem(value);
            }
        }

        /// <summary>
        /// 最大折扣结果
        /// </summary>
        public PayResult MaxPrirePayResult { get; set; }

        /// <summary>
        /// 当前国家默认货币符号
        /// </summary>
        public string CurrencySymbol
        {
            // Taken from the current culture, not from the privilege's Unit, so it may differ from
            // the currency actually charged.
            get => System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }

        /// <summary>
        /// 是否国际化地区
        /// </summary>
        public bool RegionName
        {
            // True only when the culture name is exactly "zh-CN".
            get => System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN" ? true : false;
        }

        /// <summary>
        /// 是否展示优惠信息
        /// </summary>
        public bool IsShowDiscount => UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.win32 ||
            (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");

        /// <summary>
        /// 是否展示native优惠信息
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.win32;

        /// <summary>
        /// 是否展示Microsoft优惠信息
        /// </summary>
        public bool IsShowDiscountMicrosoft => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.uwp;

        /// <summary>
        /// 支付渠道
        /// </summary>
        public string PayChannel { get; set; }

        /// <summary>
        /// 统一下单号
        /// </summary>
        public string PurchaseOrder { get; set; }

        private BitmapImage qRCode;
        /// <summary>
        /// 将要展示的二维码
        /// </summary>
        public BitmapImage QRCode
        {
            get => qRCode;
            set => Set(nameof(QRCode), ref qRCode, value);
        }

        private bool isShowProgressBar;
        /// <summary>
        /// 是否展示ProgressBar
        /// </summary>
        public bool IsShowProgressBar
        {
            get => isShowProgressBar;
            set => Set(nameof(IsShowProgressBar), ref isShowProgressBar, value);
        }

        /// <summary>
        /// 用户登录状态
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        private bool isDispalyLoginView;
        /// <summary>
        /// 是否展示登陆视图
        /// </summary>
        public bool IsDispalyLoginView
        {
            get => isDispalyLoginView;
            set => Set(nameof(IsDispalyLoginView), ref isDispalyLoginView, value);
        }

        private bool isAliPay;
        /// <summary>
        /// 是否支付宝支付
        /// </summary>
        public bool IsAliPay
        {
            get => isAliPay;
            set => Set(nameof(IsAliPay), ref isAliPay, value);
        }

        /// <summary>
        /// WeChat is the default, so PriceSelectionChange takes the OnWechat path unless IsAliPay
        /// has been set.
        /// </summary>
        private bool isWechatPay = true;
        /// <summary>
        /// 是否微信支付
        /// </summary>
        public bool IsWechatPay
        {
            get => isWechatPay;
            set => Set(nameof(IsWechatPay), ref isWechatPay, value);
        }

        /// <summary>
        /// OnClose saves this to settings only when it is true.
        /// </summary>
        private bool notRemindAgain;
        /// <summary>
        /// 不在提示
        /// </summary>
        public bool NotRemindAgain
        {
            get => notRemindAgain;
            set => Set(nameof(NotRemindAgain), ref notRemindAgain, value);
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Titile => "永久会员超值购";

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName => SelectedPurchaseItem is not null ? SelectedPurchaseItem.VIPType switch
        {
            0 => "一个月会员",
            ProductVipType.Quarter => "季度会员",
            ProductVipType.Year => "年度会员",
            ProductVipType.ForeverVIP => "永久会员",
            36 => "三年会员",
            ProductVipType.TwoYear => "两年会员",
            _ => "超值会员"
        } : "超值会员";

        /// <summary>
        /// 关闭命令
        /// </summary>
        public RelayCommand OnCloseCommand { get; set; }

        /// <summary>
        /// 登陆命令
        /// </summary>
        public RelayCommand LoginCommand { get; set; }

        /// <summary>
        /// 支付宝支付命令
        /// </summary>
        public RelayCommand AliPayCommand { get; set; }
        /// <summary>
        /// 微信支付命令
        /// </summary>
        public RelayCommand WechatCommand { get; set; }
        /// <summary>
        /// 页面加载命令
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// 领取优惠券命令
        /// </summary>
        public RelayCommand<CouponsBaseModel> CouponsPickupCmd { get; set; }

        /// <summary>
        /// 优惠券模型
        /// </summary>
        public CommonLibrary.Categories.ConcurrentObservableCollection<CouponsBaseModel> CouponsModels { get; set; } = new CommonLibrary.Categories.ConcurrentObservableCollection<CouponsBaseModel>();

        /// <summary>
        /// 结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭窗口动作
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// 是否为聚合支付模式
        /// </summary>
        public bool IsEvritraLyPay { get => UserAccountHelper.IsEvritraLYMode; }
        #endregion

        #region 私有方法
        /// <summary>
        /// 更新当前购物项优惠信息
        /// </summary>
        /// <param name="purchaseItem"></param>
        private void UpdateCouponsForSelectedPurchaseItem(PurchaseItem purchaseItem)
        {
            // Replaces the coupon list for the given item. When the price is zero or less, the old
            // list stays on screen.
            if (purchaseItem is null)
                return;

            var originalPrice = purchaseItem.DigitalDisplayPrice;

            if (originalPrice > 0)
            {
                var coupons = CouponsConfig.GetInstance().GetCoupons(originalPrice, purchaseItem.VIPType, purchaseItem.Key);
                // Clearing before AddRange makes the list a full replacement rather than an
                // append. The explicit RaisePropertyChanged notifies bindings that watch the
                // property itself.
                CouponsModels.Clear();
                this.CouponsModels.AddRange(coupons);
                RaisePropertyChanged(nameof(CouponsModels));
            }

        }


        /// <summary>
        /// 计算最优惠的价格
        /// </summary>
        /// <param name="coupons"></param>
        /// <param name="price"></param>
        /// <returns></returns>
        private double CaculateBestDiscountPrice(List<CouponsBaseModel> coupons, double price)
        {
            // Compares two strategies and returns the lower price. The first applies every
            // eligible stackable coupon in sequence; the second applies each eligible coupon alone
            // to the original price. A coupon is eligible when it is picked up, not expired and
            // its ThresholdAmount does not exceed the original price.
            double discountPrice = price;

            // Stackable thresholds are checked against the original price, not the running price,
            // so a coupon stays eligible even after earlier coupons bring the price below its
            // threshold.
            var stackableCoupons = coupons.Where(c => c.IsStackable && c.ThresholdAmount <= price && c.IsPickedUp && !c.IsExpired).ToList();

            var fullReductionStackable = stackableCoupons.Where(c => c.CouponsType == CouponsType.FullReduction).ToList();
            // All Discount-type coupons run before FullReduction ones. Each coupon receives the
            // running price left by the one before it, so this order decides what price every
            // coupon sees.
            stackableCoupons.Where(c => c.CouponsType == CouponsType.Discount).ToList().ForEach(c =>
            {
                discountPrice = c.CaculateDiscount(discountPrice);
            });

            fullReductionStackable.ForEach(c =>
            {
                discountPrice = c.CaculateDiscount(discountPrice);
            });


            // This pass includes stackable coupons as well, each applied alone to the original
            // price. Example: if stacking gives 72 and one coupon alone gives 70, the result is
            // 70.
            coupons.Where(c => c.ThresholdAmount <= price && c.IsPickedUp && !c.IsExpired).ToList().ForEach(c =>
             {
                 var tempCaculateDiscountPrice = c.CaculateDiscount(price);
                 if (tempCaculateDiscountPrice < discountPrice)
                     discountPrice = tempCaculateDiscountPrice;
             });

            return discountPrice;
        }
        /// <summary>
        /// 是否能领取优惠卷
        /// </summary>
        /// <param name="coupons"></param>
        /// <returns></returns>
        public bool CanPickupCoupons(CouponsBaseModel coupons)
        {
            // A null parameter leaves the command enabled; PickupCoupons then picks up nothing and
            // only re-queries the command.
            if (coupons is null)
                return true;
            return coupons.CanBePickup;
        }
        /// <summary>
        /// 领取优惠卷
        /// </summary>
        /// <param name="coupons"></param>
        public void PickupCoupons(CouponsBaseModel coupons)
        {
            coupons?.PickUp();
            // Re-queries CanExecute so the button reflects the coupon's updated CanBePickup.
            CouponsPickupCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 页面加载事件
        /// </summary> 
        private void OnLoaded()
        {
            // GetLoginMessage must run before PriceSelectionChange because the latter decides from
            // UserLoginStatus, which GetLoginMessage sets.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            GetLoginMessage();
            PriceSelectionChange();
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
        }

        /// <summary>
        /// 会员购买成功退出
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="unit"></param>
        /// <param name="kind"></param>
        /// <param name="channel"></param>
        /// <param name="orderNo"></param>
        /// <param name="suc"></param>
        /// <param name="source"></param>
        /// <param name="isRenewal"></param>
        /// <param name="purchaseContent"></param>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            // The handlers detach themselves before closing. Any VipPurchased event closes the
            // dialog; the success flag and the other arguments are not checked.
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            CouponsConfig.GetInstance().CouponsStatusChanged -= couponsStatusChanged;
            CloseAction.Invoke();
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        private async void OnClose()
        {
            // Only a checked box is saved, so unchecking it later does not clear a value saved
            // earlier.
            if(NotRemindAgain)
            {
                Settings.Default.NotRemindAgain = NotRemindAgain;
                Settings.Default.Save();
            }
            // The dialog reports true and closes before the handlers are detached and before any
            // follow-up dialog is shown.
            this.Result = true;
            CloseAction?.Invoke();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CouponsConfig.GetInstance().CouponsStatusChanged -= couponsStatusChanged;
            // The follow-up weekly VIP dialog is shown only to a missing or non-VIP user, when
            // IsPutPlatform is set, the test role equals "b" and the Alipay signing config exists.
            if (UserAccountHelper.DefaultAccount.User == null || !UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                if (UserAccountHelper.IsPutPlatform && UserAccountHelper.WeekVipTestRole.Equals("b") && UserAccountHelper.WeekVipAlipaySigningConfigModel != null)
                {
                    // Falls back to "MainWindow" when the account has no WindowKey of its own.
                    string windowKey = "MainWindow";
                    var baseUserAccount = UserAccountHelper.DefaultAccount;
                    if (!string.IsNullOrEmpty(baseUserAccount.WindowKey))
                    {
                        windowKey = baseUserAccount.WindowKey;
                    }

                    WeekVipActivityUserControl weekVipActivity = Dialog.Show<WeekVipActivityUserControl>(windowKey);
                    // The dialog's result is awaited but not used.
                    await weekVipActivity.GetResultAsync<bool>();
                }
            }
        }

        /// <summary>
        /// 登陆按钮
        /// </summary>
        private async void Login()
        {
            // "0" is sent on the "LoginStatue" token before any attempt. Only a Fail status goes
            // on to log in, ending with "1" on success or "-1" on failure.
            Messenger.Default.Send<string>("0", "LoginStatue");
            if (UserLoginStatus == LoginStatus.Fail)
            {
                var isLoginSuccess = false;
                if (UserAccountHelper.IsEvritraLYMode)
                {
                    // In EvritraLY mode two auto-login calls run in sequence: the first result,
                    // converted to bool, becomes the first argument of the second, and only the
                    // second result counts.
                    var isAppToWebLoginSucess = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);
                    isLoginSuccess = await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(Convert.ToBoolean(isAppToWebLoginSucess), false);
                }
                else
                {
                    // Outside that mode, the UserLogin dialog opens on the account's window and
                    // its boolean result decides success.
                    isLoginSuccess = await Dialog
                                           .Show<UserLogin>(UserAccountHelper.DefaultAccount.WindowKey)
                                           .Initialize<UserLoginViewModel>(v =>
                                           {
                                           })
                                           .GetResultAsync<bool>();
                }

                if (isLoginSuccess)
                {
                    // UserLoginStatus here is the value set through the status-changed handler. A
                    // forever VIP has nothing to buy, so the popup closes with Result true; any
                    // other user gets a fresh payment request.
                    if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        this.Result = true;

                        CloseAction?.Invoke();
                    }
                    else
                    {
                        PriceSelectionChange();
                    }
                    Messenger.Default.Send<string>("1", "LoginStatue");
                }
                else
                {
                    Messenger.Default.Send<string>("-1", "LoginStatue");
                }
            }
        }

        /// <summary>
        /// 支付宝支付按钮
        /// </summary>
        public async void OnAliPay()
        {
            // Nothing happens while Privileges is null. SelectedPurchaseItem must be set, because
            // its StoreID selects the privilege to purchase.
            if (UserAccountHelper.DefaultAccount.Privileges is not null)
            {
                PayChannel = "alipay";
                IsShowProgressBar = true;

                // The pay type is set before Purchase is called, so the request is made for
                // Alipay.
                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);

                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                var payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                ProcessResult(payResult);
                // The order number from the latest request replaces any earlier one;
                // ReportPurchase only reports when it is non-empty.
                PurchaseOrder = payResult.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 微信支付按钮
        /// </summary>
        public async void OnWechat()
        {
            // Same sequence as OnAliPay, with the "wechat" channel and the WeChat pay type.
            if (UserAccountHelper.DefaultAccount.Privileges is not null)
            {
                PayChannel = "wechat";
                IsShowProgressBar = true;

                UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);

                var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                var payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                ProcessResult(payResult);
                PurchaseOrder = payResult.PurchaseOrder;
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 聚合支付
        /// </summary>
        public async void AggregatePayment()
        {
            try
            {
                if (UserAccountHelper.DefaultAccount.Privileges is not null)
                {
                    IsShowProgressBar = true;
                    // This path sets the EvritraLY pay type and does not set PayChannel.
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.EvritraLY);

                    // Purchase assigns payResult before it is read, so the result used below
                    // always comes from the new request.
                    var payResult = MaxPrirePayResult;
                    var item = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                    payResult = await UserAccountHelper.DefaultAccount.Purchase(item);
                    // A null result leaves QRCode and PurchaseOrder as they were.
                    if (payResult != null)
                    {
                        ProcessResult(payResult);
                        PurchaseOrder = payResult.PurchaseOrder;
                        IsShowProgressBar = false;
                    }

                }
            }
            catch (Exception)
            {
                // A failed request only hides the progress bar; the previous QR code and order
                // number stay.
                IsShowProgressBar = false;
            }
        }

        /// <summary>
        /// 处理购买结果
        /// </summary>
        /// <param name="payResult"></param>
        public void ProcessResult(PayResult payResult)
        {

            // A failed result clears QRCode so a code from an earlier request is not left on
            // screen.
            if (payResult.IsSuccess)
            {
                // The success message is the content encoded into the QR image.
                QRCode = QRCodeHelper.Code(payResult.SuccessMessage, 5, 4);
            }
            else
            {
                QRCode = null;
            }
        }

        /// <summary>
        /// 登陆状态改变事件
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        ///<summary>
        /// 重新进行获取登陆用户信息
        ///</summary>
        public void GetLoginMessage()
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so UserLoginStatus
            // is already set when this method returns to OnLoaded.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    // The login view is hidden only when the status is Suc and a User object
                    // exists; any other combination shows it.
                    IsDispalyLoginView = false;
                }
                else
                {
                    IsDispalyLoginView = true;
                }
            });
        }

        /// <summary>
        /// 价格选择改变事件
        /// </summary>
        private void PriceSelectionChange()
        {
            // Picks the payment path for the selected item. Nothing is requested while logged out,
            // for a forever VIP, or when no item is selected.
            if (SelectedPurchaseItem is not null)
            {
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    if (UserAccountHelper.DefaultAccount.User.IsForeverVIP)
                    {
                        return;
                    }
                    // In EvritraLY mode the aggregate path is used whatever the Alipay or WeChat
                    // selection is.
                    if (UserAccountHelper.IsEvritraLYMode)
                    {
                        AggregatePayment();

                    }
                    else
                    {
                        if (IsAliPay)
                        {
                            OnAliPay();
                        }
                        else
                        {
                            OnWechat();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 上报购买信息
        /// </summary>
        private void ReportPurchase(PurchaseItem purchaseItem)
        {
            // Reports only after a purchase request has produced an order number.
            if (!string.IsNullOrEmpty(PurchaseOrder))
            {
                // The privilege is matched by StoreID and by its Price string, compared against
                // the item's Price with any leading '¥' removed.
                var currentPurchaseItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Price == purchaseItem.Price.TrimStart('¥') && v.Key == purchaseItem.StoreID);
                // The amount is sent in cents. Casting through decimal keeps values such as 29.9
                // exact, giving 2990, where double arithmetic could yield 2989.999… and truncate
                // to 2989.
                UserAccountHelper.DefaultAccount.NotifyPurchased((int)((decimal)currentPurchaseItem.DigitalPrice * 100), "CNY", currentPurchaseItem.VIPType.GetValueOrDefault(), PayChannel, PurchaseOrder, true);
            }
        }

        #endregion
    }
}
