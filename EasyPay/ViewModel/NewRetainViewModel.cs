/*
 * Drives a renewal offer dialog. On load it asks the account for its max privilege item for
 * FunctionId, applies any retain price override, wraps the result as a single 永久 purchase item,
 * and shows a WeChat or Alipay payment QR code to a logged-in non-VIP user. From OnLoaded until
 * the subscription is removed, every login status change on UserAccountHelper.DefaultAccount
 * re-runs GetLoginMessage, which closes the dialog for a VIP, requests a QR code, or shows the
 * login view. QR codes are cached in NationUserAccount.QRCodes and reused for up to 20 minutes per
 * item, price and channel. Payment completion is detected through the 360 SDK PayStatusChanged
 * event on QH360 and by one-second polling of TradeHelper elsewhere, while the 联想支付 path hands
 * payment to PaymentManager and closes through a callback.
 */
using CamoryUI;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using TorlaVex.Common.Enums;
using TorlaVex.Payment;
using SDK360Pay;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TorlaVex.Account;

namespace EasyPay.ViewModel
{
    public class NewRetainViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// 优惠金额
        /// </summary>
        private string bottomPrice;
        /// <summary>
        /// 底部问题显示语句
        /// </summary>
        public string BottomPrice
        {
            get
            {
                return bottomPrice;
            }
            set
            {
                // Holds the text built in OnLoaded as three dash-joined values, for example
                // "169-10-100"; Set notifies the binding only when the string actually changes.
                Set(nameof(BottomPrice), ref bottomPrice, value);
            }
        }
        /// <summary>
        /// 购买期限
        /// </summary>
        private string leftPrice;
        /// <summary>
        /// 期限显示语句
        /// </summary>
        public string LeftPrice
        {
            get
            {
                return leftPrice;
            }
            set
            {
                Set(nameof(LeftPrice), ref leftPrice, value);
            }
        }

        /// <summary>
        /// Filled in OnLoaded from the retain price model, falling back to "169" when that model
        /// gives no original price.
        /// </summary>
        private string originalPrice;
        /// <summary>
        /// VIP原价
        /// </summary>
        public string OriginalPrice
        {
            get
            {
                return originalPrice;
            }
            set
            {
                Set(nameof(OriginalPrice), ref originalPrice, value);
            }
        }



        /// <summary>
        /// Backing field for DiscountsAgain: the forever item's DigitalRealPrice minus the offered
        /// privilege price, computed in OnLoaded.
        /// </summary>
        private double discountsAgain;
        /// <summary>
        /// 折扣
        /// </summary>
        public double Discount
        {
            // Reads the discount field declared further down, which starts at 100 and is set to
            // 100 again at the start of OnLoaded.
            get => discount;
            set
            {
                Set(nameof(Discount), ref discount, value);
            }
        }
        /// <summary>
        /// 续费优惠金额
        /// </summary>
        public double DiscountsAgain
        {
            get => discountsAgain;
            set
            {
                Set(nameof(DiscountsAgain), ref discountsAgain, value);
            }
        }

        /// <summary>
        /// Passed to GetMaxPrivilegeItem in OnLoaded to choose which privilege the dialog offers,
        /// so it must be set before LoadCommand runs.
        /// </summary>
        public string FunctionId
        {
            get;set;
        } = "0658";

        /// <summary>
        /// Cancelled by Close; it is created once with the view model, so after Close it stays
        /// cancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        #region=====续费页续费，购买====
        /// <summary>
        /// 折扣
        /// </summary>
        private double discount = 100;
        /// <summary>
        /// 购买来源
        /// </summary>
        private string source = "直接购买";
        /// <summary>
        /// 购买来源
        /// </summary>
        public string Source
        {
            get;
            set;
        }
        /// <summary>
        /// Dialog outcome for IDialogResultable: the VIP and payment paths that assign it set true,
        /// OnClose sets false, each before CloseAction runs.
        /// </summary>
        public bool Result
        {
            get;
            set;
        }
        /// <summary>
        /// 关闭时Action方法
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// 进入会员中心来源位置
        /// </summary>
        public string EnterVipViewLocation { get; set; }

        /// <summary>
        /// Snapshot of the account's login status taken in GetLoginMessage; OnAliPay, OnWechat and
        /// PriceSelectionChange read this copy rather than asking the account again.
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        /// <summary>
        /// 当前选择的商品
        /// </summary>
        private PurchaseItem selectedPurchaseItem;
        /// <summary>
        /// The single item built by CreatePurchaseItem; its StoreID and Price are the keys for
        /// reusing a cached QR code, and it is null when the privilege price could not be parsed.
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            set
            {
                Set(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value);
            }
        }
        /// <summary>
        /// 当前选择的权益
        /// </summary>
        private PrivilegeItem selectedPrivilegeItem;
        /// <summary>
        /// Privilege behind SelectedPurchaseItem; GeneratedQRCode purchases this one directly when
        /// it is set and only otherwise looks a privilege up in the account's Privileges.
        /// </summary>
        public PrivilegeItem SelectedPrivilegeItem
        {
            get => selectedPrivilegeItem;
            set
            {
                Set(nameof(SelectedPrivilegeItem), ref selectedPrivilegeItem, value);
            }
        }

        /// <summary>
        /// 永久会员商品
        /// </summary>
        private PurchaseItem vipForverPurchaseItem;
        public PurchaseItem VipForverPurchaseItem
        {
            get => vipForverPurchaseItem;
            set
            {
                Set(nameof(VipForverPurchaseItem), ref vipForverPurchaseItem, value);
            }
        }

        private TimeSpan countDownTimeSpan;
        /// <summary>
        /// 倒计时
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get => countDownTimeSpan;
            set
            {
                Set(nameof(CountDownTimeSpan), ref countDownTimeSpan, value);
            }
        }

        private bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get => isDispalyLoginView;
            set
            {
                Set(nameof(IsDispalyLoginView), ref isDispalyLoginView, value);
            }
        }

        /// <summary>
        /// IsAliPay decides the channel PriceSelectionChange uses after login; with both flags at
        /// their defaults WeChat is chosen.
        /// </summary>
        private bool isAliPay;
        /// <summary>
        /// 是否显示支付宝的支付二维码
        /// </summary>
        public bool IsAliPay
        {
            get => isAliPay;
            set
            {
                Set(nameof(IsAliPay), ref isAliPay, value);
            }
        }

        private bool isWechatPay = true;
        /// <summary>
        /// 是否显示微信的支付二维码
        /// </summary>
        public bool IsWechatPay
        {
            get => isWechatPay;
            set
            {
                Set(nameof(IsWechatPay), ref isWechatPay, value);
            }
        }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayChannel
        {
            // Written by GeneratedQRCode with the LoginType name of the channel just requested.
            get;set;
        }

        /// <summary>
        /// Replaced on every successful GeneratedQRCode run, whether the code comes from the cache
        /// or from a new purchase.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage qRCode;
        /// <summary>
        /// 生成的商品支付二维码
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage QRCode
        {
            get => qRCode;
            set => Set(nameof(QRCode), ref qRCode, value);
        }

        /// <summary>
        /// True while GeneratedQRCode is working on a code, cleared when it reaches its end.
        /// </summary>
        private bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get => isShowProgressBar;
            set => Set(nameof(IsShowProgressBar), ref isShowProgressBar, value);
        }

        public RelayCommand OnCloseCommand { get; set; }

        public RelayCommand LoadCommand { get; set; }
        /// <summary>
        /// 登录命令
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

        public RelayCommand LyPayCommand { get; set; }

        /// <summary>
        /// Only wires commands; no account data is touched until LoadCommand runs OnLoaded.
        /// </summary>
        public NewRetainViewModel()
        {
            LoadCommand = new RelayCommand(OnLoaded);
            OnCloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            LyPayCommand = new RelayCommand(LyPayAction);
        }

        /// <summary>
        /// Subscribes to login changes before the awaited fetch, so a login finishing meanwhile
        /// still reaches GetLoginMessage; the subscription is dropped only through
        /// CancelEventRegistration.
        /// </summary>
        private async void OnLoaded()
        {
            /*这是续费窗口*/
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            Discount = 100.00;
            PrivilegeItem privilegeItem = await (UserAccountHelper.DefaultAccount as NationUserAccount)?.GetMaxPrivilegeItem(FunctionId);//获取有效数据的时间最大额价格
            // With no privilege item the dialog keeps its defaults: no purchase item, no QR code
            // and no login check.
            if (privilegeItem != null)
            {
                if (UserAccountHelper.OtherPriceModel != null)
                {
                    // A non-empty retain price replaces the fetched price and its original price;
                    // it must be numeric, since double.Parse throws on any other text.
                    if (! string.IsNullOrEmpty (UserAccountHelper.OtherPriceModel.retain?.price))
                    {
                        privilegeItem.Price = UserAccountHelper.OtherPriceModel.retain.price;
                        privilegeItem.DigitalPrice = double.Parse(UserAccountHelper.OtherPriceModel.retain.price);
                        privilegeItem.OriginalPrice = UserAccountHelper.OtherPriceModel?.retain.orginPrice;
                    }
                }
                //补齐差额
                if (VipForverPurchaseItem != null)
                {
                    // Example: a forever item at DigitalRealPrice 199 and a retain price of 99
                    // give DiscountsAgain 100.
                    DiscountsAgain = VipForverPurchaseItem.DigitalRealPrice - privilegeItem.DigitalPrice;
                    OriginalPrice = UserAccountHelper.OtherPriceModel?.retain?.orginPrice;
                    if (string.IsNullOrEmpty(OriginalPrice))
                    {
                        OriginalPrice = "169";
                    }
                    string retainDiscount = UserAccountHelper.OtherPriceModel?.retain?.discount;
                    if (string.IsNullOrEmpty(retainDiscount))
                    {
                        retainDiscount = "10";
                    }
                    // With both fallbacks and the example above, BottomPrice becomes "169-10-100".
                    BottomPrice = string.Format("{0}-{1}-{2}", OriginalPrice, retainDiscount, DiscountsAgain);
                }
                UserAccountHelper.DefaultAccount.AgainToPriceSort();
                // GetLoginMessage runs after the item is built so an already logged-in user gets a
                // QR code for it at once; a null item leaves GeneratedQRCode nothing to buy.
                SelectedPurchaseItem = CreatePurchaseItem(privilegeItem);
                GetLoginMessage();
            }
        }

        /// <summary>
        /// CreatePurchaseItem reads only price from this model; discount and orginPrice are fixed
        /// values here.
        /// </summary>
        public ABPriceModel ComSetPriceModel(PrivilegeItem item)
        {
            return new ABPriceModel()
            {
                discount = "100",
                price = item.Price,
                orginPrice = "199",
            };
        }

        /// <summary>
        /// Normalises the price text through double, so "99.00" becomes "99" in both Price and
        /// DigitalPrice, then wraps it as a recommended 永久 item priced "¥99" whose StoreID is the
        /// privilege Key. It changes the passed item, makes it SelectedPrivilegeItem, and returns
        /// null when item is null or its Price does not parse.
        /// </summary>
        public PurchaseItem CreatePurchaseItem(PrivilegeItem item)
        {
            double digitalPrice;
            if (item != null && double.TryParse(item.Price, out digitalPrice))
            {
                item.Price = digitalPrice.ToString();
                item.DigitalPrice = digitalPrice;
                SelectedPrivilegeItem = item;

                ABPriceModel priceModel = ComSetPriceModel(item);
                // priceModel.price is the string just normalised, so this parse gives back the same
                // number.
                digitalPrice = double.Parse(priceModel.price);
                item.Price = priceModel.price;
                item.DigitalPrice = digitalPrice;

                SelectedPrivilegeItem.OriginalPrice = item.OriginalPrice;//最终都以item.OriginalPrice为准所以添加这一句
                SelectedPrivilegeItem = item;

                return new PurchaseItem()
                {
                    Price = "¥" + digitalPrice.ToString(),
                    DisplayPrice = "¥" + digitalPrice.ToString(),
                    RealPrice = digitalPrice.ToString(),
                    Name = "永久",
                    StoreID = item.Key,
                    VIPType = item.VIPType,
                    IsRecommand = true,
                    OriginalPrivilegeItem = item,
                };
            }
            return null;
        }

        /// <summary>
        /// Unsubscribes first so later login changes no longer run GetLoginMessage for a dismissed
        /// dialog; Result false marks it as closed without payment.
        /// </summary>
        private void OnClose()
        {
            CancelEventRegistration();
            Result = false;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Hands login to the shared login UI; the dialog reacts through its
        /// CurrentLoginStatusChanged subscription, not through a return value.
        /// </summary>
        private async void Login()
        {
            UserAccountHelper.LoginUICommon();
        }

        /// <summary>
        /// 取消事件的注册
        /// </summary>
        private void CancelEventRegistration()
        {
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged -= DefaultAccount_CurrentLoginStatusChanged;
        }

        /// <summary>
        /// The event argument is ignored; GetLoginMessage rereads the status from the account.
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        /// <summary>
        /// Runs its body on the UI dispatcher so bound properties and CloseAction are touched on
        /// the UI thread, whichever thread raised the login event. A logged-in VIP closes the
        /// dialog with Result true, a logged-in non-VIP gets a QR code, and anything else,
        /// including Suc with a null User, shows the login view.
        /// </summary>
        public void GetLoginMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null)
                {
                    IsDispalyLoginView = false;
                    if (UserAccountHelper.DefaultAccount.User.IsVIP)
                    {
                        CancelEventRegistration();
                        this.Result = true;
                        CloseAction?.Invoke();
                    }
                    else
                    {
                        PriceSelectionChange();
                    }
                }
                else
                {
                    IsDispalyLoginView = true;
                }
            });
        }

        /// <summary>
        /// 根据价格策略切换不同的权益价格并更新商品列表
        /// </summary>
        private void PriceSelectionChange()
        {
            // Needs both an item and a logged-in non-VIP user; the channel comes from IsAliPay, so
            // WeChat is used unless Alipay was chosen.
            if (SelectedPurchaseItem != null)
            {
                if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && !UserAccountHelper.DefaultAccount.User.IsVIP)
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
        }

        /// <summary>
        /// Same login and non-VIP gate as PriceSelectionChange; for a logged-out or VIP user the
        /// click does nothing.
        /// </summary>
        public void OnAliPay()
        {
            if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && !UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                GeneratedQRCode(LoginType.ALI);
            }
        }
        public void OnWechat()
        {
            if (UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && !UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                GeneratedQRCode(LoginType.Wechat);
            }
        }

        #region 联想支付

        /// <summary>
        /// 联想支付
        /// </summary>
        public void LyPayAction()
        {

            // An account with main focus pays with the Evritra id and token from AccountManager,
            // any other uses the device account's id and token. Any exception, including a null
            // SelectedPurchaseItem in ConvertGoogitemToPrivilegeItem, is caught and dropped,
            // leaving the dialog as it was.
            try
            {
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
        /// 将权益转换成支付需要的money
        /// </summary>
        /// <returns></returns>
        public TorlaVex.Payment.Model.PrivilegeItem ConvertGoogitemToPrivilegeItem()
        {
            // Needs SelectedPurchaseItem set; the payment model is built from the original
            // privilege kept on it, not from its display strings.
            var item = SelectedPurchaseItem.OriginalPrivilegeItem;
            return LyPayHelp.TransPrivilegeItem(item);
        }

        /// <summary>
        /// 配置联想支付二维码
        /// 会刷新用户的会员状态
        /// </summary>
        /// <param name="privilegeItem"></param>
        public void SetPayQRCodeByLyDeviceId(TorlaVex.Payment.Model.PrivilegeItem privilegeItem, string accountid, string token)
        {
            // The main window's handle parents the payment popup; a false return is shown only as
            // a "too frequent, try later" message, and both times passed are the current time.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            if (!PaymentManager.Instance.PopUpLyPayByDevice(handle, privilegeItem, accountid, token, DataServicesPlatform.QH360LY, DateTime.Now, DateTime.Now, PopUpLyPayCallback))
            {
                CUI.ShowMessageBox("操作过于频繁，请稍后再试");
            }
        }

        /// <summary>
        /// 配置联想支付二维码
        /// 会刷新用户的会员状态
        /// </summary>
        /// <param name="privilegeItem"></param>
        public void SetPayQRCodeEvritra(TorlaVex.Payment.Model.PrivilegeItem privilegeItem)
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            // Same as the device variant, but identifies the payer by AccountManager's Evritra id
            // and token.
            if (!PaymentManager.Instance.PopUpLyPay(handle, privilegeItem, TorlaVex.Account.AccountManager.Instance.EvritraId, TorlaVex.Account.AccountManager.Instance.EvritraToken, DataServicesPlatform.QH360LY, DateTime.Now, DateTime.Now, PopUpLyPayCallback))
            {
                CUI.ShowMessageBox("操作过于频繁，请稍后再试");
            }
        }

        /// <summary>
        /// 联想支付后的回调
        /// </summary>
        /// <param name="paySuccess"></param>
        /// <param name="orderNo"></param>
        private void PopUpLyPayCallback(bool paySuccess, string orderNo, TorlaVex.Payment.Model.PrivilegeItem privilegeItem)
        {
            // Only success does anything: VIP state is refreshed, an SVIP purchase gets
            // PurchaseContent "4", the amount is reported in hundredths through an int cast that
            // truncates (DiscountPrice 19.999 gives 1999), and the dialog closes with Result true.
            // A failed payment leaves the dialog open.
            if (paySuccess)
            {
                DLLRepairNoLogin.AccountHelper.Instance.RefreshAllVip();
                BaseUserAccount account = UserAccountHelper.DefaultAccount;
                if (privilegeItem.Category == PrivilegeCategory.SVIP)
                {
                    //续费
                    account.PurchaseContent = "4";
                }
                account.NotifyPurchased((int)(privilegeItem.DiscountPrice * 100), "CNY", EasyPay.Tool.LyPayHelp.PrivilegeItemTransLYItem(privilegeItem), UserAccountHelper.CurrentPlatform.ToString(), orderNo, true);
                Close(true);
            }
        }
        #endregion

        /// <summary>
        /// 关闭界面。
        /// </summary>
        /// <param name="isPay"> 是否已支付 。</param>
        public void Close(bool isPay)
        {
            // Result and CloseAction are applied through the UI dispatcher, so a caller on any
            // thread can close the dialog.
            cancellationTokenSource.Cancel();//取消所有进程
            Application.Current.Dispatcher.Invoke(() =>
            {
                Result = isPay;
                CloseAction?.Invoke();
            }
            );
        }

        /// <summary>
        /// Proceeds only with a selected item, and when the account has Privileges or a privilege
        /// is selected. A cached code for the same StoreID, Price and channel at most 20 minutes
        /// old is shown again and watched; otherwise a new purchase is made and, on success, its
        /// code is shown, watched and cached. A failed or null purchase result leaves QRCode
        /// unchanged.
        /// </summary>
        private async void GeneratedQRCode(LoginType loginType)
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null || SelectedPrivilegeItem != null)
            {
                if (SelectedPurchaseItem != null)
                {
                    PayChannel = loginType.ToString();//存储支付类型
                    IsShowProgressBar = true;
                    #region ===多线程问题=== 

                    // Set before Purchase is awaited so the account reads this call's channel; the
                    // lambda returns the captured loginType.
                    UserAccountHelper.DefaultAccount.SetWin32PayType(() =>
                    {
                        return loginType;
                    });

                    #endregion
                    // Age is measured in ticks: a code created 15 minutes ago passes the 20-minute
                    // check and is reused, one created 21 minutes ago fails it and a new order is
                    // made.
                    var result = NationUserAccount.QRCodes.FirstOrDefault(x =>
                    {
                        if (x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID)
                            if (x.PurchaseItem?.Price == SelectedPurchaseItem.Price && x.CurrentLoginType == loginType)
                                return (new TimeSpan(DateTime.Now.Ticks - x.CreatTime.Ticks).TotalMinutes <= 20);
                        return false;
                    });
                    if (result != null)
                    {
                        // QH360 renders the success message with QRCodeHelper.Code, while other
                        // platforms use GetWechatAliCode for either channel.
                        if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.QH360)
                        {
                            QRCode = QRCodeHelper.Code(result.PayResult.SuccessMessage, 5, 8);
                        }
                        else
                        {
                            if (loginType == LoginType.EvritraLY)
                            {
                                QRCode = QRCodeHelper.GetWechatAliCode(result.PayResult.SuccessMessage, 5, 4);//微信ali都显示同样的界面
                            }
                            else
                            {
                                QRCode = QRCodeHelper.GetWechatAliCode(result.PayResult.SuccessMessage, 5, 4);//微信和ali都显示同样的界面
                            }
                        }

                        // A reused code starts another status watch on the same order.
                        QueryTradeStatus(loginType, result.PayResult.PurchaseOrder, SelectedPurchaseItem);
                    }
                    else
                    {
                        PayResult resultObj = null;
                        if (SelectedPrivilegeItem != null)
                        {
                            resultObj = await UserAccountHelper.DefaultAccount.Purchase(SelectedPrivilegeItem);
                        }
                        else
                        {
                            // Fallback when no privilege is selected: the privilege whose Key
                            // equals the item's StoreID, the same link CreatePurchaseItem makes.
                            var pri = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                            resultObj = await UserAccountHelper.DefaultAccount.Purchase(pri);
                        }
                        if (resultObj != null && resultObj.IsSuccess)
                        {
                            if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.QH360)
                            {
                                QRCode = QRCodeHelper.Code(resultObj.SuccessMessage, 5, 8);
                            }
                            else
                            {
                                if (loginType == LoginType.EvritraLY)
                                {
                                    QRCode = QRCodeHelper.GetWechatAliCode(resultObj.SuccessMessage, 5, 4);//微信ali都显示同样的界面
                                }
                                else
                                {
                                    QRCode = QRCodeHelper.GetWechatAliCode(resultObj.SuccessMessage, 5, 4);//微信和ali都显示同样的界面
                                }
                            }
                            QueryTradeStatus(loginType, resultObj.PurchaseOrder, SelectedPurchaseItem);
                            // Caching after a successful purchase lets a repeat request within 20
                            // minutes reuse this order instead of creating another.
                            NationUserAccount.QRCodes.Add(new QRCodeModel
                            {
                                CurrentLoginType = loginType,
                                PayResult = resultObj,
                                PurchaseItem = SelectedPurchaseItem,
                                CreatTime = System.DateTime.Now,
                            });
                        }
                    }
                    // Reached after a cache hit, a failed purchase and a successful one alike.
                    IsShowProgressBar = false;
                }
            }

        }
        /// <summary>
        /// Watches one order until it is paid: on QH360 it installs a success action and returns at
        /// once, elsewhere it polls on a background task.
        /// </summary>
        private void QueryTradeStatus(LoginType payWay, string tradeNo, PurchaseItem item)
        {
            if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.QH360)
            {
                // Removing before adding keeps repeated calls from stacking the handler, and
                // PaySuccessAction is replaced, so only the closure from the latest call runs.
                SDK360Pay.Sdk360PayHelper.PayStatusChanged -= EasyPay.Utils._360SDKTool.Sdk360PayHelper_PayStatusChanged;
                EasyPay.Utils._360SDKTool.PaySuccessAction = (e) =>
                {
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // The user record is re-read after payment; only if it now shows VIP is
                        // the account refreshed, the order reported and the dialog closed.
                        await UserAccountHelper.DefaultAccount.GetUserInfo();//重新获取用户信息
                        if (UserAccountHelper.DefaultAccount.User.IsVIP)
                        {
                            await TorlaVex.Account.AccountManager.Instance.RefreshCurrentAccount();
                            if (!string.IsNullOrEmpty(e.OrderContext.OrderRequest.OrderId))
                            {
                                var qrCode = NationUserAccount.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == e.OrderContext.OrderRequest.OrderId);
                                // IsReported stops the same order from being reported twice;
                                // Amount is passed as the SDK order request gives it.
                                if (qrCode?.IsReported == false)
                                {
                                    UserAccountHelper.DefaultAccount.NotifyPurchased((int)e.OrderContext.OrderRequest.Amount,
                                             "CNY",
                                             qrCode.PurchaseItem.VIPType.Value,
                                             "QH360LY", e.OrderContext.OrderRequest.OrderId, true);
                                    qrCode.IsReported = true;
                                }
                            }
                            Result = true;
                            CloseAction?.Invoke();
                        }
                    });
                };
                SDK360Pay.Sdk360PayHelper.PayStatusChanged += EasyPay.Utils._360SDKTool.Sdk360PayHelper_PayStatusChanged;
                return;
            }

            // Polls once a second and stops only when the order is reported or a Success status
            // arrives; the first query happens one second after the code is shown.
            Task.Run(async () =>
            {
                while (true)
                {
                    //1秒进行一次轮询

                    await Task.Delay(TimeSpan.FromSeconds(1));
                    var qrCode = NationUserAccount.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == tradeNo);
                    // Another watcher on the same order may already have marked it reported; this
                    // one then closes the dialog with Result true and stops.
                    if (qrCode?.IsReported == true)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Result = true;
                            CloseAction?.Invoke();
                        });
                        break;
                    }
                    var result = await TradeHelper.QueryTradeStatusAsync(payWay, tradeNo, item);
                    if (result == TradeStatus.Success)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        await UserAccountHelper.DefaultAccount.GetUserInfo();//重新获取用户信息
                        if (UserAccountHelper.DefaultAccount.User.IsVIP)
                        {
                            // The order is marked reported, and the login subscription dropped,
                            // only when RealPrice parses and tradeNo is non-empty; marking it lets
                            // other pollers of this order stop.
                            if (double.TryParse(item.RealPrice, out _) && !string.IsNullOrEmpty(tradeNo))
                            {
                                var paidQrCode = NationUserAccount.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == tradeNo);
                                if (paidQrCode?.IsReported == false)
                                {
                                    paidQrCode.IsReported = true;
                                    CancelEventRegistration();
                                }
                            }
                            CloseAction?.Invoke();
                        }
                        // After Success the loop ends either way, so a user still not VIP after
                        // the re-read leaves the dialog open.
                        break;
                    }
                }
            });
        }
        #endregion
    }
}
