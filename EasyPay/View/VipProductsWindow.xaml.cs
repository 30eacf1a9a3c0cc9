/*
 * Hosts the purchase dialog: after InitializeComponent creates the named products control, it
 * copies that control's DataContext once.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary> 购买会员对话框：内容与视图模型都是其中的 VIPProductsControl </summary>
    public partial class VipProductsWindow : UserControl
    {
        public VipProductsWindow()
        {
            InitializeComponent();
            DataContext = products.DataContext;
        }
    }
}
