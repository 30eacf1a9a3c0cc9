/*
 * Signing parameters for a login QR code, and a pair type that keeps them together with the QR
 * code string.
 */
using Newtonsoft.Json;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    public class WxOfficialSignJsonModel
    {
        [JsonProperty(PropertyName = "noncestr")]
        public string noncestr { get; set; }

        /// <summary>
        /// timestamp is a long here, whereas the request models keep it as a string.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public long timestamp { get; set; }

        [JsonProperty(PropertyName = "sign")]
        public string sign { get; set; }

        [JsonProperty(PropertyName = "sceneStr")]
        public string sceneStr { get; set; }

        [JsonProperty(PropertyName = "packageName")]
        public string packageName { get; set; }
    }

    public class WxOfficialQrcodeData
    {
        public WxOfficialSignJsonModel SignData { get; set; }
        
        public string Qrcode { get; set; }
    }
}
