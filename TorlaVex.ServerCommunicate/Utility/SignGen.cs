/*
 * Signs a partner request. SignCore filters the sorted parameters and joins them into one string,
 * which is then signed with ServerCommunicateManager.EvritraKey.
 */
using System.Collections.Generic;

namespace TorlaVex.ServerCommunicate.Utility
{
    internal class SignGen
    {
        /// <summary>
        /// 联想渠道请求签名（RSA2）：去掉 sign 与空值，按键排序拼接 k=v&amp;，再以商户私钥签名
        /// </summary>
        public static string CreateRequestMySign(SortedDictionary<string, string> parameters)
        {
            string content = SignCore.CreateLinkString(SignCore.FilterPara(parameters));
            return SignCore.Sign(content, ServerCommunicateManager.EvritraKey);
        }
    }
}
