/*
 * Coupon kinds (full reduction, discount, gift), each with a Chinese Description label.
 */
using System.ComponentModel;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券类型
    /// </summary>
    public enum CouponsType
    {
        /// <summary>
        /// FullReduction is 0 here but 1 in DiscountType.
        /// </summary>
        [Description("满减")]
        FullReduction = 0,
        [Description("折扣")]
        Discount = 1,
        [Description("赠送")]
        Give = 2
    }
}
