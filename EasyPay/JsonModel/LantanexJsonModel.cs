/*
 * Builds the common request body for the application server. Every instance gets a platform type,
 * package name, Unix-seconds timestamp, random nonce and a head block, and the constructor signs
 * the nonce and timestamp with the configured salt. Static factories then set the fields for each
 * login kind, price queries and payment orders through object initializers. The remaining classes
 * mirror the server's login and order responses.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// 应用服务器请求的公共参数：sign = MD5("noncestr=..&amp;timestamp=..&amp;key=" + 盐) 大写
    /// </summary>
    public class LantanexJsonModel
    {
        public string loginPlatform { get; set; }

        public string openId { get; set; }

        public string aliUserId { get; set; }

        public string userId { get; set; }

        public string accessToken { get; set; }

        public string[] functionIds { get; set; }

        public string appid { get; set; }

        public string total_fee { get; set; }

        public string total_amount { get; set; }

        public string subject { get; set; }

        public string body { get; set; }

        public int vipType { get; set; }

        public string platformType { get; set; } = "windows";

        public string packageName { get; set; } = AccountConfig.Lantanex_AUTH_PackageName;

        /// <summary>
        /// Seconds since the Unix epoch, as a decimal string.
        /// </summary>
        public string timestamp { get; set; } = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();

        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so each instance carries a fresh nonce.
        /// </summary>
        public string noncestr { get; set; } = Guid.NewGuid().ToString("N");

        public string sign { get; set; }

        /// <summary>
        /// Nested header filled from AccountConfig and constants when the object is created.
        /// </summary>
        public Head head { get; set; } = new Head();

        public class Head
        {
            public string versioncode { get; set; } = AccountConfig.Camory_AUTH_PackageVersionCode;

            public string packagename { get; set; } = AccountConfig.Lantanex_AUTH_PackageName;

            public string flavorName { get; set; } = "windows";
        }

        /// <summary>
        /// Property initializers run before this body, so sign covers the values just generated;
        /// assigning noncestr or timestamp afterwards leaves sign describing the old ones.
        /// </summary>
        public LantanexJsonModel()
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes("noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + AccountConfig.Lantanex_AUTH_Salt));
                // MD5 yields 16 bytes, which BitConverter writes as "AB-01-..."; dropping the
                // dashes and uppercasing leaves 32 uppercase hex characters.
                sign = BitConverter.ToString(hash).Replace("-", "").ToUpperInvariant();
            }
        }

        /// <summary>
        /// Object initializers in these factories run after the constructor, so sign is already
        /// computed and unaffected by the fields they set.
        /// </summary>
        public static LantanexJsonModel GetDeviceIDUserInfoModel(string deviceId) => new LantanexJsonModel { openId = deviceId, loginPlatform = "Device" };

        public static LantanexJsonModel GetWechatUserInfoModel(string openId) => new LantanexJsonModel { openId = openId, loginPlatform = "WX" };

        public static LantanexJsonModel GetAliUserInfoModel(string aliUserId) => new LantanexJsonModel { aliUserId = aliUserId, loginPlatform = "ALI" };

        public static LantanexJsonModel GetEvritraUserInfoModel(string evritraId) => new LantanexJsonModel { openId = evritraId, loginPlatform = "LX" };

        /// <summary>
        /// Only functionIds is set; login and user fields stay null.
        /// </summary>
        public static LantanexJsonModel GetPriceModel(string[] functionIds) => new LantanexJsonModel { functionIds = functionIds };

        /// <summary> 微信、支付宝下单；价格单位为元 </summary>
        public static LantanexJsonModel GetPayQRCodeModel(string userId, string price, string subject, int vipType) => new LantanexJsonModel
        {
            appid = AccountConfig.WeChatPay_APPID_Pay,
            userId = userId,
            total_fee = price,
            total_amount = price,
            subject = subject,
            body = subject,
            vipType = vipType,
        };
    }

    /// <summary> 登录结果 </summary>
    public class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }

        public string msg { get; set; }

        public LantanexUserInfoJsonModel data { get; set; }
    }

    public class LantanexUserInfoJsonModel
    {
        public string userId { get; set; }

        public bool isR { get; set; }

        public string timeExpire { get; set; }

        public string accessToken { get; set; }
    }

    /// <summary> 下单结果：微信为 code_url/outTradeId，支付宝为 qr_code/out_trade_no，合作方为 tradeUrl/tradeNo </summary>
    public class LantanexWrapPurchaseJsonModel
    {
        public bool succ { get; set; }

        public string msg { get; set; }

        public LantanexPurchaseJsonModel data { get; set; }
    }

    public class LantanexPurchaseJsonModel
    {
        public string code_url { get; set; }

        public string qr_code { get; set; }

        public string outTradeId { get; set; }

        public string out_trade_no { get; set; }

        public string tradeUrl { get; set; }

        public string tradeNo { get; set; }
    }
}
