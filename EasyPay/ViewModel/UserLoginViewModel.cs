/*
 * Drives the login dialog. LoginCommand runs one login attempt through UserAccountHelper while
 * listening to AccountManager's status events to show the QR code. CloseCommand, or a successful
 * login, records Result and invokes the CloseAction supplied by the dialog host. IsLoading stays
 * true for the whole attempt.
 */
using System;
using System.Windows.Media.Imaging;
using EasyPay.Enums;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using TorlaVex.Account;
using TorlaVex.Common.Args;

namespace EasyPay.ViewModel
{
    /// <summary> 登录对话框：微信扫码或设备号登录，登录成功后以 true 关闭 </summary>
    public class UserLoginViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public UserLoginViewModel()
        {
            LoginCommand = new RelayCommand<LoginType>(Login);
            CloseCommand = new RelayCommand(() => Close(false));
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public RelayCommand<LoginType> LoginCommand { get; }

        public RelayCommand CloseCommand { get; }

        private BitmapImage loginQRCode;
        /// <summary> 等待扫码的登录二维码 </summary>
        public BitmapImage LoginQRCode
        {
            get => loginQRCode;
            set => Set(nameof(LoginQRCode), ref loginQRCode, value);
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set => Set(nameof(IsLoading), ref isLoading, value);
        }

        private async void Login(LoginType loginType)
        {
            IsLoading = true;
            // Subscribed before the login starts so the WaitingScan event raised at its beginning
            // is not missed. It is removed in finally so repeated attempts don't stack handlers.
            AccountManager.Instance.LoginStatusChanged += ShowLoginQRCode;
            try
            {
                UserAccountHelper.DefaultAccount.SetWin32LoginType(() => loginType);
                if (await UserAccountHelper.DefaultAccount.ThirdPartLoginAsync())
                {
                    // A failed login leaves the dialog open for another try.
                    Close(true);
                }
            }
            finally
            {
                AccountManager.Instance.LoginStatusChanged -= ShowLoginQRCode;
                IsLoading = false;
            }
        }

        private void ShowLoginQRCode(object sender, LoginStatusArgs e)
        {
            // Other statuses, such as Failed or Logined, leave the last QR code unchanged.
            if (e.LoginStatus == TorlaVex.Common.Args.LoginStatus.WaitingScan)
            {
                LoginQRCode = QRCodeHelper.Code(e.Qrcode, 5, 4);
            }
        }

        private void Close(bool result)
        {
            // Result is set before CloseAction so the host reads the final value when it closes.
            // With no CloseAction, only Result changes.
            Result = result;
            CloseAction?.Invoke();
        }
    }
}
