/*
 * Coupon kinds for activity views. Discount and FullReduction swap numbers compared with
 * CouponsType.
 */
namespace EasyPay.ViewModel.Activity
{
    /// <summary>
    /// 优惠券类型
    /// </summary>
    public enum DiscountType
    {
        Discount = 0,
        FullReduction = 1,
        Give = 2
    }
}
