/*
 * Login-by-QR-code data: a client-side record of the scan state with the resulting user id, open
 * id and token, plus the JSON envelope in which the server returns those ids.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    public enum LoginQrcodeState
    {
        Unscan,
        Scanned,
        Expired,
    }

    public class WxOfficialQrcodeUserData
    {
        /// <summary>
        /// A new record starts as Unscan; nothing in these types advances the state.
        /// </summary>
        public LoginQrcodeState State { get; set; } = LoginQrcodeState.Unscan;
        
        public string UserId { get; set; }

        public string OpenId { get; set; }

        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Wire form of the ids and token; State has no JSON counterpart.
    /// </summary>
    public class WxOfficialQrcodeUserDataJsonModel
    {
        [JsonProperty(PropertyName = "userId")]
        public string userId { get; set; }

        [JsonProperty(PropertyName = "openId")]
        public string openId { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string accessToken { get; set; }
    }

    public class WxOfficialQrcodeStatusJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public WxOfficialQrcodeUserDataJsonModel data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
