/*
 * Converts this module's price items into the partner cashier's item type, carrying over key,
 * title, prices, VIP length and category.
 */
using EasyPay.Model;

namespace EasyPay.Tool
{
    /// <summary> 价格项与合作方收银台商品的转换 </summary>
    public static class LyPayHelp
    {
        public static TorlaVex.Payment.Model.PrivilegeItem TransPrivilegeItem(PrivilegeItem item)
        {
            // Price is the original price when OriginalPrice parses above 0; otherwise it falls
            // back to the discounted price. For example, "30" gives 30 while 19.8 stays the
            // discount. A missing VIPType becomes 0.
            double.TryParse(item.OriginalPrice, out double originalPrice);
            return new TorlaVex.Payment.Model.PrivilegeItem
            {
                FunctionId = item.Key,
                Title = item.Title,
                Price = originalPrice > 0 ? originalPrice : item.DigitalPrice,
                DiscountPrice = item.DigitalPrice,
                VipType = item.VIPType ?? 0,
                Category = item.Category,
            };
        }

        /// <summary> 购买上报的会员类型 </summary>
        public static int PrivilegeItemTransLYItem(TorlaVex.Payment.Model.PrivilegeItem item) => item.VipType;
    }
}
