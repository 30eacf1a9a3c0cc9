using TorlaVex.Common.Enums;

namespace TorlaVex.ServerCommunicate.CommonModel
{
    /// <summary>
    /// Prices are held twice: as numbers (OriginalPrice, Discount) and as display strings
    /// (FormatterPrice, FormatterDiscountPrice). Nothing here recomputes the strings when the
    /// numbers change.
    /// </summary>
    public class PrivilegeModel
    {
        /// <summary>
        /// 原价
        /// </summary>
        public double OriginalPrice { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string FormatterPrice { get; set; }

        /// <summary>
        /// 折后价格
        /// </summary>
        public string FormatterDiscountPrice { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public double Discount { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 服务器返回的FunctionId(折算本地值)
        /// </summary>
        public string FunctionId { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 会员类型（年/月，次，日）
        /// </summary>
        public PrivilegeCategory Category { get; set; }

        /// <summary>
        /// 购买方式
        /// </summary>
        public string PurchaseType { get; set; }
    }
}
