/*
 * Static entry point for reporting app events. ReportAppLaunch must run first: it initializes
 * BelviLixParamFactory with app and user details, posts a launch event and starts a background
 * heartbeat loop. Most other methods ask BelviLixParamFactory.Instance for a ZenveTorParamModel
 * and pass it to PostClient.Instance.Post. Several return quietly when IsInitialized is false or a
 * required name is empty, while others call Instance with no such check and so depend on a
 * successful ReportAppLaunch.
 */
using TorlaVex.Common.Enums;
using ZenveTor.MsgModels;
using ZenveTor.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ZenveTor
{
    public static class ZenveTorManager
    {
        /// <summary>
        /// 是否已初始化
        /// </summary>
        public static bool Inited { get; set; }

        /// <summary>
        /// 错误回调
        /// </summary>
        public static Action<Exception> ExceptionAction { get; set; }


        /// <summary>
        /// 上报App启动事件结构化数据
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <param name="channelName"></param>
        /// <param name="firstInstall"></param>
        /// <param name="lastUpdate"></param>
        /// <param name="isVip"></param>
        /// <param name="userAngle"></param>
        public static void ReportAppLaunch(string appName, string appVersion, DataServicesPlatform channelName, long firstInstall,
            long lastUpdate, bool isVip, Dictionary<string, object> userAngle)
        {
            // Any exception from initializing, the first post or starting the loop is swallowed,
            // and Inited then stays false because it is set only at the end.
            try
            {
                // Initialize must run before GetModelByLaunchEvent, because every later report
                // reads state from BelviLixParamFactory.Instance.
                BelviLixParamFactory.Initialize(appName, appVersion, channelName.ToString(), firstInstall, lastUpdate, isVip, userAngle);
                ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByLaunchEvent();
                PostClient.Instance.Post(model, false);

                //每日定时发送
                new Task(async () =>
                 {
                     // repTime is the UTC+8 date the current backoff belongs to. Each round posts
                     // a "Health" page event, then sleeps 1.1^exponent seconds with exponent
                     // starting at 2, so waits grow by about a tenth: 1210 ms, 1331 ms, 1464 ms
                     // and so on.
                     DateTime repTime = EnvironmentHelper.GetBeijingTimeNow.Date;
                     //心跳数据
                     float factor = 1.1f;
                     int exponent = 1;
                     while (true)
                     {
                         ReportTracking("Health");
                         // Truncating to int drops the fraction, e.g. 1.1^4 × 1000 = 1464.1
                         // becomes 1464.
                         int sleepTime = (int)(Math.Pow(factor, ++exponent) * 1000);

                         //确保直到第二天零点后才开始统计
                         DateTime nextTime = EnvironmentHelper.GetBeijingTimeNow.AddMilliseconds(sleepTime);
                         // If the planned wake-up falls on a later UTC+8 date, the wait is cut to
                         // end at the next midnight instead.
                         if (nextTime.Date > repTime)
                         {
                             TimeSpan stepTime = repTime.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow;
                             // Math.Abs keeps the delay non-negative when midnight has already
                             // passed between the two clock reads, since Task.Delay rejects
                             // negative values other than -1.
                             sleepTime = (int)Math.Abs(stepTime.TotalMilliseconds);
                         }

                         await Task.Delay(sleepTime);
                         // On the first wake in a new day the reference date moves forward and the
                         // exponent resets, so the short 1.2-second rhythm restarts after
                         // midnight.
                         if (EnvironmentHelper.GetBeijingTimeNow.Date > repTime)
                         {
                             repTime = EnvironmentHelper.GetBeijingTimeNow.Date;
                             exponent = 1;
                         }
                     }
                 }, TaskCreationOptions.LongRunning).Start();


                // Inited is not read here; the report methods gate on
                // BelviLixParamFactory.IsInitialized instead.
                Inited = true;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Sends a page-loaded event under the given name; the heartbeat loop calls it with
        /// "Health".
        /// </summary>
        public static void ReportTracking(string name)
        {
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByPageLoaded(name);
            PostClient.Instance.Post(model);
        }

        /// <summary>
        /// 自定义属性加载
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void ReportyCustomPropertyTracking(string name, string value)
        {
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByCustomNewProperty(name, value);
            PostClient.Instance.Post(model);
        }


        public static void ReportyParamesTracking(string name, string Purchased, string Source)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

        }


        public static void ReportEnterVip(string purchaseSource, bool IsVip, bool succ, string purchaseContent)
        {
            // Only null gets the default purchase-source label; an empty string is passed on as
            // is, and an empty purchaseContent then falls back to that source.
            if (purchaseSource == null)
            {
                purchaseSource = "直接购买";
            }
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            if (string.IsNullOrEmpty(purchaseContent))
            {
                purchaseContent = purchaseSource;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetVipBackPurchase(purchaseSource, IsVip, succ, purchaseContent);

            PostClient.Instance.Post(model);
        }

        public static void ReportLoginTrack(string ActionType, string Statue, string FailReason, string Source)
        {
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetLoginTrack(ActionType, Statue, FailReason, Source);
            PostClient.Instance.Post(model);
        }




        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent = "")
        {
            // As in ReportEnterVip, a null source gets the default label, but purchaseContent is
            // not defaulted here and reaches the factory as given, empty by default.
            if (purchaseSource == null)
            {
                purchaseSource = "直接购买";
            }

            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByPurchase(category, amount, unit, channel, orderNo, suc, purchaseSource, purchaseContent);
            PostClient.Instance.Post(model);
        }


        /// <summary>
        /// 特殊自定义事件跟踪
        /// </summary>
        public static void SpecialCustomEventTrack(string eventName, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            // An empty eventName posts nothing, just like an empty name above.
            if (!string.IsNullOrEmpty(eventName))
            {
                ZenveTorParamModel model = BelviLixParamFactory.Instance.GetSpecialCustomEventLoaded(eventName, name);
                PostClient.Instance.Post(model);
            }
        }



        /// <summary>
        /// 上报VIP访问记录事件

        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="actionType">用户操作行为</param>
        /// <param name="launchDays">app启动天</param>
        public static void TrackVipVisitEventReport(string eventName, string actionType, int launchDays, int launchTimes, bool isRenewal, bool paidSucc, bool isVip, string purchaseContent, string vipSource = "")
        {
            // Unlike most methods here this one does not check IsInitialized. Both null and empty
            // vipSource get the default label, and an empty purchaseContent copies the source.
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            if (string.IsNullOrEmpty(actionType))
            {
                return;
            }
            if (string.IsNullOrEmpty(vipSource))
            {
                vipSource = "直接购买";
            }
            if (string.IsNullOrEmpty(purchaseContent))
            {
                purchaseContent = vipSource;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByVipEventProperty(eventName, actionType, launchDays, launchTimes, isRenewal, paidSucc, isVip, vipSource, purchaseContent);
            PostClient.Instance.Post(model);
        }


        /// <summary>
        /// 通知服务器软件启动
        /// </summary>
        public static void TrackAppLaunchEventReport(string eventName, int launchDays, int launchTimes, bool isVip)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            // No IsInitialized check: this relies on ReportAppLaunch having already initialized
            // the factory.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByLaunchEventProperty(eventName, launchDays, launchTimes, isVip);
            PostClient.Instance.Post(model);
        }

        /// <summary>
        /// 自定义通用事件上报
        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="Location"></param>
        /// <param name="ActionType"></param>
        /// <param name="EventStatus"></param>
        /// <param name="FailReason"></param>
        public static void TrackCustomEventReport(string eventName, string Location, string ActionType, string EventStatus = "", string FailReason = "")
        {

            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            // Location and ActionType are forced to non-null text, but EventStatus and FailReason
            // go to the factory unchanged, so a caller's null reaches it.
            if (string.IsNullOrEmpty(Location))
            {
                Location = "";
            }
            if (string.IsNullOrEmpty(ActionType))
            {
                ActionType = "";
            }
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }

            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, Location, ActionType, EventStatus, FailReason);
            PostClient.Instance.Post(model);
        }




        /// <summary>
        /// 提供软件单独使用激活ID、激活时间、激活状态的数据上报接口。
        /// </summary>
        /// <param name="activationTime"></param>
        public static void ActivationReoprt(long activationTime)
        {
            // activationTime is passed through untouched, with no initialization check, so callers
            // must report launch first.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.ActivationReoprtProperty(activationTime);
            PostClient.Instance.Post(model);

        }


        /// <summary>
        /// 事物完成步骤埋点上报


        /// </summary>
        /// <param name="eventName">事件名</param>
        /// <param name="stepName">进行步骤名称</param>
        public static void TransCompletStepReoprt(string eventName, string stepName)
        {
            // Both names go straight to the factory, empty or not, and there is no initialization
            // check.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetTransCompletReoprtProperty(eventName, stepName);
            PostClient.Instance.Post(model);

        }

        /// <summary>
        /// 事物过程埋点上传
        /// </summary>


        /// <param name="eventName">事件名</param>
        /// <param name="funcName">操作函数名称</param>
        public static void GetTransCustomReoprtProperty(string eventName, string funcName)
        {
            // Like TransCompletStepReoprt, this posts whatever names it gets and relies on prior
            // initialization.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetTransCustomReoprtProperty(eventName, funcName);
            PostClient.Instance.Post(model);
        }





        /// <summary>
        /// 新用户意见收集轻量版使用数据上报
        /// </summary>
        /// <param name="func_name">功能名称</param>
        /// <param name="satisfiable">是否满意</param>
        public static void UserFeedbackCollectionForLightUseDataUpload(string func_name, string satisfiable = "无")
        {
            // Null, empty or whitespace-only answers become the default label, so the status field
            // is never blank.
            if (string.IsNullOrWhiteSpace(satisfiable))
            {
                satisfiable = "无";
            }
            var eventName = "新用户意见反馈";
            // Mapped onto the generic custom event: a fixed event name, a fixed location label,
            // func_name as the action type and satisfiable as the status.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, "关闭", func_name, satisfiable, "");
            PostClient.Instance.Post(model);
        }




        /// <summary>
        /// 软件异常上报
        /// </summary>
        /// <param name="exception"></param>
        public static void ReportException(Exception exception)
        {
            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByException(exception);
            PostClient.Instance.Post(model);
        }

        //促销活动页面
        public static void PromotionPageRepor(string activityType)
        {
            var eventName = "促销活动页面";
            // activityType fills the location slot and the action is a fixed label, with status
            // and failure reason empty; no initialization check is made.
            ZenveTorParamModel model = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, activityType, "打开", "", "");
            PostClient.Instance.Post(model);

        }
    }

}
