using TorlaVex.Common.Enums;

namespace TorlaVex.Payment.Model
{
    /// <summary> 合作方收银台购买的商品 </summary>
    public class PrivilegeItem
    {
        public string FunctionId { get; set; }

        public string Title { get; set; }

        /// <summary> 原价（元） </summary>
        public double Price { get; set; }

        /// <summary> 实付价（元） </summary>
        public double DiscountPrice { get; set; }

        /// <summary> 会员类型（合作方的 vipLength） </summary>
        public int VipType { get; set; }

        public PrivilegeCategory Category { get; set; }
    }
}
