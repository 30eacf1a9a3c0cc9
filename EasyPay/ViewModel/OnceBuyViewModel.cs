/*
 * Runs the one-time purchase panel. On load it shows the first entry of
 * UserAccountHelper.OnceDaysPrices with a marked-up original price. It then closes for a VIP user,
 * shows a not-logged-in mask when there is no user, or fetches a payment QR code. The channel
 * comes from IsEvritraLYMode first and from the WeChat/Alipay toggle second, and flipping the
 * toggle fetches a new code. Loaded also subscribes to VipPurchased, whose first event closes the
 * panel. Logging in through DoLoginCommand re-runs the status check, and CloseClontrol reports
 * through Result whether the user is VIP.
 */
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Utils;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Windows;
using System.Windows.Media;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Result and CloseAction are not declared here; they come from VipBaseViewModel.
    /// </summary>
    public class OnceBuyViewModel : VipBaseViewModel
    {
        /// <summary>
        /// The commands only route to methods below; no prices or pay codes load until
        /// LoadedMainCommand runs.
        /// </summary>
        public OnceBuyViewModel()
        {
            LoadedMainCommand = new GalaSoft.MvvmLight.Command.RelayCommand(Loaded);
            CloseCommand = new GalaSoft.MvvmLight.Command.RelayCommand(CloseClontrol);
            DoLoginCommand = new GalaSoft.MvvmLight.Command.RelayCommand(LocginAction);
        }

        public void Loaded()
        {
            LoadPriceDate();
            CheckPromotionStatus();
            // The handler removes itself on the first purchase event, so each Loaded call adds one
            // subscription that one event releases.
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
        }

        /// <summary>
        /// Any purchase event closes the panel; its amount, channel and success flag are ignored.
        /// </summary>
        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc, string source, bool isRenewal, string purchaseContent)
        {
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            this.CloseAction.Invoke();
        }



        /// <summary>
        /// 属性数据加载
        /// </summary>
        public void LoadPriceDate()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Only the first price entry is used; a null or empty list leaves all price text
                // and VipProduct unset.
                if (UserAccountHelper.OnceDaysPrices != null && UserAccountHelper.OnceDaysPrices.Length > 0)
                {
                    PrivilegeItem price = UserAccountHelper.OnceDaysPrices[0];
                    // The original price is 1.2 times DigitalPrice with one decimal, e.g. 9.9
                    // gives 11.88, shown as 11.9.
                    string originalPrice = (price.DigitalPrice * 1.2).ToString("#0.0");
                    price.OriginalPrice = "￥" + originalPrice;
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.VipProduct = price;
                        // The shown price uses Price as given, while the markup above is computed
                        // from DigitalPrice.
                        RealPrice = "¥" + price.Price;
                        // Joins the label with the symbol-prefixed value, e.g. 原价 ￥11.9.
                        OrgPrice = "原价 " + price.OriginalPrice;
                        TripTtitle = "本次体验只需要 ¥" + price.Price;
                        SubTripTitle = "「一杯奶茶钱就可以搞定!」";
                    });
                }
            });
        }

        /// <summary>
        /// 获取支付二维码链接
        /// </summary>
        public void GetPlayCode(LoginType loginType)
        {
            try
            {
                // The request runs on a worker task so the caller returns at once.
                new System.Threading.Tasks.Task(async () =>
                {
                    // Uses whatever VipProduct holds at this moment, which LoadPriceDate sets; the
                    // code text comes back in SuccessMessage.
                    var payResult = await UserAccountHelper.DefaultAccount.CreatCodeStr(this.VipProduct, loginType);
                    if (!string.IsNullOrWhiteSpace(payResult.SuccessMessage))
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The image is built on the UI thread, with the same size arguments as
                            // the default image.
                            PayQRImage = QRCodeHelper.Code(payResult.SuccessMessage, 5, 4);
                        });
                    }
                    else
                    {
                        // A blank message clears the image, so a code fetched earlier for the
                        // other channel does not stay on screen.
                        PayQRImage = null;
                    }
                }).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 检查会员状态
        /// </summary>
        public void CheckPromotionStatus()
        {
            // Branch order matters. A VIP closes at once, IsEvritraLYMode overrides the
            // WeChat/Alipay choice, and otherwise the current IsWeChatPlay picks the channel.
            if (UserAccountHelper.DefaultAccount.User != null)
            {
                bool isVip = UserAccountHelper.DefaultAccount.User.IsVIP;
                if (isVip)
                {
                    // A VIP user needs no payment, so the panel closes with Result true and no
                    // code is fetched.
                    CloseClontrol();
                    return;
                }

                if (UserAccountHelper.IsEvritraLYMode)
                {
                    GetPlayCode(LoginType.EvritraLY);
                    return;
                }

                if (IsWeChatPlay)
                {
                    GetPlayCode(LoginType.Wechat);
                }
                else
                {
                    GetPlayCode(LoginType.ALI);
                }
            }
            else if (UserAccountHelper.DefaultAccount.User == null)
            {
                // With no user the mask is shown and no code is fetched; LocginAction re-runs this
                // check after a login.
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否为联想虚支付
        /// </summary>
        public bool IsEvritraLyPay => UserAccountHelper.IsEvritraLYMode;
        /// <summary>
        /// Host token passed to Dialog.Show when the login dialog opens.
        /// </summary>
        public string KeyWindow { get; set; } = "MainWindow";

        #region 页面控件属性

        /// <summary>
        /// 获取真实价格
        /// </summary>
        private string realPrice;
        /// <summary>
        /// 获取真实价格
        /// </summary>
        public string RealPrice
        {
            get { return realPrice; }
            set
            {
                realPrice = value;
                RaisePropertyChanged(nameof(RealPrice));
            }
        }

        /// <summary>
        /// 设置原价
        /// </summary>
        private string orgPrice;
        /// <summary>
        /// 设置原价
        /// </summary>
        public string OrgPrice
        {
            get { return orgPrice; }
            set
            {
                orgPrice = value;
                RaisePropertyChanged(nameof(OrgPrice));
            }
        }

        /// <summary>
        /// VIP产品对象用于支付操作
        /// </summary>
        public PrivilegeItem vipProduct;
        /// <summary>
        /// VIP产品对象用于支付操作
        /// </summary>
        public PrivilegeItem VipProduct
        {
            get { return vipProduct; }
            set
            {
                vipProduct = value;
                RaisePropertyChanged(() => VipProduct);
            }
        }

        /// <summary>
        /// 希望打动用户的标语
        /// </summary>
        private string tripTtitle;
        /// <summary>
        /// 希望打动用户的标语
        /// </summary>
        public string TripTtitle
        {
            get { return tripTtitle; }
            set
            {
                tripTtitle = value;
                RaisePropertyChanged(() => TripTtitle);
            }
        }

        /// <summary>
        /// 希望打动用户的标语
        /// </summary>
        private string subTripTitle;
        /// <summary>
        /// 希望打动用户的标语
        /// </summary>
        public string SubTripTitle
        {
            get { return subTripTitle; }
            set
            {
                subTripTitle = value;
                RaisePropertyChanged(() => SubTripTitle);
            }
        }

        /// <summary>
        /// 蒙层是否为显示状态
        /// </summary>
        private Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;
        /// <summary>
        /// 蒙层是否为显示状态
        /// </summary>
        public Visibility NotLoggedOnMaskVisibility
        {
            get { return notLoggedOnMaskVisibility; }
            set
            {
                notLoggedOnMaskVisibility = value;
                RaisePropertyChanged(nameof(NotLoggedOnMaskVisibility));
            }
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        private ImageSource payQRImage = QRCodeHelper.Code("https://www.vendor.example/cn/", 5, 4);
        /// <summary>
        /// 获取图片
        /// </summary>
        public ImageSource PayQRImage
        {
            // Until a pay code arrives, this returns a placeholder QR image built at construction
            // from a fixed address.
            get { return payQRImage; }
            set
            {
                payQRImage = value;
                RaisePropertyChanged(() => PayQRImage);
            }
        }

        /// <summary>
        /// Defaults to WeChat, so outside IsEvritraLYMode the first code fetched by
        /// CheckPromotionStatus is a WeChat one.
        /// </summary>
        bool isWeChatPlay = true;
        /// <summary>
        /// true--微信支付 false--支付宝支付
        /// </summary>
        public bool IsWeChatPlay
        {
            get { return isWeChatPlay; }
            set
            {
                // In IsEvritraLYMode the assignment is dropped: the stored choice stays and no code
                // is fetched. The change is still raised so the bound control re-reads the old
                // value.
                if (IsEvritraLyPay)
                {
                    value = false;
                }
                else
                {
                    // Each accepted assignment fetches a fresh code, even when the value is
                    // unchanged.
                    isWeChatPlay = value;
                    if (value)
                        GetPlayCode(LoginType.Wechat);
                    else
                        GetPlayCode(LoginType.ALI);
                }
                RaisePropertyChanged(() => IsWeChatPlay);
            }
        }

        /// <summary>
        /// 关闭按钮或者判断是否关闭按钮
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// 操作登录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DoLoginCommand { get; set; }
        /// <summary>
        /// 主界面加载
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LoadedMainCommand { get; set; }
        #endregion

        #region 方法接口
        /// <summary>
        /// 登录
        /// </summary>
        public async void LocginAction()
        {
            try
            {
                // Nothing happens when a user is already logged in.
                if (UserAccountHelper.DefaultAccount.User == null)
                {
                    if (UserAccountHelper.IsEvritraLYMode)
                    {
                        // In IsEvritraLYMode an automatic login replaces the login dialog.
                        await UserAccountHelper.DefaultAccount.LYAutoLoginAsync(false, false);
                    }
                    else
                    {
                        // The dialog's bool result is awaited but not inspected; the check below
                        // reads the account state instead.
                        await Dialog.Show<View.UserLogin>(KeyWindow)
                            .Initialize<ViewModel.UserLoginViewModel>((vm) =>
                            {
                            }).GetResultAsync<bool>();
                    }
                    // Re-checking after login closes the panel for a VIP or fetches a pay code for
                    // everyone else.
                    CheckPromotionStatus();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 关闭控件功能包括判断是否关闭按钮
        /// </summary>
        public void CloseClontrol()
        {
            try
            {
                // Result is true only for a logged-in VIP user; a missing user and a non-VIP user
                // both give false.
                if (UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    this.Result = true;
                }
                else
                {
                    this.Result = false;
                }
                // Closing happens in both cases, after Result is set.
                this.CloseAction.Invoke();
            }
            catch (Exception)
            {
            }
        }
        #endregion

    }
}
