/*
 * Runs a dialog that buys Privilege and shows its payment QR code. Loading starts a WeChat
 * purchase, and the Alipay and WeChat commands each request a new order for their channel. Each
 * result becomes a QR image or a disconnect flag. Closing refreshes the account and compares
 * expiry dates to decide whether the purchase went through. It then reports the outcome with the
 * channel and order number of the last request. Privilege must be set before loading.
 */
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using System.Windows.Media.Imaging;

namespace EasyPay.ViewModel
{
    public class QRCodeViewModel : ViewModelBase, IDialogResultable<object>
    {
        public QRCodeViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            LoadedCommand = new RelayCommand(Loaded);
        }

        public PrivilegeItem Privilege { get; set; }
        /// <summary>
        /// 默认页面加载完成自动处理函数
        /// </summary>
        public RelayCommand LoadedCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        public string PayChannel { get; set; }
        public string PurchaseOrder { get; set; }

        private bool isShowDisconnect;
        public bool IsShowDisconnect
        {
            get { return isShowDisconnect; }
            set { Set(nameof(IsShowDisconnect), ref isShowDisconnect, value); }
        }

        /// <summary>
        /// Result and CloseAction satisfy IDialogResultable; OnClose sets Result to null.
        /// </summary>
        public object Result { get; set; }
        public Action CloseAction { get; set; }

        private bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set { Set(nameof(IsShowProgressBar), ref isShowProgressBar, value); }
        }

        private BitmapImage qr;
        public BitmapImage QR
        {
            get { return qr; }
            set { Set(nameof(QR), ref qr, value); }
        }

        public void Loaded()
        {
            // Opening the dialog always starts with a WeChat order.
            this.OnWechat();
        }

        public async void OnClose()
        {
            Result = null;
            CloseAction?.Invoke();
            // Needs a logged-in user, since User is read directly; this expiry is the baseline
            // before the refresh.
            string oldExpireDate = UserAccountHelper.DefaultAccount.User.ExpiredDate;
            await UserAccountHelper.DefaultAccount.ThirdPartAutoLoginAsync(false);
            var userAccount = UserAccountHelper.DefaultAccount;
            string expireDate = UserAccountHelper.DefaultAccount.User.ExpiredDate;

            // A later expiry after the refresh counts as a paid order; the text comparison relies
            // on the expiry format sorting in date order.
            if (!string.IsNullOrEmpty(expireDate) && expireDate.CompareTo(oldExpireDate) > 0)
            {
                // The amount is sent in cents, e.g. DigitalPrice 12.5 gives 1250, and a null
                // VIPType is sent as 0.
                userAccount.NotifyPurchased((int)(Privilege.DigitalPrice * 100), "CNY", Privilege.VIPType.GetValueOrDefault(), PayChannel, PurchaseOrder, true);
            }
            else
            {
                userAccount.NotifyPurchased((int)(Privilege.DigitalPrice * 100), "CNY", Privilege.VIPType.GetValueOrDefault(), PayChannel, PurchaseOrder, false);
            }
        }

        public async void OnAliPay()
        {
            // PayChannel is stored so OnClose can report it.
            PayChannel = "alipay";
            IsShowProgressBar = true;
            // The pay type is set before Purchase is called for the same Privilege.
            UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.ALI);
            var result = await UserAccountHelper.DefaultAccount.Purchase(Privilege);
            ProcessResult(result);
            // The order number is stored after the QR code is shown, so OnClose reports the latest
            // order.
            PurchaseOrder = result.PurchaseOrder;
            IsShowProgressBar = false;
        }

        public async void OnWechat()
        {
            // Same steps as OnAliPay, with the WeChat channel and pay type.
            PayChannel = "wechat";
            IsShowProgressBar = true;
            UserAccountHelper.DefaultAccount.SetWin32PayType(() => LoginType.Wechat);
            var result = await UserAccountHelper.DefaultAccount.Purchase(Privilege);
            ProcessResult(result);
            PurchaseOrder = result.PurchaseOrder;
            IsShowProgressBar = false;
        }

        public void ProcessResult(PayResult payResult)
        {
            // On success SuccessMessage holds the text to encode; on failure the QR is cleared and
            // the disconnect flag is raised.
            if (payResult.IsSuccess)
            {
                IsShowDisconnect = false;
                QR = QRCodeHelper.Code(payResult.SuccessMessage, 5, 4);
            }
            else
            {
                IsShowDisconnect = true;
                QR = null;
            }
        }
    }
}
