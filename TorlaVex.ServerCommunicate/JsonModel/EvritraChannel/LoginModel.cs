/*
 * Base fields for signed Evritra channel requests, plus a holder for the channel key.
 * LoginBaseJsonModel fills merchant id, app id, version, signature type, nonce and timestamp on
 * construction but leaves sign null. QRcodeModel turns it into a sorted map and signs that map.
 */
using TorlaVex.ServerCommunicate.JsonModel.EvritraChannel;
using System;

namespace TorlaVex.ServerCommunicate.JsonModel.EvritraChannel
{
    internal class LoginBaseJsonModel
    {
        public LoginBaseJsonModel()
        {
            mchId = ServerCommunicateManager.MchId;
            appId = ServerCommunicateManager.AppId;
            signType = "RSA2";
            version = "1.0";
            nonce = Guid.NewGuid().ToString("N");
            timestamp = Utility.TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
        }

        public string mchId { get; set; }

        public string appId { get; set; }

        public string nonce { get; set; }

        public string timestamp { get; set; }

        public string version { get; set; }

        public string sign { get; set; }

        public string signType { get; set; }
    }

    internal class LoginMsgJsonModel
    {
        public LoginMsgJsonModel()
        {
            mchId = ServerCommunicateManager.MchId;
            appid = ServerCommunicateManager.AppId;
            // The channel key from ServerCommunicateManager travels in the body itself.
            key = ServerCommunicateManager.EvritraKey;
        }
        
        public string mchId { get; set; }

        public string appid { get; set; }

        public string key { get; set; }
    }
}
