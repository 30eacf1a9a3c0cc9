using System;
using TorlaVex.ServerCommunicate.CommonModel;

namespace TorlaVex.Account.Model
{
    /// <summary> 已登录的账户 </summary>
    public class AccountInfo
    {
        /// <summary> Id 为 "0" 表示未登录 </summary>
        public string Id { get; set; } = "0";

        /// <summary> 登录方式：WX、ALI、Device 或 LX（合作方账户） </summary>
        public string LoginType { get; set; }

        /// <summary> 登录所用的标识（openId、支付宝 userId、设备号或合作方 Id） </summary>
        public string LoginId { get; set; }

        public string Token { get; set; }

        public bool IsVip { get; set; }

        public DateTime VipExpired { get; set; }

        public Function[] Functions { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        public string HeadImage { get; set; }

        /// <summary> 从服务器读取的时间 </summary>
        public DateTime CacheTime { get; set; }
    }
}
