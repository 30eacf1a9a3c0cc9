/*
 * Prompt window whose buy button closes it first and then opens the membership purchase flow
 * through UserAccountHelper.
 */
using System.Windows;

namespace DLLErrorRepairCommon.Windows
{
    /// <summary> 预约次数用完时的提示：可转到开通会员 </summary>
    public partial class ExpertServicesBuyMsgWindow : Window
    {
        public ExpertServicesBuyMsgWindow()
        {
            InitializeComponent();
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            Close();
            EasyPay.UserAccountHelper.OpenVipByCommon();
        }
    }
}
