/*
 * Decides whether a non-VIP user sees promotional activity dialogs and which ones.
 * PopUpEventNotificationsShow is the entry point: it returns unless nobody is signed in or the
 * user is not VIP, and goes on only for role "b" of the limited-time permanent VIP test.
 * PromotionPopupShow then downloads the coupon XML into the shared CouponsConfig, may show the
 * Double11/Double12 or anniversary dialogs, and in Evritra LY mode recomputes the 618 group flags
 * before choosing the blind-box or ordinary 618 dialog. ShowActivitiesView looks entries up in
 * CouponsConfig, so that property must be filled before a direct call, or no dialog appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using EasyPay.Enums;
using EasyPay.Utils;

using GlobalConfig;

using System.Windows;
using HandyControl.Controls;
using HandyControl.Tools.Extension;

using CouponsMg.Coupons;

namespace EasyPay
{
    /// <summary>
    /// 接口
    /// </summary>
    public interface IActivityPopView
    {
        /// <summary>
        /// 折扣券文件
        /// </summary>
        string GetCouponConfigFileUrl { get; }

        /// <summary>
        /// 打开的窗口
        /// </summary>
        string DiaLogToken { get; }

        /// <summary>
        /// 是否弹出窗口
        /// </summary>
        bool IsPopView { get; }

        /// <summary>
        /// 更多优惠购买方式
        /// </summary>
        bool IsMoreSpecialOfferPurchase { get; }
    }

    /// <summary>
    /// 活动帮助
    /// </summary>
    public static class ActivityHelp
    {
        /// <summary>
        /// 七牛云达达取件折扣券信息
        /// </summary>
        public const string QiNiuYun_Coupon_EvritraIntermodal_V5_0 = "http://files.vendor.example/PDFConvert-Coupon-EvritraIntermodal_V5_0.xml";

        /// <summary>
        /// 七牛云达达取件折扣券信息
        /// </summary>
        public const string QiNiuYun_Coupon_Other = "http://files.vendor.example/PDFConvert-Coupon-Other.xml";

        /// <summary>
        /// 企业版 优惠券-企业会员
        /// </summary>
        public const string QiNiuYun_EnterpriseVip_Coupon = @"http://files.vendor.example/PDFConvert-EnterpriseVip-Coupon_V5_0.xml";


        /// <summary>
        /// 优惠券AB测试活动组：A
        /// </summary>
        public static bool Is618ActivityGroupA = false;
        /// <summary>
        /// 阈值金额
        /// </summary>
        public static double GroupA618_ThresholdAmount = 0;

        /// <summary>
        /// 优惠券AB测试活动组：B
        /// </summary>
        public static bool Is618ActivityGroupB = false;

        /// <summary>
        /// 优惠券AB测试活动组：C
        /// </summary>
        public static bool Is618ActivityGroupC = false;

        /// <summary>
        /// 优惠券AB测试活动组：D
        /// </summary>
        public static bool Is618ActivityGroupD = false;

        //是否显示优惠券
        private static bool IsShowActivity
        {
            get
            {
                // True when nobody is signed in or the signed-in user is not VIP, so a VIP user
                // never gets popups through PopUpEventNotificationsShow; ShowActivitiesView called
                // directly does not check this.
                return UserAccountHelper.DefaultAccount.User == null || !UserAccountHelper.DefaultAccount.User.IsVIP;
            }
        }

        /// <summary>
        /// Takes the LY618_Ordinary coupon entry whose ABTestRole equals the user's 618 test role
        /// and turns on at most one of the four group flags. With no config or no matching entry
        /// all four are cleared; when the entry exists but now lies outside its pick-up window, the
        /// flags and threshold keep their previous values. Example: role "c" inside the window
        /// copies the entry's threshold and leaves only Is618ActivityGroupC true.
        /// </summary>
        private static void Set618ActivityGroup(CouponsConfig couponsConfig)
        {
            //获取测试组配置
            var couponsBaseModel = couponsConfig?.CouponsModels
                .Where(x => x.ActivityType == ActivityEnum.LY618_Ordinary && x.ABTestRole.Equals(UserAccountHelper.ABLY618ActivityTestRole)).FirstOrDefault();

            if (couponsBaseModel == null)
            {
                Is618ActivityGroupA = false;
                Is618ActivityGroupB = false;
                Is618ActivityGroupC = false;
                Is618ActivityGroupD = false;
                return;
            }

            //领取时间
            if (DateTime.Now >= couponsBaseModel?.AvaliablePickUpStartTime && DateTime.Now <= couponsBaseModel?.AvaliablePickUpEndTime)
            {
                // The threshold is copied for every role inside the window, not only for "a", and
                // also when the role matches none of the four letters.
                GroupA618_ThresholdAmount = couponsBaseModel.ThresholdAmount;
                Is618ActivityGroupA = false;
                Is618ActivityGroupB = false;
                Is618ActivityGroupC = false;
                Is618ActivityGroupD = false;

                // string.Equals is ordinal and case-sensitive, so a role of "A" matches no branch
                // and all four flags stay false.
                if (UserAccountHelper.ABLY618ActivityTestRole.Equals("a"))
                {
                    Is618ActivityGroupA = true;
                }
                else if (UserAccountHelper.ABLY618ActivityTestRole.Equals("b"))
                {
                    Is618ActivityGroupB = true;
                }
                else if (UserAccountHelper.ABLY618ActivityTestRole.Equals("c"))
                {
                    Is618ActivityGroupC = true;
                }
                else if (UserAccountHelper.ABLY618ActivityTestRole.Equals("d"))
                {
                    Is618ActivityGroupD = true;
                }
            }
        }


        //是否弹窗
        public static void PopUpEventNotificationsShow()
        {
            //如果已经购买
            if (!IsShowActivity)
                return;

            // Only role "b" goes on; "a", any other value or null shows nothing. Putting the
            // literal first means a null role just fails the check instead of throwing.
            if ("b".Equals(UserAccountHelper.ABIsLimitedTimeBuyPermanentVip))
            {
                PromotionPopupShow();
            }

        }


        /// <summary>
        /// Last coupon configuration read; PromotionPopupShow replaces it on every run, with null
        /// when the download is blank or the XML cannot be parsed, and ShowActivitiesView searches
        /// it for the entry that gates each dialog.
        /// </summary>
        public static CouponsConfig CouponsConfig { get; set; }

        //联想容器促销
        private static void PromotionPopupShow()
        {
            // Fetched before any branch so the Double11/anniversary checks and the 618 checks
            // below all use the same fresh copy.
            CouponsConfig = GetCouponConfig();

            //双十一AB测试组,官网
            if (UserAccountHelper.DoubleElevenRole.Equals("a"))
            {
                // Within double-eleven role "a", the dialogs also need the put platform or Evritra
                // LY mode, and the user must not have set the VIP tip's do-not-remind option.
                if (UserAccountHelper.IsPutPlatform || UserAccountHelper.IsEvritraLYMode)
                {
                    if (!GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.VipTipNotRemindAgain)
                    {

                        // Anniversary role "a" asks for both the Double11 and the Double12 dialog;
                        // each one checks its own pick-up window, so both appear if both windows
                        // are open at once.
                        if (UserAccountHelper.AnniversaryRole.Equals("a"))
                        {
                            //双十一
                            ShowActivitiesView(ActivityEnum.Double11);

                            //双十二
                            ShowActivitiesView(ActivityEnum.Double12);
                        }
                        else
                        {
                            //周年庆
                            ShowActivitiesView(ActivityEnum.AnniversaryCelebration);
                        }
                    }

                }
            }

            //联想容器才显示618活动
            if (UserAccountHelper.IsEvritraLYMode)
            {
                // The flags are recomputed from the freshly downloaded config before they are
                // read; group D gets no 618 dialog at all.
                Set618ActivityGroup(CouponsConfig);

                if (Is618ActivityGroupD)
                {
                    return;
                }

                // Blind-box role "b" is offered only the blind-box dialog: a user who dismissed it
                // for good sees neither it nor the ordinary 618 dialog. Every other role gets the
                // ordinary 618 dialog unless its own do-not-remind flag is set.
                if (UserAccountHelper.ABBlindBoxActivityTestRole.Equals("b"))
                {
                    if (!GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618BlindBox_NotRemindAgain)
                    {
                        ShowActivitiesView(ActivityEnum.LY618_BlindBox);
                        return;
                    }
                }
                else
                {
                    if (!GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618VIPActivities_NotRemindAgain)
                    {
                        ShowActivitiesView(ActivityEnum.LY618_Ordinary);
                    }
                }

            }
        }



        //打开活动页
        /// <summary>
        /// 显示活动弹窗
        /// </summary>
        /// <param name="activityType"></param>
        /// <param name="dialogToken"></param>
        public static void ShowActivitiesView(ActivityEnum activityType, string dialogToken = "MainWindow")
        {
            // Null until an entry is found; a null entry makes the window check below false, so
            // nothing is shown.
            CouponsBaseModel couponsBaseModel = null;

            // Most types match on ActivityType alone. LY618Activity_RedRain and LY618_Ordinary
            // both take the LY618_Ordinary entry for the user's 618 role, so the red-rain type is
            // gated by that entry's window.
            switch (activityType)
            {
                case ActivityEnum.Ordinary:
                case ActivityEnum.Double11:
                case ActivityEnum.Double12:
                case ActivityEnum.AlipaySubscription:
                case ActivityEnum.AnniversaryCelebration:
                    couponsBaseModel = CouponsConfig?.CouponsModels.Where(x => x.ActivityType == activityType).FirstOrDefault();
                    break;
                case ActivityEnum.LY618Activity_RedRain:
                case ActivityEnum.LY618_Ordinary:
                    couponsBaseModel = CouponsConfig?.CouponsModels.Where(x => x.ActivityType == ActivityEnum.LY618_Ordinary && x.ABTestRole.Equals(UserAccountHelper.ABLY618ActivityTestRole)).FirstOrDefault();
                    break;
                default:
                    couponsBaseModel = CouponsConfig?.CouponsModels.Where(x => x.ActivityType == activityType).FirstOrDefault();
                    break;
            }

            //领取时间
            if (DateTime.Now >= couponsBaseModel?.AvaliablePickUpStartTime && DateTime.Now <= couponsBaseModel?.AvaliablePickUpEndTime)
            {
                // Reached only with an entry whose pick-up window contains now; a null entry or
                // null CouponsConfig makes the lifted DateTime comparisons false. Creating the
                // dialog through the application dispatcher puts it on the UI thread whatever
                // thread calls this method, and since the result task is discarded, Invoke returns
                // once the dialog is shown.
                Application.Current.Dispatcher.Invoke(() => {
                    // Ordinary, AnniversaryCelebration, Double11 and Double12 open the same window
                    // with the entry's pick-up end time and the type. LY618Activity_RedRain and
                    // any type without a case here pass the window check but show nothing.
                    switch (activityType)
                    {
                        //双十一
                        case ActivityEnum.Ordinary:
                        case ActivityEnum.AnniversaryCelebration:
                            Dialog.Show(new Views.Double11ActivitiesWindow(couponsBaseModel.AvaliablePickUpEndTime, activityType), dialogToken).GetResultAsync<bool>();
                            break;
                        case ActivityEnum.Double11:
                            Dialog.Show(new Views.Double11ActivitiesWindow(couponsBaseModel.AvaliablePickUpEndTime, activityType), dialogToken).GetResultAsync<bool>();
                            break;
                        case ActivityEnum.Double12:
                            Dialog.Show(new Views.Double11ActivitiesWindow(couponsBaseModel.AvaliablePickUpEndTime, activityType), dialogToken).GetResultAsync<bool>();
                            break;
                        //支付宝签约
                        case ActivityEnum.AlipaySubscription:
                            Dialog.Show(new View.Activity.AlipaySubscriptionActivityUserControl(), dialogToken).GetResultAsync<bool>();
                            break;
                        //盲盒活动
                        case ActivityEnum.LY618_BlindBox:
                            Dialog.Show(new View.Activity.BlindBoxAvtivityUserControl(), dialogToken).GetResultAsync<bool>();
                            break;
                        //普通AB618活动
                        case ActivityEnum.LY618_Ordinary:
                            // This is the only dialog given the coupon entry itself, the same
                            // role-matched entry whose window was just checked.
                            Dialog.Show(new View.Activity.LY618ActivityUserControl(couponsBaseModel), dialogToken).GetResultAsync<bool>();
                            break;
                    }
                });

            }

        }



        /// <summary>
        /// 获取在线优惠券文件
        /// </summary>
        /// <returns></returns>
        private static CouponsConfig GetCouponConfig()
        {
            // Always reads the EvritraIntermodal_V5_0 coupon address, whatever mode the app is in.
            string strResult = EasyPay.Utils.HttpHelp.GetHtmlContent(ActivityHelp.QiNiuYun_Coupon_EvritraIntermodal_V5_0);

            CouponsConfig couponsConfig;

            if (!string.IsNullOrWhiteSpace(strResult))
            {
                // The downloaded string is turned into UTF-8 bytes so XmlSerializer can read it
                // from a stream.
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strResult)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CouponsConfig));

                    try
                    {
                        couponsConfig = (CouponsConfig)xmlSerializer.Deserialize(stream);
                    }
                    catch (InvalidOperationException)
                    {
                        // A truncated file or an error page is read as no coupon file.
                        return null;
                    }
                }
            }
            else
            {
                // An empty or whitespace-only download also gives null, which callers treat as
                // there being no active activity.
                return null;
            }

            return couponsConfig;
        }
    }
}
