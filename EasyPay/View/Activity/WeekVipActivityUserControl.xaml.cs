/*
 * Code-behind for the week-membership discount popup; its XAML binds to a new
 * UninstallDiscountsViewModel created for each control instance.
 */
using System.Windows.Controls;
using EasyPay.ViewModel;

namespace EasyPay.View.Activity
{
    /// <summary> 周会员（支付宝签约）优惠弹窗 </summary>
    public partial class WeekVipActivityUserControl : UserControl
    {
        public WeekVipActivityUserControl()
        {
            InitializeComponent();
            DataContext = new UninstallDiscountsViewModel();
        }
    }
}
