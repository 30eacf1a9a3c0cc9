/*
 * Request and response shapes for the price-list and signing calls, with lowercase names that
 * mirror the JSON field names because Json.NET maps by property name.
 */
using System.Collections.Generic;

namespace EasyPay.JsonModel
{
    /// <summary> 以令牌请求的参数 </summary>
    public class CamoryJsonModel
    {
        /// <summary>
        /// The class's only field, carrying the login token.
        /// </summary>
        public string accessToken { get; set; }
    }

    /// <summary> 价格列表的结果（也用于只看 succ 的结果） </summary>
    public class CamoryWrapPrivilegeJsonModel
    {
        public bool succ { get; set; }

        public string msg { get; set; }

        public List<CamoryPrivilegeJsonModel> data { get; set; }
    }

    public class CamoryPrivilegeJsonModel
    {
        public string functionId { get; set; }

        public string purchasingType { get; set; }

        public int buyCount { get; set; }

        public double price { get; set; }

        public double discount { get; set; }

        public string subject { get; set; }

        /// <summary> 会员时长（月），见 ProductVipType </summary>
        public int vipType { get; set; }
    }

    /// <summary> 签约结果：data 为签约页面的地址 </summary>
    public class CamoryWrapSigningJsonModel
    {
        public bool succ { get; set; }

        public string msg { get; set; }

        public string data { get; set; }
    }
}
