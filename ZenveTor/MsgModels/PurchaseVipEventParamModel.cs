/*
 * Extends the page-event parameters in two levels: AppLaunchEventParamModel adds launch counters
 * and user flags, and PurchaseVipEventParamModel adds upgrade details on top. The public fields
 * are written by Newtonsoft under their own names.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    /// <summary>
    /// 升级VIP
    /// </summary>
    public class PurchaseVipEventParamModel: AppLaunchEventParamModel
    {
        public int VipVisitTimes;             //用户升级前点击升级的次数
        public bool IsRenewal;
        /// <summary>
        /// PostClient.PostPublicEvent reads this flag to choose the success or the failure event
        /// name.
        /// </summary>
        public bool PaidSucc;
        public string VipSource;            //从哪里升级的
        public string PurchaseContent;
    }

    public class AppLaunchEventParamModel : PageEventParamModel
    {
        public int LaunchDays;
        public int LaunchTimes;
        public bool IsVip;
        public bool IsNewUser;
    }
}
