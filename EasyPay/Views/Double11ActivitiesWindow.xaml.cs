/*
 * Code-behind for the festival membership popup. It passes the claim deadline and activity type
 * straight into a new Double11ActivitiesViewModel used as its DataContext.
 */
using System;
using System.Windows.Controls;
using CouponsMg.Coupons;
using EasyPay.ViewModel.Activity;

namespace EasyPay.Views
{
    /// <summary> 双十一、双十二、周年庆等会员活动弹窗 </summary>
    public partial class Double11ActivitiesWindow : UserControl
    {
        public Double11ActivitiesWindow(DateTime pickUpEndTime, ActivityEnum activityType)
        {
            InitializeComponent();
            DataContext = new Double11ActivitiesViewModel(pickUpEndTime, activityType);
        }
    }
}
