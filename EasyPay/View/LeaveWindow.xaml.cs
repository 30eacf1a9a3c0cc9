/*
 * Border-based view bound to a new LeaveViewModel whose checkbox writes its state into the shared
 * UserAccountHelper.IsDisplayAdvertisement flag.
 */
using EasyPay.Tool;
using EasyPay.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyPay.View
{
	/// <summary>
	/// leavewindow.xaml 的交互逻辑
	/// </summary>
	public partial class LeaveWindow : Border
	{
		public LeaveWindow()
		{
			InitializeComponent();

			this.DataContext = new LeaveViewModel();
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
            UserAccountHelper.IsDisplayAdvertisement = (sender as CheckBox).IsChecked.Value;
        }

	}
}
