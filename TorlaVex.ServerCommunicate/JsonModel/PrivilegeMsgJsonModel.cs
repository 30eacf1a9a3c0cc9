/*
 * Price-list reply: an envelope whose data is a list of purchasable functions. Each entry has a
 * purchase type, id, count, price, subject, discount and recommended value, mapped by JsonProperty
 * names equal to the C# names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    internal class PrivilegeBaseJsonModel
    {
        [JsonProperty(PropertyName = "purchasingType")]
        public string purchasingType { get; set; }

        [JsonProperty(PropertyName = "functionId")]
        public string functionId { get; set; }

        [JsonProperty(PropertyName = "buyCount")]
        public int buyCount { get; set; }

        /// <summary>
        /// price and discount are kept as doubles exactly as sent; these models do no rounding.
        /// </summary>
        [JsonProperty(PropertyName = "price")]
        public double price { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string subject { get; set; }

        [JsonProperty(PropertyName = "discount")]
        public double discount { get; set; }

        [JsonProperty(PropertyName = "recommended")]
        public string recommended { get; set; }
    }

    internal class PrivilegeMsgJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public List<PrivilegeBaseJsonModel> data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
