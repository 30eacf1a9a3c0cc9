/*
 * Carries a phone number and a time, held as text, for a VIP purchase tip.
 */
namespace EasyPay.ViewModel
{
    public class PurchaseVipTipModel
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string PhoneNum { get; set; }

        public string RandomTime { get; set; }
    }
}
