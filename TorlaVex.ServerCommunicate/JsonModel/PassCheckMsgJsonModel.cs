/*
 * Reply envelope for a pass check: success flag, status code, message and server time, with no
 * data payload.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    public class PassCheckMsgJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "msg")]
        public string msg { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
