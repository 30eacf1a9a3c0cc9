/*
 * Code-behind for the Alipay signing activity popup: loads the XAML, then binds the view to a new
 * AlipaySubscriptionActivityViewModel.
 */
using System.Windows.Controls;
using EasyPay.ViewModel.Activity;

namespace EasyPay.View.Activity
{
    /// <summary> 支付宝签约活动弹窗 </summary>
    public partial class AlipaySubscriptionActivityUserControl : UserControl
    {
        public AlipaySubscriptionActivityUserControl()
        {
            InitializeComponent();
            DataContext = new AlipaySubscriptionActivityViewModel();
        }
    }
}
