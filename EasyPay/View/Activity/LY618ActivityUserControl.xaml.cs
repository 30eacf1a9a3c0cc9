/*
 * Hosts a coupon activity view: the constructor builds the XAML content, then binds it to an
 * LY618ActivityViewModel built from the given coupon model.
 */
using CouponsMg.Coupons;
using EasyPay.ViewModel.Activity;
using System.Windows.Controls;

namespace EasyPay.View.Activity
{
    /// <summary>
    /// LY618ActivityUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class LY618ActivityUserControl : UserControl
    {
        public LY618ActivityUserControl(CouponsBaseModel model)
        {
            InitializeComponent();
            this.DataContext = new LY618ActivityViewModel(model);
        }
    }
}
