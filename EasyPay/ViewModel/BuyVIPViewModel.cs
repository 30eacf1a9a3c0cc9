/*
 * Backs the VIP purchase dialog. It mirrors the default account's login and privilege status into
 * bindable properties, turns the account's privilege list into purchase items, and runs the
 * purchase flow. The constructor reads both statuses once and then subscribes to the account's
 * change events; each update is marshalled onto the UI dispatcher, and once privileges load,
 * GeneratePrivilege rebuilds the product and enterprise lists and selects the first product.
 * Purchase logs the user in when needed, and DoPurchase then either buys directly on win32 or
 * shows a QR code dialog. A countdown tied to the first launch time and a leave dialog on close
 * drive the win32 discount offer.
 */
using EasyPay.Model;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using TorlaVex.Common.Enums;
using TorlaVex.Common;
using EasyPay.View;
using EasyPay.Enums;

namespace EasyPay.ViewModel
{
    public class BuyVIPViewModel : VipBaseViewModel
    {

        #region 属性

        //是否直接打开购买
        private bool isRightNowBuy = false;
        /// <summary>
        /// When true, OnLoaded selects the first product and starts a purchase at once if
        /// CanPurchase allows it; it raises no change notification, so it must be set before the
        /// load command runs.
        /// </summary>
        public bool IsRightNowBuy
        {
            get { return isRightNowBuy; }
            set { isRightNowBuy = value; }
        }

        //倒计时时间
        private TimeSpan _countDownTimeSpan;

        /// <summary>
        /// Remaining time until 24 hours after the first launch, refreshed on each countdown tick.
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get => _countDownTimeSpan;
            set
            {
                Set(nameof(CountDownTimeSpan), ref _countDownTimeSpan, value);
            }
        }

        //是否显示倒计时
        private bool isDispalyCountDown;

        public bool IsDispalyCountDown
        {
            get { return isDispalyCountDown; }
            set => Set(nameof(IsDispalyCountDown), ref isDispalyCountDown, value);
        }

        /// <summary>
        /// 是否显示双11 
        /// </summary>
        public bool IsDisplayDoubleEleven => DateTime.Now < DateTime.Parse("2022/1/1 00:00:00");

        //折扣价格
        private double priceBeforeDiscount;
        /// <summary>
        /// Pre-discount price shown beside the first product; GeneratePrivilege sets it to that
        /// product's price plus 10 on the native path or plus 15 on the Microsoft path.
        /// </summary>
        public double PriceBeforeDiscount
        {
            get => priceBeforeDiscount; set => Set(nameof(PriceBeforeDiscount), ref priceBeforeDiscount, value);
        }


        /// <summary>
        /// True only for a logged-in user who is already VIP; Purchase then buys nothing and
        /// OnClose closes at once.
        /// </summary>
        public bool IsShowReadyBuy
        {
            get
            {
                return UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && (UserAccountHelper.DefaultAccount.User.IsVIP);
            }
        }

        //平台
        private Platform currentPlatfrom;

        /// <summary>
        /// Copied from the account in the constructor and raises no notification, so bound views
        /// read it once.
        /// </summary>
        public Platform CurrentPlatfrom
        {
            get => currentPlatfrom;
            set => currentPlatfrom = value;
        }

        //用户登录状态
        private LoginStatus loginStatus;

        public LoginStatus UserLoginStatus
        {
            // Raises notifications only for the derived flags IsShowCircleProgress and
            // IsShowReadyBuy, not for UserLoginStatus itself.
            get => loginStatus; set
            {
                loginStatus = value;
                RaisePropertyChanged(nameof(IsShowCircleProgress));
                RaisePropertyChanged(nameof(IsShowReadyBuy));
            }
        }

        //获取特权状态
        public PrivilegeStatus getPrivilegeStatus;

        public PrivilegeStatus GetPrivilegeStatus
        {
            get => getPrivilegeStatus;
            // Like UserLoginStatus, it notifies only the three flags that are derived from it.
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged(nameof(IsShowCircleProgress));
                RaisePropertyChanged(nameof(IsShowReloading));
                RaisePropertyChanged(nameof(IsShowVIPPrivilege));
            }
        }

        public RelayCommand LoadCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }


        //是否显示进度条
        public bool IsShowCircleProgress
        {
            get
            {
                // The spinner shows while either the login or the privilege query is still
                // loading.
                return GetPrivilegeStatus == PrivilegeStatus.Loading || UserLoginStatus == LoginStatus.Loading;
            }
        }

        //是否显示正在重新加载
        public bool IsShowReloading
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Fail;
            }
        }

        //是否显示VIP特权
        public bool IsShowVIPPrivilege
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Suc;
            }
        }

        public bool IsShowSubcribe
        {
            get { return CurrentPlatfrom == Platform.win32; }
        }

        public RelayCommand<string> PurchaseCommand { get; set; }

        //防止连续点击立即开通同样的商品
        private bool purchaseDoubleClickPrevent;
        /// <summary>
        /// Set for the duration of Purchase so CanPurchase returns false; the setter re-queries the
        /// command so the button disables and enables in step.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get => purchaseDoubleClickPrevent;
            set
            {
                purchaseDoubleClickPrevent = value;
                PurchaseCommand?.RaiseCanExecuteChanged();
            }

        }

        public override PurchaseItem SelectedPurchaseItem
        {
            get => base.SelectedPurchaseItem;
            // Overridden so that each change of selection re-evaluates whether PurchaseCommand can
            // run.
            set
            {
                base.SelectedPurchaseItem = value;
                PurchaseCommand?.RaiseCanExecuteChanged();
            }
        }



        public BuyVIPViewModel()
        {
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;

            // Reads the current statuses before subscribing, so the view has values even if no
            // change event ever fires; when privileges are already loaded, this also builds the
            // product list.
            GetLoginMessage();
            GetPrivilegeMessage();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;

            // The command is created after the privilege read, which is why the
            // SelectedPurchaseItem and guard setters use a null-conditional call on
            // PurchaseCommand.
            PurchaseCommand = new RelayCommand<string>(Purchase, CanPurchase);
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);

        }

        private async void OnLoaded()
        {
            //登录完成或会员信息获取完成
            if (UserAccountHelper.DefaultAccount.CurrentLoginStatus != LoginStatus.Suc || UserAccountHelper.DefaultAccount.User == null || !UserAccountHelper.DefaultAccount.User.IsForeverVIP)
            {
                // Subscribes unless the user is a logged-in forever VIP; the handler removes
                // itself through StopTimer once 24 hours have passed since the first launch.
                UserAccountHelper.CountdownTask += UserAccountHelper_CountdownTask;
            }

            // The native discount path fetches prices by id; otherwise a failed privilege load is
            // retried, and its result arrives through CurrentPrivilegeStatusChanged.
            if (IsShowDiscountNative)
            {
                GetItemPriceById();
            }
            else if (GetPrivilegeStatus == PrivilegeStatus.Fail)
            {
                await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
            }



            // Goes through the command rather than calling Purchase directly, so CanPurchase and
            // the double-click guard still apply.
            if (IsRightNowBuy && CanPurchase(null))
            {
                SelectedPurchaseItem = ProductsPurchaseItems[0];
                if (SelectedPurchaseItem != null)
                {
                    PurchaseCommand.Execute("chuxiao");
                }
            }
        }

        /// <summary>
        /// Example: a first launch at 10:00 and a tick at 20:00 give a CountDownTimeSpan of 14
        /// hours; a tick at or after 10:00 the next day stops the timer and, on the native path,
        /// loads the 24 to 72 hour prices.
        /// </summary>
        private void UserAccountHelper_CountdownTask(object arg1, EventArgs arg2)
        {
            if (!string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
            {
                DateTime dtTime = Convert.ToDateTime(UserAccountHelper.FirstLaunchTime);
                // Compare returns a value of zero or less once the deadline has been reached or
                // passed.
                if (DateTime.Compare(dtTime.AddHours(24), DateTime.Now) <= 0)
                {
                    StopTimer();
                    if (IsShowDiscountNative)
                    {
                        GetItemPriceById24Between72();
                    }
                }
                else
                {
                    //倒计时
                    TimeSpan dtTimespan = dtTime.AddHours(24) - DateTime.Now;
                    CountDownTimeSpan = dtTimespan;
                }
            }
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            // The event argument is ignored; the status is re-read from the account so that the
            // UI-thread update logic stays in one place.
            GetPrivilegeMessage();
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        /// <summary>
        /// 获取登录状态
        /// </summary>
        public void GetLoginMessage()
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so bound
            // properties change on the thread that owns the view and the caller waits until it is
            // done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
            });
        }

        /// <summary>
        /// 获取特权状态
        /// </summary>
        public void GetPrivilegeMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
                // The product lists are rebuilt only when privileges loaded successfully; on
                // Loading or Fail, the existing items stay.
                if (GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    GeneratePrivilege();
                }
            });
        }

        public bool IsShowDiscount
        {
            get
            {
                // Example: on uwp with a first privilege whose Unit is "CNY" this is true; with an
                // empty or null privilege list, or another unit, it is false.
                return CurrentPlatfrom == Platform.win32 ||
                    (UserAccountHelper.DefaultAccount.Privileges != null
                    && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
            }
        }

        public bool IsShowDiscountNative
        {
            // Combined with IsShowDiscountMicrosoft, a discount applies to at most one platform
            // path at a time.
            get { return IsShowDiscount && CurrentPlatfrom == Platform.win32; }
        }

        public bool IsShowDiscountMicrosoft
        {
            get { return IsShowDiscount && CurrentPlatfrom == Platform.uwp; }
        }

        public bool IsShowDiscountNativePut
        {
            // This flag and IsNotShowDiscountNativePut split the native discount path by the
            // data-service platform; at most one of them is true.
            get { return IsShowDiscountNative && UserAccountHelper.CurrentPlatform == DataServicesPlatform.com_nativeiOSPut_app; }
        }

        public bool IsNotShowDiscountNativePut
        {
            get { return IsShowDiscountNative && UserAccountHelper.CurrentPlatform != DataServicesPlatform.com_nativeiOSPut_app; }
        }



        public void GeneratePrivilege()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                // Notifies the discount flags here because they read the privilege list, which has
                // no notification of its own.
                RaisePropertyChanged(nameof(IsShowDiscount));
                RaisePropertyChanged(nameof(IsShowDiscountNative));
                RaisePropertyChanged(nameof(IsShowDiscountMicrosoft));

                // Both lists are cleared before refilling, so repeated successful status events do
                // not duplicate items.
                ProductsPurchaseItems.Clear();
                EnterprisePurchaseItems.Clear();

                foreach (var item in UserAccountHelper.DefaultAccount.Privileges)
                {
                    // On win32 the raw price string and the privilege Title are used as they are,
                    // with no currency prefix, repricing or localized name.
                    if (CurrentPlatfrom == Platform.win32)
                    {
                        ProductsPurchaseItems.Add(new PurchaseItem()
                        {
                            Price = item.Price,
                            RealPrice = item.Price,
                            DisplayPrice = item.Price,
                            Name = item.Title,
                            StoreID = item.Key,
                            VIPType = item.VIPType ,
                            Key = item.Key,
                        });
                        continue;
                    }

                    // Runs before item.Price is read below, so any price it sets on the item is
                    // the one the purchase item receives.
                    RepricingProduct(item);
                    string title = item.Title;
                    // Off win32 the shown Price gets a ¥ prefix, while RealPrice and DisplayPrice
                    // keep the raw value; enterprise items go to their own list, and a null or
                    // unlisted VIPType adds nothing.
                    switch (item.VIPType)
                    {
                        case ProductVipType.Month:
                            title = GetI18NString("VIP_Month");
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case ProductVipType.Quarter:
                            title = GetI18NString("VIP_Quarter");
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case ProductVipType.HalfYear:
                            title = GetI18NString("VIP_SixMonths");
                            // In this activity group the half-year product carries the quarter
                            // label; the two-year product below is relabelled as a year in the
                            // same way.
                            if (ActivityHelp.Is618ActivityGroupC)
                            {
                                title = GetI18NString("VIP_Quarter");
                            }
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });

                            break;
                        case ProductVipType.Year:
                            title = GetI18NString("VIP_Year");
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case ProductVipType.TwoYear:
                            title = GetI18NString("VIP_TwoYears");
                            if (ActivityHelp.Is618ActivityGroupC)
                            {
                                title = GetI18NString("VIP_Year");
                            }
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case ProductVipType.ForeverVIP:
                            title = GetI18NString("VIP_Fever");
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case ProductVipType.OneWeek:
                            title = GetI18NString("VIP_Week");
                            ProductsPurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });

                            break;
                        case ProductVipType.ForeverEnterprise:
                            title = GetI18NString("EnterpriseVip");
                            EnterprisePurchaseItems.Add(new PurchaseItem()
                            {
                                Price = "¥" + item.Price,
                                RealPrice = item.Price,
                                DisplayPrice = item.Price,
                                Name = title,
                                StoreID = item.Key,
                                VIPType = item.VIPType,
                                Key = item.Key,
                            });
                            break;
                        case null:
                            break;
                    }

                }



                var firstRecommended = ProductsPurchaseItems.FirstOrDefault();
                if (firstRecommended != null)
                {
                    firstRecommended.IsRecommand = true;
                    // Example: a DisplayPrice of "¥30" parses to 30 and becomes "¥45" with
                    // PriceBeforeDiscount 45 on the Microsoft path, or "¥40" and 40 on the native
                    // path; with neither path active it is left unchanged.
                    if (double.TryParse(firstRecommended.DisplayPrice.Replace("¥", ""), out double discountPrice))
                    {
                        if (IsShowDiscountMicrosoft)
                        {
                            firstRecommended.DisplayPrice = string.Format("¥{0}", discountPrice + 15);
                            PriceBeforeDiscount = discountPrice + 15;
                        }
                        else if (IsShowDiscountNative)
                        {
                            firstRecommended.DisplayPrice = string.Format("¥{0}", discountPrice + 10);
                            PriceBeforeDiscount = discountPrice + 10;
                        }
                    }
                    else
                    {
                        // When the price does not parse, fixed bases are used instead: 45 + 15 =
                        // 60 on the Microsoft path, or 25 + 10 = 35 on the native path.
                        if (IsShowDiscountMicrosoft)
                        {
                            discountPrice = 45;
                            firstRecommended.DisplayPrice = string.Format("¥{0}", discountPrice + 15);
                            PriceBeforeDiscount = discountPrice + 15;
                        }
                        else if (IsShowDiscountNative)
                        {
                            discountPrice = 25;
                            firstRecommended.DisplayPrice = string.Format("¥{0}", discountPrice + 10);
                            PriceBeforeDiscount = discountPrice + 10;
                        }

                    }
                }




                // Selects the first product, which is the only one marked recommended, or null
                // when the list is empty, and so leaves CanPurchase false.
                SelectedPurchaseItem = ProductsPurchaseItems.FirstOrDefault(v => v.IsRecommand);

                var firstEnterpriseRecommended = EnterprisePurchaseItems.FirstOrDefault();
                if (firstEnterpriseRecommended != null)
                {
                    firstEnterpriseRecommended.IsRecommand = true;
                }
            }

        }

        public async void Purchase(string arg)
        {
            PurchaseDoubleClickPrevent = true;
            // A logged-out user is asked to log in first, with a dialog on win32 or a third-party
            // login elsewhere; UserLoginStatus is read again afterwards because the login status
            // event updates it.
            if (UserLoginStatus == LoginStatus.Fail)
            {
                if (CurrentPlatfrom == Platform.win32)
                {
                    await Dialog.Show<UserLogin>("BuyVIP").Initialize<UserLoginViewModel>(v => { }).GetResultAsync<bool>();
                }
                else
                {
                    await UserAccountHelper.DefaultAccount.ThirdPartLoginAsync();
                }
            }

            if (UserLoginStatus == LoginStatus.Suc && !IsShowReadyBuy)
            {
                // The privilege is matched by StoreID against Key, and its DigitalPrice is
                // replaced by the item's RealPrice whenever that parses to a positive number.
                var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Key == SelectedPurchaseItem.StoreID);
                double tempPrice = SelectedPurchaseItem.RealPrice.GetDoubleFromString();
                if (tempPrice > 0)
                {
                    privilegeItem.DigitalPrice = tempPrice;
                }
                // DoPurchase is async void, so Purchase does not wait for it, and the guard below
                // is cleared once DoPurchase reaches its first await.
                DoPurchase(privilegeItem, arg);
            }
            PurchaseDoubleClickPrevent = false;
        }

        /// <summary>
        /// 购买VIP
        /// </summary>
        private async void DoPurchase(PrivilegeItem privilegeItem, string arg)
        {
            // On win32 the purchase runs directly and the login is refreshed on success; elsewhere
            // a QR code dialog is awaited, then auto-login runs and IsVIP decides whether the
            // purchase counted.
            if (UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.win32)
            {
                var response = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                if (response.IsSuccess)
                {
                    SendBuyInfo(privilegeItem, arg);
                    await UserAccountHelper.DefaultAccount.ThirdPartLoginAsync();
                }
            }
            else
            {
                await Dialog.Show<QRCode>("BuyVIP").Initialize<QRCodeViewModel>(v => { v.Privilege = privilegeItem; }).GetResultAsync<object>();
                await UserAccountHelper.DefaultAccount.ThirdPartAutoLoginAsync(false);
                if (UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    SendBuyInfo(privilegeItem, arg);
                }
            }
        }

        public bool CanPurchase(string arg)
        {
            // The argument is ignored; only a selection and the guard matter.
            return SelectedPurchaseItem != null && !PurchaseDoubleClickPrevent;
        }

        protected string GetI18NString(string i18NKey)
        {
            // Returns null for a blank key or a key missing from the application resources, so a
            // product name can end up null.
            if (!string.IsNullOrWhiteSpace(i18NKey) && Application.Current.Resources.Contains(i18NKey))
            {
                return Application.Current.Resources[i18NKey].ToString();
            }

            return null;
        }

        public async void OnClose()
        {
            // Closes directly when the user is already VIP or privileges are not loaded, resetting
            // IsHasShowVip as every closing path does.
            if (IsShowReadyBuy || GetPrivilegeStatus != PrivilegeStatus.Suc)
            {
                UserAccountHelper.DefaultAccount.IsHasShowVip = false;
                CloseAction?.Invoke();
                return;
            }

            // With no advertisement shown and the native discount active, a leave dialog offers
            // the first product's original and discounted prices before closing.
            if (!UserAccountHelper.IsDisplayAdvertisement && IsShowDiscountNative)
            {
                var view = new LeaveWindow();
                //只有一种会员会员信息
                if (ProductsPurchaseItems.Count > 0)
                {
                    (view.DataContext as LeaveViewModel).PermanentMember = ProductsPurchaseItems[0].Price;
                    (view.DataContext as LeaveViewModel).DiscountPrice = ProductsPurchaseItems[0].DisplayPrice;
                }
                // A true result closes the dialog; otherwise the first product is selected and
                // bought through the command, if CanPurchase allows it.
                var result = await Dialog.Show(view, "BuyVIP").GetResultAsync<bool>();
                if (result)
                {
                    UserAccountHelper.DefaultAccount.IsHasShowVip = false;
                    //提示框确认直接关闭
                    CloseAction?.Invoke();
                }
                else
                {
                    if (CanPurchase(null))
                    {
                        SelectedPurchaseItem = ProductsPurchaseItems[0];
                        PurchaseCommand.Execute("chuxiao");
                    }

                }

            }
            else
            {
                UserAccountHelper.DefaultAccount.IsHasShowVip = false;
                CloseAction?.Invoke();
            }
        }

        private void SendBuyInfo(PrivilegeItem item, string arg)
        {

        }

        //停用定时器
        private void StopTimer()
        {
            // Hides the countdown, detaches this view model's handler and stops the shared coupon
            // timer.
            IsDispalyCountDown = false;
            UserAccountHelper.CountdownTask -= UserAccountHelper_CountdownTask;
            UserAccountHelper.CouponCountDownTimer?.Stop();
        }

        public static bool CountDownIsOver()
        {
            // Returns true only when FirstLaunchTime is set and less than 24 hours have passed
            // since it, and false when it is empty or that window has ended.
            if (!string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
            {
                DateTime dtTime = Convert.ToDateTime(UserAccountHelper.FirstLaunchTime);
                if (DateTime.Compare(dtTime.AddHours(24), DateTime.Now) > 0)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

    }
}
