/*
 * Holds the endpoint addresses and identifiers that the account, payment and activity code reads:
 * WeChat and Alipay sign-in page templates, the WeChat token exchange address, Alipay signing
 * endpoints, and the pay server's price, order, QR-code, user-info and cancellation APIs. Most
 * values are const, and C# copies a const into each assembly that uses it when that assembly is
 * compiled, so a changed value reaches callers only after they are rebuilt. The app ids, secret,
 * salt, package, channel and Evritra fields are static and writable instead, so other code can set
 * them before the requests that read them. Both sign-in templates take {0} for the app id and {1}
 * for the redirect address when formatted.
 */
namespace EasyPay
{
    /// <summary>
    /// 账户接入配置
    /// </summary>
    public class AccountConfig
    {
        /// <summary>
        /// 支付签名加签URL
        /// </summary>
        public const string AlipaySigningConfig_WebURL = @"http://files.vendor.example/PDFConverter-AlipaySigningConfig.json";
        #region wechat
        /// <summary>
        /// 获取微信登陆地址
        /// </summary>
        public const string WeChatLogin_WebURL = @"https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect";
        /// <summary>
        /// 微信登陆参数2：登陆成功返回页面的服务端地址
        /// </summary>
        public const string WeChatLogin_WebURL_Arg_Redirect = @"https://www.vendor.example";


        /// <summary>
        /// 微信登陆认证APPID
        /// </summary>
        public static string WeChatLogin_WebURL_Arg_APPID = @"";
        /// <summary>
        /// 微信登陆认证AUTH接口地址（最终接口地址：WeChatLogin_AUTHURL?scret=”秘钥”&code=”code”&grant_type=authorization_code）
        /// </summary>
        public const string WeChatLogin_AUTHURL = @"https://api.weixin.qq.com/sns/oauth2/access_token?grant_type=authorization_code";
        /// <summary>
        /// 微信登陆认证秘钥
        /// </summary>
        public static string WeChatLogin_AUTHURL_Arg_Secret = @"";
        /// <summary>
        /// 微信支付APPID
        /// </summary>
        public const string WeChatPay_APPID_Pay = "YOUR_WECHAT_PAY_APPID";
        /// <summary>
        /// 微信支付商户号
        /// </summary>
        public const string WeChatPay_MchID = "YOUR_WECHAT_PAY_MCHID";
        #endregion
        #region ali
        /// <summary>
        /// 阿里登陆无线客户端由于URL原因需要走中介：https://support.dingtalk.com/docs/doc.htm?spm=a219a.7386781.3.452.80ksI1&docType=1&treeId=287&articleId=103418&docId=103639
        /// </summary>
        public const string ALILogin_WebURL = @"https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_user&redirect_uri={1}";
        /// <summary>
        /// 阿里登陆认证APPID
        /// </summary>
        public static string ALILogin_WebURL_Arg_APPID = @"";
        /// <summary>
        /// 签名
        /// </summary>
        public const string AlipaySigning_Url = "http://pay.vendor.example/appPay/api/alipay/order/generateSignOfFirstPay";

        /// <summary>
        /// Second Alipay signing endpoint beside AlipaySigning_Url, on the same pay server; each
        /// address here repeats the full host, so moving the server means editing every string in
        /// this class.
        /// </summary>
        public const string AlipayDirectSigning_Url = "http://pay.vendor.example/appPay/api/alipay/order/pageSign";


        /// <summary>
        /// 阿里登陆回调页
        /// </summary>
        public const string ALILogin_WebURL_Arg_Redirect = @"https://pay.vendor.example/appPay/api/authorize/callback/alipay";
        #endregion

        #region ios
        //IOS
        public const string Lantanex_GetPrice_URL = @"https://pay.vendor.example/appPay/api/pay/price/getPrice";

        /// <summary>
        /// 联想容器中创建支付订单
        /// </summary>
        public static string CreatePaymentUrl = "https://pay.vendor.example/appPay/api/evritra/order/trade";
        /// <summary>
        /// 联想容器中获取联想ID
        /// </summary>
        public static string GetEvritraID = "https://pay.vendor.example/appPay/api/evritra/order/getEvritraId";


        /// <summary>
        /// 联想商户Id
        /// </summary>
        public static string EvritraMchId { get; set; } = "YOUR_EVRITRA_MCH_ID";
        #endregion

        #region 细分支付方式获取URL
        /// <summary>
        /// 第三方开通会员
        /// </summary>
        public const string Lantanex_GetUserInfo_URL = @"https://pay.vendor.example/appPay/api/user/info/threePartiesLogin";
        /// <summary>
        /// 根据订单号获取微信二维码地址
        /// </summary>
        public const string Lantanex_GetWeChatPayLink_URL = @"https://pay.vendor.example/appPay/api/weixin/order/getQrCode";
        /// <summary>
        /// 根据订单号获取支付宝二维码地址
        /// </summary>
        public const string Lantanex_GetALIPayddLink_URL = @"https://pay.vendor.example/appPay/api/alipay/order/getQrCode";
        /// <summary>
        /// 根据Token获取账户信息
        /// </summary>
        public const string Lantanex_GetUserInfo_By_Token_URL = @"https://pay.vendor.example/appPay/api/user/info/tokenLogin";

        /// <summary>
        /// Account cancellation endpoint, under the same user/info path as the token-login and
        /// third-party-login endpoints below and above it.
        /// </summary>
        public const string AccountCancellation_URL = @"https://pay.vendor.example/appPay/api/user/info/theCancellation";

        /// <summary>
        /// Endpoint that lists a user's orders; it sits under user/info, not under the per-channel
        /// order paths (weixin, alipay, evritra, joint360) used by the other order endpoints here.
        /// </summary>
        public const string GetOrderInfo_URL = @"https://pay.vendor.example/appPay/api/user/info/getUserOrders";

        /// <summary>
        /// 支付宝账户签约状态查询接口
        /// </summary>
        public const string SigningStatusQuery_URL = @"https://pay.vendor.example/appPay/api/alipay/order/querySingStatus";

        /// <summary>
        /// Order upload endpoint; it is the only address in this class on the joint360 order path.
        /// </summary>
        public const string UploadOrderUrl = @"https://pay.vendor.example/appPay/api/joint360/order/uploadOrder";
        #endregion

        #region 鉴权
        /// <summary>
        /// 调用鉴权
        /// </summary>
        public static string Lantanex_AUTH_PackageName = @"";
        /// <summary>
        /// 调用鉴权
        /// </summary>
        public static string Camory_AUTH_PackageVersionCode = @"";
        /// <summary>
        /// 调用鉴权
        /// </summary>
        public static string Lantanex_AUTH_Salt = @"";
        /// <summary>
        /// 调用鉴权
        /// </summary>
        public static string Lantanex_ChannelName = @"";
        #endregion
    }


}
