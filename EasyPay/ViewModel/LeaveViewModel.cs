/*
 * Backs a stay-or-leave dialog that shows a countdown and discount details. The constructor
 * subscribes to UserAccountHelper.CountdownTask, and each tick sets CountDownTimeSpan to the time
 * left until 24 hours after FirstLaunchTime. Stay returns false and Leave returns true; both
 * detach the tick handler and close through CloseAction.
 */
using EasyPay.Model;
using EasyPay.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Linq;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 下单返回模型
    /// </summary>
    public class LeaveViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region 构造方法

        /// <summary>
        /// The countdown handler stays attached from construction until Stay or Leave runs.
        /// </summary>
        public LeaveViewModel()
        {
            StayCommand = new RelayCommand(Stay);
            LeaveCommand = new RelayCommand(Leave);
            UserAccountHelper.CountdownTask += UserAccountHelper_CountdownTask;
        } 
        #endregion

        #region 属性
        private string permanentMember;

        /// <summary>
        /// 永久member
        /// </summary>
        public string PermanentMember
        {
            get => permanentMember;
            set => Set(nameof(PermanentMember), ref permanentMember, value);
        }
     
        private string discountPrice;

        /// <summary>
        /// 优惠价格
        /// </summary>
        public string DiscountPrice
        {
            get => discountPrice;
            set => Set(nameof(DiscountPrice), ref discountPrice, value);
        }

        /// <summary>
        /// 当前国家默认货币符号
        /// </summary>
        public string CurrencySymbol
        {
            get => System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }
        /// <summary>
        /// 是否国际化地区
        /// </summary>
        public bool RegionName {
            // True only when the culture name is exactly "zh-CN".
            get => System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN" ? true : false;
        }
        /// <summary>
        /// 是否展示优惠信息
        /// </summary>
        public bool IsShowDiscount => UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32 ||
            (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
        /// <summary>
        /// 是否显示双十一活动
        /// </summary>
        public bool IsDisplayDoubleEleven => DateTime.Now < DateTime.Parse("2022/1/1 00:00:00") && UserAccountHelper.DefaultAccount.CurrentPlatform != Enums.Platform.win32;
        /// <summary>
        /// 是否展示native优惠信息
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32;

        /// <summary>
        /// 是否展示Microsoft优惠信息
        /// </summary>
        public bool IsShowDiscountMicrosoft => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.uwp;
        private TimeSpan countDownTimeSpan;

        /// <summary>
        /// 倒计时
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get => countDownTimeSpan;
            set => Set(nameof(CountDownTimeSpan), ref countDownTimeSpan, value);
        }
        /// <summary>
        /// 停留命令
        /// </summary>
        public RelayCommand StayCommand { get; set; }

        /// <summary>
        /// 离开命令
        /// </summary>
        public RelayCommand LeaveCommand { get; set; }

        /// <summary>
        /// 结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭窗口动作
        /// </summary>
        public Action CloseAction { get; set; }

        #endregion

        #region 私有方法

        /// <summary>
        /// 停留按钮
        /// </summary>
        private void Stay()
        {
            // Stay closes before detaching and Leave detaches before closing; in both cases the
            // handler is removed.
            this.Result = false;
            CloseAction?.Invoke();
            UserAccountHelper.CountdownTask -= UserAccountHelper_CountdownTask;
        }

        /// <summary>
        /// 离开按钮
        /// </summary>
        private void Leave()
        {
            this.Result = true;
            UserAccountHelper.CountdownTask -= UserAccountHelper_CountdownTask;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void UserAccountHelper_CountdownTask(object arg1, EventArgs arg2)
        {
            // An empty FirstLaunchTime leaves the countdown unchanged. Convert.ToDateTime parses
            // the string using the current culture.
            if (!string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
            {
                DateTime endTime = Convert.ToDateTime(UserAccountHelper.FirstLaunchTime);

                // Example: a first launch at 10:00 yesterday and a current time of 08:00 give 2
                // hours left. Once the 24 hours have passed, the last value stays rather than
                // dropping to zero.
                if (DateTime.Compare(endTime.AddHours(24), DateTime.Now) > 0)
                {
                    var time = endTime.AddHours(24) - DateTime.Now;
                    CountDownTimeSpan = time;
                }
            }
        }
        #endregion
    }
}
