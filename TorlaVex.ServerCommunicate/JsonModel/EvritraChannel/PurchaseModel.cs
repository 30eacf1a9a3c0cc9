/*
 * Shapes for creating an Evritra purchase order. The request carries user, token, product, price
 * and install details; the reply wraps a trade number and trade URL in an envelope. Unlike the
 * other envelopes, succ, statusCode and time are strings here.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel.EvritraChannel
{
    internal class PurchaseOrderJsonModel
    {
        [JsonProperty(PropertyName = "tradeNo")]
        public string tradeNo { get; set; }

        [JsonProperty(PropertyName = "tradeUrl")]
        public string tradeUrl { get; set; }
    }

    internal class PurchaseRequestJsonModel
    {
        public string userId { get; set; }

        public string token { get; set; }

        public string packageName { get; set; }

        public string partnerOrder { get; set; }

        public string functionId { get; set; }

        public string productName { get; set; }

        public string productDesc { get; set; }

        public int vipLength { get; set; }

        public double price { get; set; }

        public string prices { get; set; }

        /// <summary>
        /// Unless the caller sets them, the request sends one unit, purchasingType "subscrible" and
        /// a fixed realm.
        /// </summary>
        public int count { get; set; } = 1;

        public string purchasingType { get; set; } = "subscrible";

        public string realm { get; set; } = "pcapp.lenovomm.com";

        public string installDate { get; set; }
        
        public string ver { get; set; }
    }

    internal class PurchaseResponseJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public string succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public string statusCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public PurchaseOrderJsonModel data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public string time { get; set; }
    }
}
