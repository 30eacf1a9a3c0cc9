/*
 * Builds signed request bodies for the server. Static factories create one model per call and fill
 * only the fields that call needs. Every instance signs itself in its constructor from a fresh
 * nonce, the current Unix time in seconds and a shared salt, hashed with MD5 and upper-cased. The
 * read-only properties fetch fixed values from ServerCommunicateManager on each read. The nested
 * Function and Head types shape the function list and the header object.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    internal class CommonJsonModel
    {
        /// <summary>
        /// One body serves both payment channels. Price goes to both total_fee and total_amount,
        /// Subject goes to both subject and body, and both app id fields are filled.
        /// </summary>
        public static CommonJsonModel GetPayQRCodeModel(string CamoryUserID, string Price, string Subject, int vipType)
        {
            return new CommonJsonModel()
            {
                appid = ServerCommunicateManager.WeChatPay_APPID_Pay,
                app_id = ServerCommunicateManager.ALILogin_WebURL_Arg_APPID,
                vipType = vipType,
                userId = CamoryUserID,
                total_fee = Price,
                subject = Subject,
                body = Subject,
                total_amount = Price,
                spbill_create_ip = "192.168.11.84",
            };
        }

        /// <summary>
        /// Gives the same content as GetUserTokenLoginModel: accessToken plus the signing fields.
        /// </summary>
        public static CommonJsonModel GetUseCountModel(string token)
        {
            return new CommonJsonModel() { accessToken = token };
        }

        /// <summary>
        /// Adds exactly one entry of the nested Function type (not CommonModel.Function), with
        /// buyCount "1" and purchasingType "times".
        /// </summary>
        public static CommonJsonModel GetPayQRCodeModelFunction(string functionId, string camoryUserID, string price, string subject, int viptype)
        {
            var payQrcode = GetPayQRCodeModel(camoryUserID, price, subject, viptype);
            payQrcode.functions = new Function[] { new Function
                    {
                        buyCount = "1",
                        price = price,
                        functionId = functionId,
                        purchasingType = "times"
                    }
                };
            return payQrcode;
        }

        public static CommonJsonModel GetPriceItemModel(string[] priceIds)
        {
            return new CommonJsonModel()
            {
                functionIds = priceIds
            };
        }

        public static CommonJsonModel GetUserTokenLoginModel(string token)
        {
            return new CommonJsonModel()
            {
                accessToken = token
            };
        }

        /// <summary>
        /// The four user-info factories differ only in the id field and the loginPlatform tag (LX,
        /// ALI, Device, WX). Only the ALI one uses aliUserId instead of openId.
        /// </summary>
        public static CommonJsonModel GetEvritraUserInfoModel(string evritraId)
        {
            return new CommonJsonModel()
            {
                openId = evritraId,
                loginPlatform = "LX"
            };
        }

        public static CommonJsonModel GetALIUserInfoModel(string aliUserID)
        {
            return new CommonJsonModel()
            {
                aliUserId = aliUserID,
                loginPlatform = "ALI"
            };
        }

        public static CommonJsonModel GetDeviceUserInfoModel(string deviceId)
        {
            return new CommonJsonModel()
            {
                openId = deviceId,
                loginPlatform = "Device"
            };
        }

        public static CommonJsonModel GetWechatUserInfoModel(string weChatUserID)
        {
            return new CommonJsonModel()
            {
                openId = weChatUserID,
                loginPlatform = "WX"
            };
        }

        #region Member

        public string[] functionIds { get; set; }

        public string userId { get; set; }

        public string app_id { get; set; }

        public string appid { get; set; }

        public string total_fee { get; set; }

        public string total_amount { get; set; }

        public string body { get; set; }

        public string spbill_create_ip { get; set; }

        public string subject { get; set; }

        public string attach { get; set; }

        public int vipType { get; set; }

        /// <summary>
        /// Fixed platform tag; it has no setter, so no factory can change it.
        /// </summary>
        public string platformType { get { return "windows"; } }

        public string aliUserId { get; set; }

        public string loginPlatform { get; set; }

        public string sign { get; set; }

        public Function[] functions { get; set; }

        public class Function
        {
            public string functionId { get; set; }

            public string buyCount { get; set; }

            public string price { get; set; }

            public string purchasingType { get; set; } = "times";
        }

        public string accessToken { get; set; }

        public string packageName
        {
            get { return ServerCommunicateManager.Camory_AUTH_PackageName; }
        }

        public string timestamp { get; set; }

        public string noncestr { get; set; }

        public string openId { get; set; }

        public class Head
        {
            public string versioncode { get; set; }

            public string packagename { get; set; }

            public string flavorName { get; set; }
        }

        #endregion

        /// <summary>
        /// Each read builds a new Head from the current ServerCommunicateManager values.
        /// </summary>
        public Head head
        {
            get
            {
                return new Head()
                {
                    packagename = ServerCommunicateManager.Camory_AUTH_PackageName,
                    flavorName = "windows",
                    versioncode = ServerCommunicateManager.VersionCode
                };
            }
        }

        /// <summary>
        /// noncestr and timestamp must be set before GetSign, which reads them. The factories'
        /// object initializers run after this constructor, so none of the fields they set is
        /// covered by sign.
        /// </summary>
        public CommonJsonModel()
        {
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }

        /// <summary>
        /// 计算签名
        /// </summary>
        /// <returns></returns>
        public string GetSign()
        {
            // Example: noncestr "abc" and timestamp "100" give the text
            // "noncestr=abc&timestamp=100&key=" followed by the salt. Its lowercase hex MD5 is
            // then upper-cased.
            string strCal = "noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + ServerCommunicateManager.Camory_AUTH_Salt;
            strCal = GetMD5WithString(strCal).ToUpper();
            return strCal;
        }

        /// <summary>
        /// MD5获得摘要
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetMD5WithString(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            byte[] result = Encoding.UTF8.GetBytes(source);
            byte[] output = md5.ComputeHash(result, 0, result.Length);
            md5.Clear();
            
            string strResult = string.Empty;
            for (int i = 0; i < output.Length; i++)
            {
                // Each of the 16 digest bytes becomes two hex digits; for example, 10 gives "a",
                // which is padded to "0a". The result is 32 lowercase characters.
                strResult += Convert.ToString(output[i], 16).PadLeft(2, '0');
            }
            strResult = strResult.PadLeft(32, '0');
            return strResult;
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fraction to the
            // nearest second instead of cutting it off.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public string GetNoncestr()
        {
            // A default-format Guid is 32 hex digits plus 4 hyphens. Removing the hyphens leaves
            // exactly 32 digits, all of which Substring keeps.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }
    }
}
