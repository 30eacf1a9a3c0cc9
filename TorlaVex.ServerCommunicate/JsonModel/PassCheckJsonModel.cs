/*
 * Builds the request bodies used to check whether a WeChat Pay or Alipay order has been paid. Each
 * builder returns an ExpandoObject with two members: signParams, which holds the payment gateway
 * query fields for the trade number, and verifyParams, which holds a fresh nonce, a Unix-seconds
 * timestamp, the signature from GetSign and the package name. GetSign hashes the nonce, the
 * timestamp and the salt from ServerCommunicateManager through GetMD5WithString. No state is kept
 * between calls.
 */
using System;
using System.Dynamic;
using System.Security.Cryptography;
using System.Text;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    /// <summary>
    /// 验证支付状态的模型
    /// </summary>
    public class PassCheckJsonModel
    {
        /// <summary>
        /// 微信支付结果验证JsonModel
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tradeNo"></param>
        /// <returns></returns>
        public static ExpandoObject GetWeChatPassCheckModel(string userId, string tradeNo)
        {
            // Both result members are themselves ExpandoObjects, so callers read their fields by
            // name.
            dynamic result = new ExpandoObject();
            dynamic model = new ExpandoObject();
            model.appid = ServerCommunicateManager.WeChatPay_APPID_Pay;
            model.mch_id = "YOUR_WECHAT_MCH_ID";
            // The "N" format gives 32 hex digits without hyphens; this nonce belongs to the WeChat
            // query only.
            model.nonce_str = Guid.NewGuid().ToString("N");
            model.out_trade_no = tradeNo;
            result.signParams = model as ExpandoObject;

            string timeStamp = GetTimeStamp();
            // A second nonce, independent of nonce_str; the same nonceStr and timeStamp go into
            // verifyParams and into GetSign, so the signature matches the fields sent beside it.
            string nonceStr = Guid.NewGuid().ToString("N");
            dynamic signSource = new ExpandoObject();
            signSource.noncestr = nonceStr;
            signSource.timestamp = timeStamp;
            signSource.sign = GetSign(nonceStr, timeStamp);
            signSource.packageName = ServerCommunicateManager.Camory_AUTH_PackageName;
            // In this builder verifyParams also carries the user id.
            signSource.userId = userId;
            result.verifyParams = signSource as ExpandoObject;
            return result;
        }

        /// <summary>
        /// 支付宝支付结果验证JsonModel
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tradeNo"></param>
        /// <returns></returns>
        public static ExpandoObject GetAlipayPassCheckModel(string userId, string tradeNo)
        {
            dynamic result = new ExpandoObject();
            dynamic model = new ExpandoObject();
            model.app_id = ServerCommunicateManager.ALILogin_WebURL_Arg_APPID;
            // This is local time as text, separate from the Unix-seconds timestamp placed in
            // verifyParams.
            model.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            model.method = "alipay.trade.query";
            model.sign_type = "RSA2";
            model.charset = "utf-8";
            model.version = "1.0";
            model.method = "alipay.trade.query";
            model.sign_type = "RSA2";

            // biz_content is a nested object holding the order number to query.
            dynamic bizContent = new ExpandoObject();
            bizContent.out_trade_no = tradeNo;
            model.biz_content = bizContent;
            result.signParams = model as ExpandoObject;
            string timeStamp = GetTimeStamp();
            string nonceStr = Guid.NewGuid().ToString("N");
            dynamic signSource = new ExpandoObject();
            signSource.noncestr = nonceStr;
            signSource.timestamp = timeStamp;
            signSource.sign = GetSign(nonceStr, timeStamp);
            signSource.packageName = ServerCommunicateManager.Camory_AUTH_PackageName;
            result.verifyParams = signSource as ExpandoObject;
            return result;
        }

        /// <summary>
        /// 拿到支付AuthPost使用的签名
        /// </summary>
        /// <param name="nonce_str"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string GetSign(string nonce_str, string timestamp)
        {
            // For example, nonce "ab" and timestamp "100" hash "noncestr=ab&timestamp=100&key="
            // followed by the salt, and the 32 lowercase hex digits are then uppercased.
            return GetMD5WithString("noncestr=" + nonce_str + "&timestamp=" + timestamp + "&key=" + ServerCommunicateManager.Camory_AUTH_Salt).ToUpper();
        }

        /// <summary>
        /// 进行MD5散列处理
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetMD5WithString(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            byte[] result = md5.ComputeHash(bytes);
            md5.Clear();
            string resultMd5 = string.Empty;
            for (int i = 0; i < result.Length; i++)
            {
                // Each byte becomes lowercase hex, and the pad keeps its leading zero (0x0A gives
                // "0a"), so 16 bytes give 32 characters.
                resultMd5 += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }

            // After the loop the string already has 32 characters, so this pad leaves it
            // unchanged.
            resultMd5 = resultMd5.PadLeft(32, '0');
            return resultMd5;
        }

        /// <summary>
        /// 生成时间戳字符串
        /// </summary>
        /// <returns></returns>
        public static string GetTimeStamp()
        {
            // Gives the seconds from 1970-01-01 00:00 to the local clock time, rounded by
            // Convert.ToInt64. For example, a time 1.5 days later gives "129600".
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
