/*
 * Evritra reply holding a code, a message and data kept as a raw string.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel.EvritraChannel
{
    internal class LoginResponseJsonModel
    {
        [JsonProperty(PropertyName = "code")]
        public string code { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string data { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string message { get; set; }
    }
}
