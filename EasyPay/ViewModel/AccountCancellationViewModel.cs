/*
 * Drives a two-step account cancellation dialog. One command shows a confirmation panel, and the
 * cancel button stays disabled until the typed text matches the localized phrase for
 * AccountCancellationContent14. Running the cancellation posts the default account's access token
 * as JSON to the cancellation endpoint and starts a logout when the account reports an OK result.
 * The dialog host supplies CloseAction, which both the cancel path and the plain close command
 * invoke.
 */
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using System.Security;
using System.Windows;
using RestSharp;
using EasyPay.JsonModel;
using Newtonsoft.Json;

namespace EasyPay.ViewModel
{
    public class AccountCancellationViewModel : ViewModelBase, IDialogResultable<bool >
    {
        private string inputContent;
        private bool btnDoCancellationIsEnabled;

        /// <summary>
        /// Shared client for the cancellation request; Timeout is in milliseconds, so a call waits
        /// up to 30 seconds.
        /// </summary>
        protected RestClient restClient = new RestClient(){Timeout = 30000};

        public AccountCancellationViewModel()
        {
            CancellationCommand = new RelayCommand(Cancellation);
            DisplayAccountCancellationCommand = new RelayCommand(DisplayAccountCancellation);
            CloseConfirmCommand = new RelayCommand(CloseConfirm);
            CloseCommand = new RelayCommand(Close);
        }

        public string InputContent
        {
            get => inputContent;
            set
            {
                Set(nameof(InputContent), ref inputContent, value);
                // The field is stored first, then compared exactly and case-sensitively with the
                // localized phrase; any other text, including null or empty, disables the button.
                if (value == new EasyPay.View.Lang("AccountCancellationContent14").ProvideValue())
                {
                    BtnDoCancellationIsEnabled = true;
                }
                else
                {
                    BtnDoCancellationIsEnabled = false;
                }
            }
        }

        public bool BtnDoCancellationIsEnabled
        {
            get => btnDoCancellationIsEnabled;
            set =>Set(nameof(BtnDoCancellationIsEnabled), ref btnDoCancellationIsEnabled, value);
        }

        private Visibility confirmVisibility = Visibility.Collapsed;
        public Visibility ConfirmVisibility
        {
            get => confirmVisibility;
            set => Set(nameof(ConfirmVisibility), ref confirmVisibility, value);
        }

        public bool Result { get; set; }
        public Action CloseAction { get; set; }
        public RelayCommand CancellationCommand { get; set; }

        public RelayCommand DisplayAccountCancellationCommand { get; set; }
        public RelayCommand CloseConfirmCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }

        private void Cancellation()
        {
            NationUserAccount camoryUserAccount = UserAccountHelper.DefaultAccount as NationUserAccount;
            // The phrase is checked again here instead of relying on the button state; if the
            // default account is not a NationUserAccount, nothing runs and the dialog stays open.
            if (camoryUserAccount != null && inputContent == new EasyPay.View.Lang("AccountCancellationContent14").ProvideValue()) 
            {
                try
                {
                    CamoryJsonModel param = new CamoryJsonModel();
                    param.accessToken = camoryUserAccount.accessToken;
                    var strJson = JsonConvert.SerializeObject(param);

                    var request = new RestRequest("https://pay.vendor.example/appPay/api/user/info/theCancellation", Method.POST);
                    request.AddJsonBody(param);

                    IRestResponse<CamoryWrapPrivilegeJsonModel> response = restClient.Post<CamoryWrapPrivilegeJsonModel>(request);
                    // IsResultOK decides success; on any other result no logout happens, but the
                    // dialog still closes below.
                    if (camoryUserAccount.IsResultOK(response))
                    {
                        // Called without await, so the method goes on to close the dialog while
                        // the logout is still running.
                        UserAccountHelper.DefaultAccount.UserLogoutAsync();
                    }
                }
                catch (Exception)
                {
                    
                }

                // Reached whatever the request's outcome, because the catch block lets execution
                // continue to this point.
                CloseAction?.Invoke();
            }
        }

        private void DisplayAccountCancellation()
        {
            // Only shows the confirmation panel; the actual cancellation waits for
            // CancellationCommand.
            ConfirmVisibility = Visibility.Visible;
        }

        private void CloseConfirm()
        {
            ConfirmVisibility = Visibility.Collapsed;
        }

        private void Close()
        {
            CloseAction?.Invoke();
        }
    }
}
