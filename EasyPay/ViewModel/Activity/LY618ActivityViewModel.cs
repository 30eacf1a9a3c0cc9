/*
 * Two activity popup view models that pass their activity type to ActivityViewModelBase and,
 * through TipNotRemindAgai, set a flag in GlobalConfig's ActivityConfig. The 618 one also keeps
 * the coupon it was built with, and the other keeps the claim deadline.
 */
using System;
using CouponsMg.Coupons;

namespace EasyPay.ViewModel.Activity
{
    /// <summary> 618 常规会员活动弹窗 </summary>
    public class LY618ActivityViewModel : ActivityViewModelBase
    {
        public LY618ActivityViewModel(CouponsBaseModel model) : base(ActivityEnum.LY618_Ordinary)
        {
            Coupon = model;
        }

        /// <summary> 活动的优惠券 </summary>
        public CouponsBaseModel Coupon { get; }

        protected override void TipNotRemindAgai()
        {
            // Only the 618 ordinary flag is set here, separate from the flag
            // Double11ActivitiesViewModel sets.
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618VIPActivities_NotRemindAgain = true;
        }
    }

    /// <summary> 双十一、双十二、周年庆等会员活动弹窗，显示领取截止时间 </summary>
    public class Double11ActivitiesViewModel : ActivityViewModelBase
    {
        public Double11ActivitiesViewModel(DateTime pickUpEndTime, ActivityEnum activityType) : base(activityType)
        {
            PickUpEndTime = pickUpEndTime;
        }

        public DateTime PickUpEndTime { get; }

        protected override void TipNotRemindAgai()
        {
            // Every activity type passed to this view model shares VipTipNotRemindAgain, so
            // setting it from one of them sets it for all of them.
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.VipTipNotRemindAgain = true;
        }
    }
}
