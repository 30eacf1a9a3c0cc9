/*
 * VIP purchase control bound to a new BuyVIPViewModel. It turns mouse-wheel input over the coupon
 * lists into sideways scrolling, and clears the account's IsHasShowVip flag when unloaded.
 */
using EasyPay.Control;
using EasyPay.Tool;
using EasyPay.ViewModel;
using TorlaVex.Common;
using TorlaVex.Common.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyPay.View
{
    /// <summary>
    /// vipproductscontrol.xaml 的交互逻辑
    /// </summary>
    public partial class VIPProductsControl : UserControl
    {
        public VIPProductsControl()
        {
            InitializeComponent();

            this.DataContext = new BuyVIPViewModel();

            // Unloading resets DefaultAccount.IsHasShowVip to false so the shared flag does not
            // stay set after the control leaves the tree.
            this.Unloaded += UserControlUnloaded;

            // Passing true registers the handler for events already marked handled, so it still
            // fires after the list box's own scroll viewer consumes the wheel.
            personalCouponsListbox.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(couponsListbox_MouseWheel), true);
            // The enterprise coupon list gets the wheel handler only when IsPutPlatform is false.
            if (!UserAccountHelper.IsPutPlatform)
            {
                enterpriseCouponsListbox.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(couponsListbox_MouseWheel), true);
            }
            this.InitData();
        }

        private void UserControlUnloaded(object sender, RoutedEventArgs e)
        {
            UserAccountHelper.DefaultAccount.IsHasShowVip = false;
        }

        private void InitData()
        {
            var data = (BuyVIPViewModel)this.DataContext;
        }

        private void couponsListbox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sc = ListBoxTool.FindVisualChild<ScrollViewer>((ItemsControl)sender);
            if (sc != null)
            {
                var d = e.Delta;
                // Wheel up (positive delta) scrolls right and wheel down scrolls left.
                if (d > 0)
                {
                    sc.LineRight();
                }
                if (d < 0)
                {
                    sc.LineLeft();
                }
                // Integer division: a delta of 120 moves the vertical offset up by 1, and a delta
                // below 100 in size moves it by 0.
                sc.ScrollToVerticalOffset(sc.VerticalOffset - e.Delta / 100);
            }
        }

    }
}
