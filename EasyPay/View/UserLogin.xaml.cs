/*
 * Login user control bound to a new UserLoginViewModel; its about-us link first asks the hosting
 * grid's view model to close, then opens the about page.
 */
using EasyPay.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyPay.View
{
    /// <summary>
    /// userlogin.xaml 的交互逻辑
    /// </summary>
    public partial class UserLogin : UserControl
    {
        public UserLogin()
        {
            InitializeComponent();

            this.DataContext = new UserLoginViewModel();
        }

        private void TbAboutUs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //关闭头像菜单
                var grid = this.Parent as Grid;
                // Only when the parent is a Grid whose DataContext is a DeviceUserInfoViewModel is
                // CloseAction invoked; in every other case nothing happens.
                if (grid!= null && grid.DataContext != null)
                {
                    var viewModel = grid.DataContext as DeviceUserInfoViewModel;
                    viewModel?.CloseAction?.Invoke();
                }
            }
            catch (System.Exception)
            {

            }

            UserAccountHelper.DefaultAccount.JumpToAboutUs();
        }
    }
}
