/*
 * Coupon validity periods for display and selection. Each value is the period's length in hours,
 * and its Description attribute holds the Chinese label, so a caller can read the hour count from
 * the number and the text from the attribute.
 */
using System.ComponentModel;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券有效期
    /// </summary>
    public enum CouponsPeriod
    {
        [Description("1小时")]
        OneHour = 1,
        [Description("2小时")]
        TwoHours = 2,
        [Description("3小时")]
        ThreeHours = 3,
        [Description("4小时")]
        FourHours = 4,
        [Description("5小时")]
        FiveHours = 5,
        [Description("6小时")]
        SixHours = 6,
        [Description("8小时")]
        EightHours = 8,
        [Description("9小时")]
        TenHours = 9,
        [Description("12小时")]
        TwelveHours = 12,
        [Description("1天")]
        OneDay = 24,
        [Description("2天")]
        TwoDays = 48,
        [Description("3天")]
        ThreeDays = 72,
        [Description("5天")]
        FiveDays = 120,
        [Description("7天")]
        SevenDays = 168,
        [Description("14天")]
        FourteenDays = 336,
        [Description("1个月")]
        OneMonth = 720,
        /// <summary>
        /// Months are counted as 720 hours (30 days × 24), so ThreeMonths is 2160 and OneYear is
        /// 720 × 12 = 8640 hours, which is 360 days rather than a calendar year.
        /// </summary>
        [Description("3个月")]
        ThreeMonths = 720 * 3,
        [Description("6个月")]
        SixMounths = 720 * 6,
        [Description("1年")]
        OneYear = 720 * 12,

    }
}
