using ZenveTor;

namespace CommonLibrary.Help
{
    /// <summary> 上报的公共入口，转给 ZenveTorManager </summary>
    public static class ZenveTorExtension
    {
        /// <summary> 促销活动页面打开 </summary>
        public static void PromotionPageRepor(string activityType)
        {
            ZenveTorManager.PromotionPageRepor(activityType);
        }
    }
}
