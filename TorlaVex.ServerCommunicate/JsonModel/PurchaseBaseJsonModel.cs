/*
 * Reply to a payment order request: an envelope around one data object. That object carries trade
 * ids, trade type, a prepay id and the QR code text in either code_url or qr_code.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    internal class PurchaseBaseJsonModel
    {
        [JsonProperty(PropertyName = "outTradeId")]
        public string outTradeId { get; set; }

        [JsonProperty(PropertyName = "out_trade_no")]
        public string out_trade_no { get; set; }

        /// <summary>
        /// code_url and qr_code are separate fields, and a reply may fill either.
        /// </summary>
        [JsonProperty(PropertyName = "code_url")]
        public string code_url { get; set; }

        [JsonProperty(PropertyName = "qr_code")]
        public string qr_code { get; set; }

        [JsonProperty(PropertyName = "trade_type")]
        public string trade_type { get; set; }

        [JsonProperty(PropertyName = "prepay_id")]
        public string prepay_id { get; set; }
    }

    internal class PurchaseMsgJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public PurchaseBaseJsonModel data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
