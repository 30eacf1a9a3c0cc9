/*
 * Builds request signatures in two ways. The MD5 path runs FilterPara, then CreateLinkString, then
 * CreateSign: sorted parameters lose the sign entry and empty values, are joined as key=value
 * pairs, and the secret is appended before hashing. The RSA path converts a Base64 private key
 * into .NET XML form with BouncyCastle, then signs the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
namespace TorlaVex.ServerCommunicate.Utility
{
    internal class SignCore
    {

        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre)
            {
                // Drops the sign key in any letter case, and null or empty values. For example,
                // {a:1, Sign:x, b:""} yields {a:1}.
                if (temp.Key.ToLower() != "sign" && !string.IsNullOrEmpty(temp.Value))
                {
                    dicArray.Add(temp.Key, temp.Value);
                }
            }
            return dicArray;
        }

        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                // Only values are URI-escaped, not keys. For example, a="1 2", b="3" gives
                // a=1%202&b=3 once the trailing & is trimmed.
                prestr.Append(temp.Key + "=" + Uri.EscapeDataString(temp.Value) + "&");
            }
            return prestr.ToString().TrimEnd(new char[] { '&' });
        }





        public static string CreateSign(string prestr, string appSecret, string charset = "utf-8")
        {
            // The secret is appended straight onto prestr as secret=value; no separator is added
            // here.
            prestr = prestr + "secret=" + appSecret;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Gives the 16-byte digest as 32 uppercase hex characters, with BitConverter's
                // hyphens removed.
                return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(prestr))).Replace("-", "").ToUpper();
            }
        }


        public static string Sign(string contentForSign, string privateKey)
        {
            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            var pemContent = RSAPrivateKeyJava2DotNet(privateKey);
            rsa.FromXmlString(pemContent);
            var dataBytes = System.Text.Encoding.UTF8.GetBytes(contentForSign);
            // Signs with SHA-256 and PKCS#1 v1.5 padding; the signature is returned as Base64.
            var signatureBytes = rsa.SignData(dataBytes, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signatureBytes);
        }

        public static string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // FromBase64String throws FormatException on non-Base64 input, and the cast throws if
            // the key is not an RSA CRT private key. ToXmlString(true) keeps the private parts
            // that Sign needs.
            var rsaParameters = Org.BouncyCastle.Security.DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey)));
            return rsaParameters.ToXmlString(true);
        }

    }
}
