using System;

namespace EasyPay.Model
{
    /// <summary> 价格项（会员套餐） </summary>
    public class PrivilegeItem : IComparable<PrivilegeItem>
    {
        /// <summary> 服务器的 functionId（商店的商品 Id） </summary>
        public string Key { get; set; }

        public string Title { get; set; }

        /// <summary> 显示的价格 </summary>
        public string Price { get; set; }

        /// <summary> 原价 </summary>
        public string OriginalPrice { get; set; }

        public string Unit { get; set; }

        /// <summary> 实付价（元） </summary>
        public double DigitalPrice { get; set; }

        /// <summary> 会员时长（月），见 ProductVipType </summary>
        public int? VIPType { get; set; }

        /// <summary> 会员类型 </summary>
        public TorlaVex.Common.Enums.PrivilegeCategory Category { get; set; }

        /// <summary> 按实付价排序 </summary>
        public int CompareTo(PrivilegeItem other) => other == null ? 1 : DigitalPrice.CompareTo(other.DigitalPrice);
    }
}
