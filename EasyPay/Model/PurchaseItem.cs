/*
 * Display model for one purchasable package. Text fields hold prices as shown, and
 * OriginalPrivilegeItem keeps the source price entry. The two Digital properties convert
 * DisplayPrice and RealPrice to numbers through the GetDoubleFromString extension.
 */
using EasyPay.Utils;

namespace EasyPay.Model
{
    /// <summary> 购买界面显示的套餐 </summary>
    public class PurchaseItem
    {
        public string Key { get; set; }

        public string StoreID { get; set; }

        public string Name { get; set; }

        /// <summary> 价格文字 </summary>
        public string Price { get; set; }

        /// <summary> 实付价 </summary>
        public string RealPrice { get; set; }

        /// <summary> 显示的价格（可带货币符号） </summary>
        public string DisplayPrice { get; set; }

        public string OriginalPrice { get; set; }

        public string Discount { get; set; }

        public int? VIPType { get; set; }

        public bool IsRecommand { get; set; }

        public PrivilegeItem OriginalPrivilegeItem { get; set; }

        /// <summary>
        /// Recomputed from the text on every read, so it always follows the current DisplayPrice.
        /// </summary>
        public double DigitalDisplayPrice => DisplayPrice.GetDoubleFromString();

        public double DigitalRealPrice => RealPrice.GetDoubleFromString();
    }
}
