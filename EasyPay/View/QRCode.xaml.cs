/*
 * User control whose bindings come from a QRCodeViewModel created with it.
 */
using EasyPay.ViewModel;
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// qrcode.xaml 的交互逻辑
    /// </summary>
    public partial class QRCode : UserControl
    {
        public QRCode()
        {
            InitializeComponent();

            this.DataContext = new QRCodeViewModel();
        }
    }
}
