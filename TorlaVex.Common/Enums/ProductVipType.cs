/*
 * Duration codes kept as int constants so they compare directly with a price item's VIPType.
 * OneWeek, ForeverVIP and ForeverEnterprise are codes rather than month counts.
 */
namespace TorlaVex.Common.Enums
{
    /// <summary>
    /// 会员时长：价格项 VIPType 的取值（月数；永久为 13），与上报的购买类型一致
    /// </summary>
    public static class ProductVipType
    {
        public const int Month = 1;
        public const int Quarter = 3;
        public const int HalfYear = 6;
        public const int OneWeek = 7;
        public const int Year = 12;
        public const int ForeverVIP = 13;
        public const int ForeverEnterprise = 14;
        public const int TwoYear = 24;
    }
}
