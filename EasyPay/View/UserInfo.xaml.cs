/*
 * User control for the signed-in user's info, bound to a new DeviceUserInfoViewModel, with a link
 * that closes it and opens the about page.
 */
using EasyPay.ViewModel;
using TorlaVex.Common.Enums;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyPay.View
{
    /// <summary>
    /// userinfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo : UserControl
    {
        public UserInfo()
        {
            InitializeComponent();

            this.DataContext = new DeviceUserInfoViewModel();

            // On the AWSChina platform the title text is replaced with a fixed string.
            if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.AWSChina)
            {
                titleTextBlock.Text = "未登录";
            }
        }

        private void TbAboutUs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The command bound to IbClose runs before the jump, so the control's close action
            // happens first.
            IbClose.Command.Execute(null);
            UserAccountHelper.DefaultAccount.JumpToAboutUs();
        }
    }
}
