/*
 * Code-behind for the membership info tip, binding its XAML to a new DeviceUserInfoViewModel for
 * each instance.
 */
using System.Windows.Controls;
using EasyPay.ViewModel;

namespace EasyPay.View
{
    /// <summary> 会员信息提示 </summary>
    public partial class VipInfoTip : UserControl
    {
        public VipInfoTip()
        {
            InitializeComponent();
            DataContext = new DeviceUserInfoViewModel();
        }
    }
}
