/*
 * Holds the coupon list for the current activity configuration, kept in
 * ActivityHelp.CouponsConfig. When none exists, GetInstance creates and stores an empty one, so
 * all callers share that object until ActivityHelp replaces it. Coupons raise CouponsStatusChanged
 * through OnCouponsStatusChanged after being picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyPay;

namespace CouponsMg.Coupons
{
    /// <summary> 活动与优惠券配置，由 ActivityHelp 从配置 XML 读取 </summary>
    public class CouponsConfig
    {
        public List<CouponsBaseModel> CouponsModels { get; set; } = new List<CouponsBaseModel>();

        /// <summary> 优惠券被领取 </summary>
        public event Action CouponsStatusChanged;

        /// <summary> 当前的配置；尚未下载时为空配置 </summary>
        public static CouponsConfig GetInstance()
        {
            return ActivityHelp.CouponsConfig ?? (ActivityHelp.CouponsConfig = new CouponsConfig());
        }

        /// <summary> 适用于该商品的优惠券 </summary>
        public List<CouponsBaseModel> GetCoupons(double price, int? vipType, string key)
        {
            // Matches on the product key alone: a coupon with no ProductKeys applies to every key,
            // while one listing "A" applies only to "A".
            return CouponsModels.Where(c => c.ProductKeys.Count == 0 || c.ProductKeys.Contains(key)).ToList();
        }

        internal void OnCouponsStatusChanged()
        {
            CouponsStatusChanged?.Invoke();
        }
    }
}
