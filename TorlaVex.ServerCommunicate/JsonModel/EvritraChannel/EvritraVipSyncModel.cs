/*
 * Two signed request bodies for the Evritra channel: a condition model carrying the token and
 * package name, and a fuller model that adds evritraId. Both sign themselves in their constructors
 * the same way CommonJsonModel does, over noncestr, timestamp and the shared salt, so changing the
 * signing rule means changing all three copies. Unlike CommonJsonModel, the nonce is a Guid in "N"
 * format and the timestamp comes from TimeHelper.DtDateTime2Unix applied to local DateTime.Now.
 */
using TorlaVex.ServerCommunicate.JsonModel.EvritraChannel;
using System;
using System.Text;

namespace TorlaVex.ServerCommunicate.JsonModel.EvritraChannel
{
    internal class EvritraVipSyncConditionModel
    {
        public EvritraVipSyncConditionModel(string packagename, string token)
        {
            this.noncestr = Guid.NewGuid().ToString("N");
            this.timestamp = Utility.TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
            this.accessToken = token;
            this.packageName = packagename;
            // sign must be assigned last, because GetSign reads the noncestr and timestamp set
            // above.
            this.sign = GetSign();
        }

        public string GetSign()
        {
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
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

            byte[] result = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] output = md5.ComputeHash(result, 0, result.Length);
            md5.Clear();
            
            string strResult = string.Empty;
            for (int i = 0; i < output.Length; i++)
            {
                // 16 digest bytes at two hex digits each give 32 characters, which GetSign then
                // upper-cases.
                strResult += Convert.ToString(output[i], 16).PadLeft(2, '0');
            }
            strResult = strResult.PadLeft(32, '0');
            return strResult;
        }

        public string noncestr { get; set; }

        public string timestamp { get; set; }

        public string sign { get; set; }

        public string accessToken { get; set; }

        public string packageName { get; set; }
    }

    internal class EvritraVipSyncModel
    {
        public EvritraVipSyncModel(string packagename, string token, string lenovoid)
        {
            // evritraId is sent but is not covered by the signature, which uses only noncestr,
            // timestamp and the salt.
            evritraId = lenovoid;
            this.noncestr = Guid.NewGuid().ToString("N");
            this.timestamp = Utility.TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
            this.accessToken = token;
            this.packageName = packagename;
            this.sign = GetSign();
        }

        public string GetSign()
        {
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
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

            byte[] result = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] output = md5.ComputeHash(result, 0, result.Length);
            md5.Clear();

            string strResult = string.Empty;
            for (int i = 0; i < output.Length; i++)
            {
                strResult += Convert.ToString(output[i], 16).PadLeft(2, '0');
            }
            strResult = strResult.PadLeft(32, '0');
            return strResult;
        }

        public string noncestr { get; set; }

        public string timestamp { get; set; }

        public string sign { get; set; }

        public string accessToken { get; set; }

        public string packageName { get; set; }

        public string evritraId { get; set; }
    }
}
