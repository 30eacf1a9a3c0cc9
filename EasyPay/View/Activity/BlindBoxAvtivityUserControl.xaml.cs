/*
 * Code-behind for the blind-box activity popup; after loading its XAML it binds to a new
 * BlindBoxAvtivityViewModel for each instance.
 */
using System.Windows.Controls;
using EasyPay.ViewModel.Activity;

namespace EasyPay.View.Activity
{
    /// <summary> 618盲盒活动弹窗 </summary>
    public partial class BlindBoxAvtivityUserControl : UserControl
    {
        public BlindBoxAvtivityUserControl()
        {
            InitializeComponent();
            DataContext = new BlindBoxAvtivityViewModel();
        }
    }
}
