/*
 * Describes one coupon read from activity XML, plus its runtime state. CanBePickup checks the
 * pick-up window, and PickUp records the time and notifies the shared CouponsConfig. IsExpired
 * takes expiry from either a fixed deadline or the pick-up time plus the period. CaculateDiscount
 * applies the coupon to a price. Pick-up state is excluded from XML, so it exists only in memory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券（活动配置 XML 中的一项）。满减券的 Value 为减去的金额，折扣券的 Value 为折扣率（0.8 即八折）。
    /// </summary>
    public class CouponsBaseModel
    {
        public ActivityEnum ActivityType { get; set; }

        /// <summary> 适用的 A/B 测试组 </summary>
        public string ABTestRole { get; set; } = "";

        public CouponsType CouponsType { get; set; }

        public double Value { get; set; }

        /// <summary> 使用门槛（元） </summary>
        public double ThresholdAmount { get; set; }

        /// <summary> 可与其他券叠加 </summary>
        public bool IsStackable { get; set; }

        /// <summary> 适用的商品（functionId）；为空时适用全部 </summary>
        [XmlArrayItem("Key")]
        public List<string> ProductKeys { get; set; } = new List<string>();

        public DateTime AvaliablePickUpStartTime { get; set; }

        public DateTime AvaliablePickUpEndTime { get; set; }

        public CouponDeadlineType DeadlineType { get; set; }

        /// <summary> 指定日期：截止日期 </summary>
        public DateTime DeadlineDate { get; set; }

        /// <summary> 指定有效期：领取后的有效时长 </summary>
        public CouponsPeriod Period { get; set; } = CouponsPeriod.OneDay;

        [XmlIgnore]
        public bool IsPickedUp { get; private set; }

        [XmlIgnore]
        public DateTime PickUpTime { get; private set; }

        /// <summary>
        /// For period-based coupons the numeric value of Period counts hours after PickUpTime, so a
        /// value of 48 expires 48 hours after pick-up; before pick-up PickUpTime is
        /// DateTime.MinValue, so such a coupon reads as expired.
        /// </summary>
        [XmlIgnore]
        public bool IsExpired => DateTime.Now > (DeadlineType == CouponDeadlineType.SpecifyDate ? DeadlineDate : PickUpTime.AddHours((int)Period));

        /// <summary> 在领取时间内且尚未领取 </summary>
        [XmlIgnore]
        public bool CanBePickup => !IsPickedUp && DateTime.Now >= AvaliablePickUpStartTime && DateTime.Now <= AvaliablePickUpEndTime;

        /// <summary> 用券后的价格；不低于 0 </summary>
        public double CaculateDiscount(double price)
        {
            // Math.Round uses banker's rounding here. Full reduction 10 on 39.9 gives 29.9 and on
            // 5 gives 0; discount 0.8 on 39.9 gives 31.92.
            switch (CouponsType)
            {
                case CouponsType.FullReduction:
                    return Math.Max(0, Math.Round(price - Value, 2));
                case CouponsType.Discount:
                    return Math.Round(price * Value, 2);
                // Unknown coupon types leave the price unchanged.
                default:
                    return price;
            }
        }

        public void PickUp()
        {
            // Outside the pick-up window, or when already picked up, the call does nothing and
            // raises nothing.
            if (!CanBePickup)
            {
                return;
            }
            IsPickedUp = true;
            PickUpTime = DateTime.Now;
            // The event goes to whatever config GetInstance returns now, not necessarily the one
            // that lists this coupon.
            CouponsConfig.GetInstance().OnCouponsStatusChanged();
        }
    }
}
