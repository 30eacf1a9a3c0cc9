/*
 * Blind-box activity dialog for LY618_BlindBox. It repeats the base open-VIP sequence but passes
 * true to ShowPurchaseView, and on close it sets LY618BlindBox_NotRemindAgain in the global
 * activity config.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GlobalConfig;
using HandyControl.Tools.Extension;
using System.Windows;

namespace EasyPay.ViewModel.Activity
{
    public class BlindBoxAvtivityViewModel : ActivityViewModelBase
    {
        public BlindBoxAvtivityViewModel() : base(CouponsMg.Coupons.ActivityEnum.LY618_BlindBox)
        {

        }

        protected override void OpenVipView()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Close();
                this.ShowPurchaseView(true);
            });
        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618BlindBox_NotRemindAgain = true;
        }
    }
}
