/*
 * Reply envelope whose data is a single string rather than an object, sent along with the success
 * flag, status code and server time.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    public class WxOfficialTicketJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
