/*
 * Describes a purchase event for JSON upload. Most fields carry snake_case keys, while
 * PurchaseContent and SerialNo use the capitalized keys given in their attributes. The purchase
 * details have public setters. TotalCount, Days, Purchased and IsVip have internal setters, so
 * only code inside this assembly can fill them.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class PurchaseEventParamModel: IEventParamModel
    {
        [JsonProperty("purchase_amount")]
        public int PurchaseAmount { get; set; }          // 购买商品价格

        [JsonProperty("purchase_length")]
        public string PurchaseLength { get; set; }           // 购买商品类型长度

        [JsonProperty("purchase_unit")]
        public string PurchaseUnit { get; set; }             // 购买商品单位

        /// <summary>
        /// A double, so a fractional rate such as 0.85 keeps its decimals in the JSON.
        /// </summary>
        [JsonProperty("purchase_discount")]
        public double PurchaseDiscount { get; set; }       // 折扣率

        [JsonProperty("purchase_times")]
        public int PurchaseTime { get; set; }              // 用户购买次数

        [JsonProperty("purchase_state")]
        public string PurchaseState { get; set; }               // 用户购买状态状态
     
        [JsonProperty("purchase_source")]
        public string PurchaseSource { get; set; }             // 购买可能场景

        [JsonProperty("purchase_mode")]
        public string PurchaseMode { get; set; }               // 购买支付

        [JsonProperty("purchase_type")]
        public string PurchaseType { get; set; }               // 购买类型

        [JsonProperty("purchase_order")]
        public string PurchaseOrder { get; set; }              // 购买订单号

        [JsonProperty("purchase_origin_order")]
        public string PurchaseOriginOrder { get; set; }        // 购买原订单号

        /// <summary>
        /// Both install and update times are stored as long numbers, not strings, so the receiver
        /// gets numeric values.
        /// </summary>
        [JsonProperty("install_time")]
        public long InstallTime { get; set; }                  // 安装时间
        [JsonProperty("last_update_time")]
        public long LastUpdateTime { get; set; }               //更新时间 (未删除数据，应归属下一次安装)

        /// <summary>
        /// 购买的商量详情
        /// </summary>
        [JsonProperty("Purchase_Content")]
        public string PurchaseContent { get; set; }

        /// <summary>
        /// 购买商品数量
        /// </summary>
        [JsonProperty("SerialNo")]
        public int SerialNo { get; set; }



        /// <summary>
        /// Unlike the purchase fields above, this and the members below can only be set inside the
        /// assembly.
        /// </summary>
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
        /// <summary>
        /// Has no JsonProperty attribute, so it is serialized under the key "Days".
        /// </summary>
        public long Days { get; internal set; }

        /// <summary>
        /// [购买前/后]
        /// </summary>
        public string Purchased { get; internal set; }
        /// <summary>
        /// A string here, while AppLaunchEventParamModel declares its IsVip as a bool.
        /// </summary>
        public string IsVip { get; internal set; }

        /// <summary>
        /// Nested type, referenced from outside as PurchaseEventParamModel.PurchaseCategory. The
        /// values are not ordered by length of period: one_week is 7 but one_month is 1, so compare
        /// members by name, not by number. unknow is 0, which makes it the default value of the
        /// enum.
        /// </summary>
        public enum PurchaseCategory
        {
            one_day = -1,
            one_week = 7,
            one_month = 1,
            three_month = 3,
            one_year = 12,
            permanent = 13,
            three_years = 36,
            unknow = 0
        }
    }
}
