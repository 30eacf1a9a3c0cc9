/*
 * Backs an account dialog by presenting device and user VIP state from the AccountHelper
 * singleton. Every display property works out its value from AccountHelper each time it is read,
 * and the setters only raise change notifications. The constructor subscribes to the device and
 * user account change events, and those handlers re-raise the affected property names so bindings
 * query the getters again. Commands pass login, logout, refresh, VIP purchase and membership
 * migration on to AccountHelper or the shared UI helpers. Closing is left to the host through
 * CloseAction.
 */
using DLLRepairNoLogin;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using System.Windows;
using Visibility = System.Windows.Visibility;

namespace EasyPay.ViewModel
{
    public class DeviceUserInfoViewModel : ViewModelBase, IDialogResultable<bool>
    {

        /// <summary>
        /// 开通会员
        /// </summary>
        public RelayCommand OpenVipCommand { get; set; }
        /// <summary>
        /// 迁移会员
        /// </summary>
        public RelayCommand MemberMigrationCommand { get; set; }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// 退出登录
        /// </summary>
        public RelayCommand LoginOutCommand { get; set; }
        /// <summary>
        /// 系统账号登录
        /// </summary>
        public RelayCommand LoginUserCommand { get; set; }

        /// <summary>
        /// 刷新VIP
        /// </summary>
        public RelayCommand RefreshCommand { get; set; }

        private string _vipExpired;

        private string _vipTip;

        private string _renewVip;

        private Visibility _deviceVipImg;

        private Visibility _userVipImg;

        private Visibility _headImgVipIcon;

        /// <summary>
        /// An expiry already in the past gives the no-plan text. A future expiry whose year is 2099
        /// is shown as a permanent membership. Any other expiry is formatted as yyyy-MM-dd.
        /// </summary>
        public string VipExpired
        {
            get 
            {
                if (AccountHelper.Instance.VipExpired < DateTime.Now)
                {
                    return "无套餐";
                }
                else
                {
                    if (AccountHelper.Instance.VipExpired.Year == 2099)
                    {
                        return "永久会员";
                    }
                    return AccountHelper.Instance.VipExpired.ToString("yyyy-MM-dd"); 
                }
            }
            // Bindings always read the getter's computed text, so assigning here matters only for
            // the PropertyChanged it raises.
            set 
            {
                _vipExpired = value;
                RaisePropertyChanged("VipExpired");
            }
        }

        /// <summary>
        /// Result comes from IDialogResultable&lt;bool&gt;.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// The host that shows the dialog sets this. Close and OpenVip invoke it
        /// null-conditionally, so nothing happens if it was never assigned.
        /// </summary>
        public Action CloseAction { get; set; }

        public string VipTip
        {
            get 
            {
                // The permanent check runs before isVip, so a permanent account never gets a day
                // count.
                if (AccountHelper.Instance.isForeverVip)
                {
                    return "永不过期";
                }
                if (AccountHelper.Instance.isVip)
                {
                    // The (int) cast truncates toward zero: with 3.8 days left the text shows 3.
                    var days = AccountHelper.Instance.VipExpired - DateTime.Now;
                    return $"会员还有{(int)days.TotalDays}天到期";
                }
                return "点击开通vip"; 
            }
            set{   
                _vipTip = value;
                RaisePropertyChanged("VipTip");
            }
        }

        public string RenewVip
        {
            get 
            {
                // The order matches VipTip: permanent first, then active VIP, then the offer to
                // open one.
                if (AccountHelper.Instance.isForeverVip)
                {
                    return "永久会员";
                }
                if (AccountHelper.Instance.isVip)
                {
                    return "续费会员";
                }
                return "开通会员";
            }
            set
            {
                _renewVip = value;
                RaisePropertyChanged("RenewVip");
            }
        }

        public Visibility DeviceVipImg
        {
            get
            {
                // The && short-circuits, so DeviceAccount is read only while a device login is
                // active.
                if (AccountHelper.Instance.IsDeviceLogin && AccountHelper.Instance.DeviceAccount.IsVip)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set 
            {
                _deviceVipImg = value;
                RaisePropertyChanged("DeviceVipImg");
            }
        }

        public Visibility UserVipImg
        {
            get
            {
                //联通转跳版和其它设备分支
                if (AccountHelper.Instance.isEvritraIntermodalPack)
                {
                    // The user badge can appear only inside the isEvritraIntermodalPack branch,
                    // and only when the user account has main focus and is VIP.
                    if (AccountHelper.Instance.IsUserMainFocus && AccountHelper.Instance.UserAccount.IsVip)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                _userVipImg = value;
                RaisePropertyChanged("UserVipImg");
            }
        }

        public Visibility HeadImgVipIcon
        {
            get
            {
                //联通转跳版和其它设备分支
                if (AccountHelper.Instance.isEvritraIntermodalPack)
                {
                    // HeadImgVipIcon is the complement of UserVipImg's branch: inside the pack it
                    // is always hidden, and elsewhere it shows for a logged-in VIP user.
                    return Visibility.Collapsed;
                }
                if (AccountHelper.Instance.IsUserLogin && AccountHelper.Instance.isVip)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                _headImgVipIcon = value;
                RaisePropertyChanged("HeadImgVipIcon");
            }
        }

        public DeviceUserInfoViewModel()
        {
            OpenVipCommand = new RelayCommand(OpenVip);
            MemberMigrationCommand = new RelayCommand(MemberMigration);
            CloseCommand = new RelayCommand(Close);
            LoginOutCommand = new RelayCommand(LoginOut);
            LoginUserCommand = new RelayCommand(LoginUser);
            RefreshCommand = new RelayCommand(Refresh);
            // These subscriptions are the only path by which account changes reach the bindings.
            AccountHelper.Instance.DeviceAccountChanged += DeviceAccountChanged;
            AccountHelper.Instance.UserAccountChanged += UserLoginStatusChanged;
        }

        private void Refresh()
        {
            // This method raises no notifications itself. The view changes only when AccountHelper
            // fires one of the account events handled below.
            AccountHelper.Instance.RefreshAllVip();
        }

        void DeviceAccountChanged(TorlaVex.Account.Model.AccountInfo info)
        {
            // A device change re-raises DeviceVipImg, while a user change re-raises UserVipImg.
            // The text properties are raised by both, because they read AccountHelper state that
            // either change can affect.
            RaisePropertyChanged("VipExpired");
            RaisePropertyChanged("DeviceVipImg");
            RaisePropertyChanged("VipTip");
            RaisePropertyChanged("RenewVip");
        }

        void UserLoginStatusChanged(TorlaVex.Account.Model.AccountInfo info)
        {
            RaisePropertyChanged("VipExpired");
            RaisePropertyChanged("UserVipImg");
            RaisePropertyChanged("VipTip");
            RaisePropertyChanged("RenewVip");
        }

        private void LoginUser()
        {
            AccountHelper.Instance.Login();
        }


        private void LoginOut()
        {
            // In the pack build, logout first needs the user account to hold main focus, and the
            // dialog stays open afterwards. In the other builds, logout always runs and then the
            // dialog closes.
            if (AccountHelper.Instance.isEvritraIntermodalPack)
            {//联想版
                if (!AccountHelper.Instance.IsUserMainFocus)
                {
                    CamoryUI.CUI.ShowMessageBox("暂未登录");
                    return;
                }
                AccountHelper.Instance.LoginOut();
            }
            else
            {
                AccountHelper.Instance.LoginOut();
                Close();
            }

        }

        private void Close()
        {
            this.CloseAction?.Invoke();
        }

        private void MemberMigration()
        {
            //是否已经有会员
            if (AccountHelper.Instance.DeviceAccount.IsVip)
            {
                // The checks run in order: device VIP, then the sync condition, then a logged-in
                // user account, then the user's confirmation. Each failed check shows its own
                // message and stops before EvritraVipSync is called.
                if (AccountHelper.Instance.EvritraVipSyncCondition())
                {
                    if (AccountHelper.Instance.UserAccount == null)
                    {
                        CamoryUI.CUI.ShowMessageBox("请先登录需要绑定的联想账号");
                        return;
                    }

                    if (CamoryUI.CUIMessageBoxResult.Confirmation == CamoryUI.CUI.ShowConfirmationMessageBox("确定要将设备会员迁移至此联想账号吗？"))
                    {
                        if (AccountHelper.Instance.EvritraVipSync())
                        {
                            CamoryUI.CUI.ShowMessageBox("迁移成功");
                            // The post-sync refresh runs only after a successful migration, so a
                            // failed one leaves the cached VIP state as it was.
                            AccountHelper.Instance.RefreshAllVipAfterVipSync();
                        }
                        else
                        {
                            CamoryUI.CUI.ShowMessageBox("迁移失败");
                        }
                    }
                }
                else
                {
                    CamoryUI.CUI.ShowMessageBox("该设备已绑定其他账号");
                }
            }
            else
            {
                CamoryUI.CUI.ShowMessageBox("该设备暂无会员");
            }
        }

        private async void OpenVip()
        {
            // The dialog is closed first, and then the common VIP-opening flow is started.
            this.CloseAction?.Invoke();
            UserAccountHelper.OpenVipByCommon();
        }
    }
}
