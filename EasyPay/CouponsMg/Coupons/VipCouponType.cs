namespace CouponsMg.Coupons
{
    /// <summary>
    /// 会员优惠券类型
    /// </summary>
    public enum VipCouponType
    {
        /// <summary>
        /// 个人会员优惠券
        /// </summary>
        PersonalVIPCoupon = 0,
        /// <summary>
        /// 企业会员优惠券
        /// </summary>
        CorporateVIPCoupon= 1
    }
}
