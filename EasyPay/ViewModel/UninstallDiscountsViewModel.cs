/*
 * Shows a dialog offering a weekly VIP subscription at a discount, which closes itself once the
 * user is or becomes a VIP. On load it fetches the remote signing-plan list and picks the weekly
 * plan. It then overrides that plan's price and shows the price and title. Depending on login
 * state it either shows a login mask or requests a payment QR code for the plan. Login, purchase
 * notifications and the close command all lead back to CheckPromotionStatus or CloseAction, which
 * the hosting dialog must assign before any command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using EasyPay.Model;
using EasyPay.Utils;
using EasyPay.View;
using Newtonsoft.Json;
using System.Windows;
using EasyPay.Enums;

namespace EasyPay.ViewModel
{
    public class UninstallDiscountsViewModel : ViewModelBase, IDialogResultable<bool>
    {

        /// <summary>
        /// Plan chosen in Loaded, which is the same object held by
        /// UserAccountHelper.WeekVipAlipaySigningConfigModel. The price override made here is
        /// therefore visible there too, and it is the object later sent to request the payment
        /// code.
        /// </summary>
        AlipaySigningConfigModel AlipaySigningConfigModel;
        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string realPrice;

        public string RealPrice
        {
            get { return realPrice; }
            set
            {
                realPrice = value;
                RaisePropertyChanged("RealPrice");
            }
        }


        private string orgPrice;

        public string OrgPrice
        {
            get { return orgPrice; }
            set
            {
                orgPrice = value;
                RaisePropertyChanged("OrgPrice");
            }
        }

        private string tripTtitle;

        public string TripTtitle
        {
            get { return tripTtitle; }
            set
            {
                tripTtitle = value;
                RaisePropertyChanged(() => this.TripTtitle);
            }
        }

        private string subTripTitle;

        public string SubTripTitle
        {
            get { return subTripTitle; }
            set
            {
                subTripTitle = value;
                RaisePropertyChanged(() => this.SubTripTitle);
            }
        }

        private string productName;

        public string ProductName
        {
            get { return productName; }
            set
            {
                productName = value;
                RaisePropertyChanged(() => this.ProductName);
            }
        }


        private string discount;

        public string Discount
        {
            get { return discount; }
            set
            {
                discount = value;
                RaisePropertyChanged(() => this.Discount);
            }
        }

        private Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;

        public Visibility NotLoggedOnMaskVisibility
        {
            get { return notLoggedOnMaskVisibility; }
            set
            {
                notLoggedOnMaskVisibility = value;
                RaisePropertyChanged("NotLoggedOnMaskVisibility");
            }
        }


        /// <summary>
        /// Starts as a QR code built from a fixed site address; GetPlayCode replaces it with the
        /// real payment code.
        /// </summary>
        private System.Windows.Media.ImageSource payQRImage = QRCodeHelper.Code("https://www.vendor.example/cn/", 5, 4);

        public System.Windows.Media.ImageSource PayQRImage
        {
            get { return payQRImage; }
            set
            {
                payQRImage = value;
                RaisePropertyChanged(() => this.PayQRImage);
            }
        }

        public RelayCommand CloseCommand { get; set; }



        public RelayCommand DoLoginCommand { get; set; }

        public RelayCommand LoadedCommand { get; set; }
        /// <summary>
        /// The view is expected to bind LoadedCommand to its load event, since all data loading
        /// happens there and not in the constructor.
        /// </summary>
        public UninstallDiscountsViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);
            CloseCommand = new RelayCommand(Close);
            DoLoginCommand = new RelayCommand(LoginAction);
        }

        /// <summary>
        /// Order matters: the plan must be fetched and stored before it is read back, and the price
        /// must be overridden before LoadPriceDate displays it and before CheckPromotionStatus
        /// requests a code for it. If no weekly plan exists, the previous static value is used; if
        /// that is null, the next step throws.
        /// </summary>
        private void Loaded()
        {
            AnnualQuarterlySubscriptionVip();
            AlipaySigningConfigModel = UserAccountHelper.WeekVipAlipaySigningConfigModel;

            ModifyProductInformation();

            Title = AlipaySigningConfigModel.Name;
            LoadPriceDate(AlipaySigningConfigModel);
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            CheckPromotionStatus();
        }

        public void ModifyProductInformation()
        {
            // Fixed price that replaces whatever single amount the remote config supplied.
            AlipaySigningConfigModel.SingleAmount = 4.98;
        }

        /// <summary>
        /// 检查登录与会员状态
        /// </summary>
        public void CheckPromotionStatus()
        {
            // A signed-in VIP has nothing to buy, so the dialog closes. A signed-in non-VIP gets
            // the QR code. Without a user, the mask invites login.
            if (UserAccountHelper.DefaultAccount.User != null)
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
                if (UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    Close();
                    return;
                }
                else
                {
                    GetPlayCode();
                }
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
        }

        public void LoadPriceDate(AlipaySigningConfigModel alipaySigningConfig)
        {
            // Runs the updates directly when already on the UI thread, and otherwise queues them
            // to the dispatcher.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                RealPrice = $"{alipaySigningConfig.SingleAmount}";
                // For example, an OriginalPrice of 19.9 displays as "原价 ￥19.9".
                OrgPrice = $"原价 ￥{alipaySigningConfig.OriginalPrice}";
                ProductName = "周卡会员";
            });
        }

        /// <summary>
        /// VIP购买成功通知
        /// </summary>
        private void DefaultAccount_VipPurchased(int arg1, string arg2, int arg3, string arg4, string arg5, bool arg6, string arg7, bool arg8, string arg9)
        {
            // Unsubscribes first so that a second purchase notification cannot call CloseAction
            // again and the account no longer references this view model. The event's arguments
            // are not used.
            UserAccountHelper.DefaultAccount.VipPurchased -= DefaultAccount_VipPurchased;
            CloseAction();
        }

        private async void LoginAction()
        {
            // The login result is ignored; the status is rechecked from the account whatever
            // happened in the dialog.
            var result = await Dialog.Show<UserLogin>("MainWindow").Initialize<UserLoginViewModel>(v =>
            { }).GetResultAsync<bool>();
            CheckPromotionStatus();
        }

        private void Close()
        {
            CloseAction();
        }


        public async void GetPlayCode()
        {
            if (UserAccountHelper.DefaultAccount.User == null)
            {
                return;
            }
            try
            {
                // The fetch runs off the UI thread. Only the image assignment for a non-empty
                // result is marshalled back to the dispatcher.
                await Task.Run(async () =>
                {
                    string base64 = await GetWeekVipPlayCode();

                    // An empty or whitespace result, such as the null returned off the supported
                    // platform, clears the QR image.
                    if (!string.IsNullOrWhiteSpace(base64))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            PayQRImage = ImageHelp.ConvertBase64ToImage(base64);
                        });
                    }
                    else
                    {
                        PayQRImage = null;
                    }

                });
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// 获取自动续费支付二维码
        /// </summary>
        public async Task<string> GetWeekVipPlayCode()
        {
            // A payment code is requested only when IsPutPlatform is set; the default account is
            // then treated as a NationUserAccount.
            if (UserAccountHelper.IsPutPlatform)
            {
                return await Task.Run(() =>
                    (UserAccountHelper.DefaultAccount as NationUserAccount).GetAlipayDirectSigningPlayCode(AlipaySigningConfigModel));
            }
            return null;
        }

        public void AnnualQuarterlySubscriptionVip()
        {
            // Downloads and deserializes the full list of signing plans from a remote JSON file.
            // It picks the first plan that signs the contract first and runs for a period of "7"
            // in DAY units.
            var data = JsonConvert.DeserializeObject<List<AlipaySigningConfigModel>>(HttpHelp.GetHtmlContent("https://scannerfeedback.vendor.example/PDFConverter-AlipaySigningConfig.json"));
            var value = data.Where(x => x.SigningModel == SigningEnum.SignTheContractFirst && x.PeriodType == PeriodEnum.DAY && x.Period.Equals("7")).ToList()
                .FirstOrDefault();

            if (value != null)
            {
                // Prices arrive in hundredths and are scaled down in place, so a SingleAmount of
                // 1990 becomes 19.9. The plan is stored only when one matched.
                value.FirstTimePrice = value.FirstTimePrice / 100;
                value.SingleAmount = value.SingleAmount / 100;
                UserAccountHelper.WeekVipAlipaySigningConfigModel = value;
            }

        }
    }
}
