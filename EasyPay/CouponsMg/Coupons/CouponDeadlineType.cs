namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券期限类型
    /// </summary>
    public enum CouponDeadlineType
    {
        /// <summary>
        /// 指定日期
        /// </summary>
        SpecifyDate = 0,
        /// <summary>
        /// 指定有效期
        /// </summary>
        FixedTime = 1,
    }
}
