/*
 * Alipay subscription activity dialog; on close it sets NewUserDiscountsRemindAgain in the global
 * activity config.
 */
using CouponsMg.Coupons;
using GlobalConfig;
using System.Windows;

namespace EasyPay.ViewModel.Activity
{
    public class AlipaySubscriptionActivityViewModel : ActivityViewModelBase
    {
        public AlipaySubscriptionActivityViewModel() : base(ActivityEnum.AlipaySubscription)
        {

        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.NewUserDiscountsRemindAgain = true;
        }
    }
}
