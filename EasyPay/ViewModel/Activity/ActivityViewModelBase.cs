/*
 * Base view model for activity promotion dialogs. The constructor stores the activity kind, sends
 * a PromotionPageRepor report labelled from it, and wires the open-VIP and close commands. Closing
 * first lets the subclass write its flag through TipNotRemindAgai, then invokes CloseAction on the
 * UI dispatcher. Opening VIP closes the dialog and then shows the purchase view, tagged with the
 * same activity label.
 */
using CouponsMg.Coupons;
using EasyPay.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GlobalConfig;
using HandyControl.Tools.Extension;
using System;
using System.Windows;

namespace EasyPay.ViewModel.Activity
{
    public abstract class ActivityViewModelBase : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// 关闭窗体时候操作
        /// </summary>
        public Action CloseAction { get; set; }

        public bool Result { get; set; }
        /// <summary>
        /// 再也不提示
        /// </summary>
        private bool notRemindAgain;
        public bool NotRemindAgain
        {
            get { return notRemindAgain; }
            set
            {
                notRemindAgain = value;
                RaisePropertyChanged(nameof(NotRemindAgain));
            }
        }

        #region command
        /// <summary>
        /// 打开会员界面命令
        /// </summary>
        public RelayCommand OpenVipViewCommand { get; private set; }

        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand CloseCommand { get; private set; }
        #endregion

        /// <summary>
        /// Set once by the subclass constructor. Both the report and the purchase view take their
        /// label from it through GetPurchaseSource.
        /// </summary>
        private CouponsMg.Coupons.ActivityEnum ActivityType;
        #region constructor
        public ActivityViewModelBase(ActivityEnum activityEnum)
        {
            // The activity must be stored before the report below, which reads it for its label;
            // one report is sent per instance constructed.
            this.ActivityType = activityEnum;
            // 上报活动统计
            CommonLibrary.Help.ZenveTorExtension.PromotionPageRepor(GetPurchaseSource(this.ActivityType));

            this.OpenVipViewCommand = new RelayCommand(this.OpenVipView);
            this.CloseCommand = new RelayCommand(this.Close);
        }
        #endregion
        #region private method
        /// <summary>
        /// 关闭弹窗
        /// </summary>
        protected virtual void Close()
        {
            this.TipNotRemindAgai();//选择不再提示
            // CloseAction is set by whoever shows the dialog; while it is null the close does
            // nothing visible.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.CloseAction?.Invoke();
            });
        }
        /// <summary>
        /// 选择不再提示
        /// </summary>
        protected abstract void TipNotRemindAgai();

        /// <summary>
        /// 打开会员界面 
        /// </summary>
        protected virtual void OpenVipView()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Close runs first, so the subclass flag is written and the dialog closed before
                // the purchase view opens; the nested Dispatcher.Invoke runs inline because this
                // lambda is already on the UI thread.
                this.Close();
                this.ShowPurchaseView();
            });
        }

        public void ShowPurchaseView(bool isShow = false)
        {
            // isShow is forwarded as the last argument; the base passes false and
            // BlindBoxAvtivityViewModel passes true.
            UserAccountHelper.DefaultAccount.ShowPurchaseView(GetPurchaseSource(this.ActivityType), false, "首页进入", "MainWindow", isShow);
        }
        #endregion

        #region 不同的活动配置
        private string GetPurchaseSource(CouponsMg.Coupons.ActivityEnum activityEnum)
        {
            switch (activityEnum)
            {
                case CouponsMg.Coupons.ActivityEnum.Ordinary:
                    return "普通活动";
                case CouponsMg.Coupons.ActivityEnum.Double11:
                    return "双十一活动";
                case CouponsMg.Coupons.ActivityEnum.Double12:
                    return "双十二活动";
                case CouponsMg.Coupons.ActivityEnum.AnniversaryCelebration:
                    return "支付宝订阅活动";
                case CouponsMg.Coupons.ActivityEnum.LY618_BlindBox:
                    return "联运618盲盒活动";
                case CouponsMg.Coupons.ActivityEnum.LY618_Ordinary:
                    return "联运618活动";
                // Activity kinds without a case, such as AlipaySubscription, fall here and get
                // this label.
                default:
                    return "未知";

            }
        }
        #endregion 
    }
}
