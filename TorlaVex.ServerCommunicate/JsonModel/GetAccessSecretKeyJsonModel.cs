using System.Security.Cryptography;
using System;
using System.Text;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    /// <summary>
    /// 生成签名
    ///
    /// noncestr  随机数，32位随机字符串 例如：9d9b9f9af9af9
    /// timestamp 时间，10位时间戳      例如：7895465169
    /// salt      认证值，程序中写死      例如：YOUR_SALT_HERE
    ///
    /// 明文：noncestr={}&amp;timestamp={}&amp;key={}
    ///
    /// 使用MD5计算签名后，转大写。密文
    /// </summary>
    public class GetAccessSecretKeyJsonModel
    {
        /// <summary>
        /// 生成合规的请求键值对
        /// </summary>
        /// <param name="ossKey">api调取方的oss文件key</param>
        /// <param name="packName">包名</param>
        /// <param name="salt">此key 客户端和服务器端须一致</param>
        /// <returns></returns>
        public static GetAccessSecretKeyJsonModel GetStandardModel(string ossKey, string packName, string salt)
        {
            return new GetAccessSecretKeyJsonModel(ossKey, packName, salt);
        }

        public GetAccessSecretKeyJsonModel(string ossKey, string packName, string salt)
        {
            packageName = packName;
            this.ossKey = ossKey;
            this.salt = salt;
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }
        /// <summary>
        /// 随机数
        /// </summary>
        public string noncestr { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 盐值
        /// </summary>
        [Newtonsoft.Json.JsonIgnore()]
        public string salt { get; set; }

        /// <summary>
        /// 包名
        /// </summary>
        public string packageName { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// ossKey
        /// </summary>
        public string ossKey { get; set; }

        /// <summary>
        /// 计算签名
        /// </summary>
        /// <returns></returns>
        public string GetSign()
        {
            var temp = "noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + salt;

            temp = GetMD5WithString(temp).ToUpper();
            return temp;
        }


        /// <summary>
        /// 获取随机字符串
        /// </summary>
        /// <returns></returns>
        public string GetNoncestr()
        {
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }
        /// <summary>
        /// MD5 加密
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetMD5WithString(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(source); // 将字符编码为一个字节序列
            byte[] MD5 = md5.ComputeHash(bytes, 0, bytes.Length);  // 计算字节数组的哈希值
            md5.Clear();//清空缓存
            string md5Str = string.Empty;

            for (int i = 0; i < MD5.Length; i++)
            {
                md5Str += Convert.ToString(MD5[i], 16).PadLeft(2, '0');  // 每个字节填充成 2位
            }

            md5Str = md5Str.PadLeft(32, '0');//向左扩展

            return md5Str;
        }
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
