/*
 * Wraps the client's HTTP calls to an app server for account lookup, pricing, payment QR codes,
 * usage counting and order upload, plus calls into a native Evritra cashier SDK and a WeChat
 * official-account login QR flow. The constructor writes credentials into static fields, so the
 * most recently constructed instance's values apply to all instances and to the static methods.
 * SetPublishStatus flips a static flag that the paired URL properties read to choose release or
 * debug endpoints. Most instance methods share one RestClient, post a JSON model built by
 * CommonJsonModel or a similar helper, check the reply with IsResponseOK, and map the data onto
 * AccountModel, QRcodeModel or PrivilegeModel, returning null on failure. Evritra QR orders are
 * cached for ten minutes per account, function and category, and GetEvritraAccountByToken stores
 * the resolved id in EvritraID, which ReduceUseCount later reports as the login id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorlaVex.ServerCommunicate.CommonModel;
using TorlaVex.ServerCommunicate.JsonModel;
using TorlaVex.ServerCommunicate.JsonModel.EvritraChannel;
using TorlaVex.ServerCommunicate.Utility;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using TorlaVex.Common.Enums;

namespace TorlaVex.ServerCommunicate
{
    public class ServerCommunicateManager
    {
        #region "URL"

        #region "微信支付AppId"
        internal static string WeChatPay_APPID_Pay = "YOUR_WECHAT_APP_ID";
        #endregion

        #region "支付宝登录获取Code的URL及参数"

        /// <summary>
        /// Set from the constructor's alipayAppId argument; because it is static, each new instance
        /// overwrites it for every other instance.
        /// </summary>
        internal static string ALILogin_WebURL_Arg_APPID = "";
        #endregion

        #region "API鉴权参数"
        /// <summary>
        /// Filled by the constructor from appPackageName; the same value is sent as packageName in
        /// each Evritra purchase request and in the order record made before the cashier opens.
        /// </summary>
        internal static string Camory_AUTH_PackageName = "";
        internal static string Camory_AUTH_Salt = "";
        #endregion

        #region "联想API"
        /// <summary>
        /// Token-exchange endpoint used by GetEvritraAccountByToken. Unlike the app-server URLs
        /// below, it does not switch with IsRelease.
        /// </summary>
        internal static string EvritraIDUri = "https://cloud-rest.lenovomm.com/cloud-intermodal-core/api/v1/oauth/token";
        #endregion

        #region "模式，Release 还是 Debug"

        #region "Debug"
        /// <summary>
        /// Debug endpoints; each has a Release_ twin below, and the properties after them choose
        /// one by IsRelease, so a path changed here without its twin changes only one mode.
        /// </summary>
        internal const string Debug_CreatePaymentUrl = "https://testpay.appservice.example/appPay/api/evritra/order/trade";
        internal const string Debug_CreatePaymentUrl2 = "https://testpay.appservice.example/appPay/api/evritra/order/uploadOrder";
        internal const string Debug_PayCallbackUrl2 = "https://testpay.appservice.example/appPay/api/evritra/order/payCallback";

        internal const string Debug_Lantanex_GetWeChatPayLink_URL = "https://testpay.appservice.example/appPay/api/weixin/order/getQrCode";
        internal const string Debug_Lantanex_GetALIPayddLink_URL = "https://testpay.appservice.example/appPay/api/alipay/order/getQrCode";
        internal const string Debug_Lantanex_GetUserInfo_URL = "https://testpay.appservice.example/appPay/api/user/info/threePartiesLogin";
        internal const string Debug_Lantanex_GetPrice_URL = "https://testpay.appservice.example/appPay/api/pay/price/getPrice";
        internal const string Debug_Lantanex_GetWeChatPassCheck_URL = "https://testpay.appservice.example/appPay/api/weixin/common/getPassCheck";
        internal const string Debug_Lantanex_GetAlipayPassCheck_URL = "https://testpay.appservice.example/appPay/api/alipay/common/getPassCheck";
        internal const string Debug_Lantanex_GetOssAccessSecretKey_URL = "https://test-appother.appservice.example/appOther/api/oss/secretKey";
        internal const string Debug_Lantanex_ReduceUseCount_URL = "https://testpay.appservice.example/appPay/api/user/info/reduceUseNumber";
        internal const string Debug_Lantanex_EvritraVipSyncCondition_URL = "https://testpay.appservice.example/appPay/api/user/info/evritraVipSyncCondition";
        internal const string Debug_Lantanex_EvritraVipSync_URL = "https://testpay.appservice.example/appPay/api/user/info/evritraVipSync";
        internal const string Debug_Lantanex_UploadOrder_Url = "https://testpay.appservice.example/appPay/api/joint360/order/uploadOrder";
        #endregion
        #region "Release"
        internal const string Release_CreatePaymentUrl = "https://pay.appservice.example/appPay/api/evritra/order/trade";
        internal const string Release_CreatePaymentUrl2 = "https://pay.appservice.example/appPay/api/evritra/order/uploadOrder";
        internal const string Release_PayCallbackUrl2 = "https://pay.appservice.example/appPay/api/evritra/order/payCallback";

        internal const string Release_Lantanex_GetWeChatPayLink_URL = "https://pay.appservice.example/appPay/api/weixin/order/getQrCode";
        internal const string Release_Lantanex_GetALIPayddLink_URL = "https://pay.appservice.example/appPay/api/alipay/order/getQrCode";
        internal const string Release_Lantanex_GetUserInfo_URL = "https://pay.appservice.example/appPay/api/user/info/threePartiesLogin";
        internal const string Release_Lantanex_GetPrice_URL = "https://pay.appservice.example/appPay/api/pay/price/getPrice";
        internal const string Release_Lantanex_GetWeChatPassCheck_URL = "https://pay.appservice.example/appPay/api/weixin/common/getPassCheck";
        internal const string Release_Lantanex_GetAlipayPassCheck_URL = "https://pay.appservice.example/appPay/api/alipay/common/getPassCheck";
        internal const string Release_Lantanex_GetOssAccessSecretKey_URL = "https://appother.appservice.example/appOther/api/oss/secretKey";
        internal const string Release_Lantanex_ReduceUseCount_URL = "https://pay.appservice.example/appPay/api/user/info/reduceUseNumber";
        internal const string Release_Lantanex_EvritraVipSyncCondition_URL = "https://pay.appservice.example/appPay/api/user/info/evritraVipSyncCondition";
        internal const string Release_Lantanex_EvritraVipSync_URL = "https://pay.appservice.example/appPay/api/user/info/evritraVipSync";
        internal const string Release_Lantanex_UploadOrder_Url = "https://pay.appservice.example/appPay/api/joint360/order/uploadOrder";
        #endregion

        /// <summary>
        /// Each property returns the Release_ constant when IsRelease is true and the Debug_
        /// constant otherwise, so SetPublishStatus(false) moves all of them to the test hosts at
        /// once. The ones declared static can be read by the static methods GetOssAccessSecretKey,
        /// EvritraVipSyncCondition and EvritraVipSync.
        /// </summary>
        internal string CreatePaymentUrl { get { return IsRelease ? Release_CreatePaymentUrl : Debug_CreatePaymentUrl; } }
        internal string CreatePaymentUrl2 { get { return IsRelease ? Release_CreatePaymentUrl2 : Debug_CreatePaymentUrl2; } }
        internal string PayCallbackUrl2 { get { return IsRelease ? Release_PayCallbackUrl2 : Debug_PayCallbackUrl2; } }
        internal string Lantanex_GetWeChatPayLink_URL { get { return IsRelease ? Release_Lantanex_GetWeChatPayLink_URL : Debug_Lantanex_GetWeChatPayLink_URL; } }
        internal string Lantanex_GetALIPayddLink_URL { get { return IsRelease ? Release_Lantanex_GetALIPayddLink_URL : Debug_Lantanex_GetALIPayddLink_URL; } }
        internal string Lantanex_GetUserInfo_URL { get { return IsRelease ? Release_Lantanex_GetUserInfo_URL : Debug_Lantanex_GetUserInfo_URL; } }
        internal string Lantanex_GetPrice_URL { get { return IsRelease ? Release_Lantanex_GetPrice_URL : Debug_Lantanex_GetPrice_URL; } }
        internal string Lantanex_GetWeChatPassCheck_URL { get { return IsRelease ? Release_Lantanex_GetWeChatPassCheck_URL : Debug_Lantanex_GetWeChatPassCheck_URL; } }
        internal string Lantanex_GetAlipayPassCheck_URL { get { return IsRelease ? Release_Lantanex_GetAlipayPassCheck_URL : Debug_Lantanex_GetAlipayPassCheck_URL; } }
        internal static string Lantanex_GetOssAccessSecretKey_URL { get { return IsRelease ? Release_Lantanex_GetOssAccessSecretKey_URL : Debug_Lantanex_GetOssAccessSecretKey_URL; } }
        internal string Lantanex_ReduceUseCount_URL { get { return IsRelease ? Release_Lantanex_ReduceUseCount_URL : Debug_Lantanex_ReduceUseCount_URL; } }
        internal static string Lantanex_EvritraVipSyncCondition_URL { get { return IsRelease ? Release_Lantanex_EvritraVipSyncCondition_URL : Debug_Lantanex_EvritraVipSyncCondition_URL; } }
        internal static string Lantanex_EvritraVipSync_URL { get { return IsRelease ? Release_Lantanex_EvritraVipSync_URL : Debug_Lantanex_EvritraVipSync_URL; } }
        internal static string Lantanex_UploadOrder_Url { get { return IsRelease ? Release_Lantanex_UploadOrder_Url : Debug_Lantanex_UploadOrder_Url; } }

        #endregion

        #region "微信检查订单状态"
        internal static string QueryWeChatTradeUrl = "https://api.mch.weixin.qq.com/pay/orderquery";
        /// <summary>
        /// Merchant id, app id and key for the Evritra cashier, set by the constructor. The PopUp
        /// methods run MchId and AppId through long.Parse, so a non-numeric value throws
        /// FormatException there; EvritraKey is handed to the native SDK.
        /// </summary>
        public static string MchId = "";
        public static string AppId = "";
        public static string EvritraKey = "";

        #endregion

        #endregion

        /// <summary>
        /// Holds the last Evritra id resolved by GetEvritraAccountByToken on this instance. It
        /// stays empty until that call succeeds at HTTP level, and ReduceUseCount copies it into
        /// LoginId.
        /// </summary>
        public string EvritraID = "";

        /// <summary>
        /// Sent as ver in the Evritra purchase requests and in the order record made by
        /// SendLyPayInfoToTorlaVex.
        /// </summary>
        internal static string VersionCode = "";

        private RestClient restClient;
        public ServerCommunicateManager(string alipayAppId, string appPackageName, string appAuthSalt, string evritraMchId, string evritraAppId, string evritraPrivateKey, string versionCode)
        {
            // Shared by all instance calls. The 10000 ms timeout bounds each request, and with
            // ThrowOnAnyError false, transport and HTTP failures come back in the response through
            // StatusCode, ErrorException and IsSuccessful instead of as exceptions. IsResponseOK
            // and the IsSuccessful checks rely on this. The static methods build their own clients
            // without this timeout.
            restClient = new RestClient() { Timeout = 10000, ThrowOnAnyError = false };
            // These assignments write static fields, so constructing a second instance replaces
            // the credentials that every existing instance and the static methods use.
            ALILogin_WebURL_Arg_APPID = alipayAppId;
            Camory_AUTH_PackageName = appPackageName;
            Camory_AUTH_Salt = appAuthSalt;
            VersionCode = versionCode;
            MchId = evritraMchId;
            AppId = evritraAppId;
            EvritraKey = evritraPrivateKey;
        }

        /// <summary>
        /// Each tuple holds the account id, function id, category, time stored and QR result.
        /// Because the list is static, instances share it. As long as writes go through SetCache,
        /// there is at most one entry per account, function and category.
        /// </summary>
        private static List<Tuple<string, string, AccountCategory, DateTime, QRcodeModel>> qrModelCache = new List<Tuple<string, string, AccountCategory, DateTime, QRcodeModel>>();

        /// <summary>
        /// Defaults to true, so release endpoints are used until SetPublishStatus(false) is called;
        /// because it is static, the switch affects every instance.
        /// </summary>
        private static bool IsRelease = true;

        /// <summary>
        /// 启动设置URL类型
        /// </summary>
        /// <param name="isRelease">关闭会强制使用DEBUG的URL</param>
        public void SetPublishStatus(bool isRelease)
        {
            IsRelease = isRelease;
        }
        #region "方法"

        public AccountModel GetTorlavexAccountById(string accountId, AccountCategory category)
        {
            // An empty or null id throws ArgumentNullException, whose message text is taken as the
            // parameter name. A category other than Alipay or WeChat throws ArgumentException.
            // Both throws happen before any request is sent.
            if (!string.IsNullOrEmpty(accountId))
            {
                if (category == AccountCategory.Alipay || category == AccountCategory.WeChat)
                {
                    // Both accepted categories post to the same user-info URL; only the body built
                    // by CommonJsonModel differs.
                    CommonJsonModel jsonModel = category == AccountCategory.Alipay ? CommonJsonModel.GetALIUserInfoModel(accountId) : CommonJsonModel.GetWechatUserInfoModel(accountId);
                    var request = new RestRequest(Lantanex_GetUserInfo_URL);
                    request.AddJsonBody(jsonModel);
                    var result = restClient.Post<AccountMsgJsonModel>(request);
                    // A non-200 reply, a deserialization failure, or a succ that is not true gives
                    // null rather than an exception.
                    if (IsResponseOK(result))
                    {
                        AccountModel retModel = new AccountModel();
                        retModel.IsVip = result.Data.data.isR;
                        retModel.LoginId = accountId;
                        // When timeExpire does not parse, TryParse leaves expiredTime at
                        // DateTime.MinValue, so Expired then reads as a long-past date instead of
                        // failing.
                        DateTime.TryParse(result.Data.data.timeExpire, out DateTime expiredTime);
                        retModel.Token = result.Data.data.accessToken;
                        retModel.Expired = expiredTime;
                        retModel.Id = result.Data.data.userId;
                        // Functions keeps its default when the server omits functions; otherwise
                        // each entry is copied field by field into a Function.
                        if (result.Data.data.functions != null)
                            retModel.Functions = result.Data.data.functions.Select(v => { return new Function() { DateExpired = v.timeExpired, FunctionId = v.functionId, UseNumber = v.useNumber, PurchaseType = v.purchaseType, TimeStart = v.timeStart }; }).ToArray();

                        return retModel;
                    }
                    return null;
                }
                else
                {
                    throw new ArgumentException("invalid account category ");
                }


            }
            else
            {
                throw new ArgumentNullException("account id can't be null ");
            }
        }

        public AccountModel GetTorlavexAccountByDeviceId(string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId))
            {
                // Same user-info lookup as the WeChat and Alipay path, with a device-based body
                // from GetDeviceUserInfoModel.
                CommonJsonModel jsonModel = CommonJsonModel.GetDeviceUserInfoModel(deviceId);
                var request = new RestRequest(Lantanex_GetUserInfo_URL);
                request.AddJsonBody(jsonModel);
                var result = restClient.Post<AccountMsgJsonModel>(request);
                // Unlike GetTorlavexAccountById, a reply that IsResponseOK rejects throws
                // ArgumentException here instead of returning null, so callers must catch it to
                // handle a failed lookup.
                if (IsResponseOK(result))
                {
                    AccountModel retModel = new AccountModel();
                    retModel.IsVip = result.Data.data.isR;
                    retModel.LoginId = deviceId;
                    DateTime.TryParse(result.Data.data.timeExpire, out DateTime expiredTime);
                    retModel.Token = result.Data.data.accessToken;
                    retModel.Expired = expiredTime;
                    retModel.Id = result.Data.data.userId;
                    if (result.Data.data.functions != null)
                        retModel.Functions = result.Data.data.functions.Select(v => { return new Function() { DateExpired = v.timeExpired, FunctionId = v.functionId, UseNumber = v.useNumber, PurchaseType = v.purchaseType, TimeStart = v.timeStart }; }).ToArray();

                    return retModel;
                }
                else
                {
                    throw new ArgumentException("invalid account category ");
                }
            }
            else
            {
                throw new ArgumentNullException("account id can't be null ");
            }
        }

        /// <summary>
        /// 获取联想账户上传的信息
        /// </summary>
        /// <returns></returns>
        public AccountModel GetEvritraAccountByToken(string token)
        {
            // Step one exchanges the caller's token for an Evritra id at EvritraIDUri. The token
            // and a fixed realm are sent as headers.
            var request = new RestRequest(EvritraIDUri, Method.POST, DataFormat.Json);
            request.AddHeader("token", token);
            request.AddHeader("realm", "pcapp.lenovomm.com");
            LoginBaseJsonModel evritraParams = new LoginBaseJsonModel();
            // The model is round-tripped through JSON into a SortedDictionary, so its fields are
            // ordered by key before SignGen computes the signature. The signature is then written
            // into sign, and the whole model, including sign, becomes the body.
            SortedDictionary<string, string> sortDictionary = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(evritraParams));
            evritraParams.sign = SignGen.CreateRequestMySign(sortDictionary);
            request.AddJsonBody(evritraParams);

            var response = restClient.Post<LoginResponseJsonModel>(request);
            // Only the HTTP result is checked here. The Evritra id is taken from data and then used
            // to look up the account on the app server.
            if (response.IsSuccessful)
            {
                // EvritraID is overwritten before the second call, so it holds the new id even
                // when the account lookup that follows fails.
                EvritraID = response.Data.data;
                CommonJsonModel jsonModel = CommonJsonModel.GetEvritraUserInfoModel(EvritraID);
                // Step two looks up the app-server account for that id with the same body that
                // GetEvritraAccountById builds. Here Id takes the server's userId.
                var request2nd = new RestRequest(Lantanex_GetUserInfo_URL, Method.POST, DataFormat.Json);
                request2nd.AddJsonBody(jsonModel);
                var result = restClient.Post<AccountMsgJsonModel>(request2nd);
                if (IsResponseOK(result))
                {
                    AccountModel retModel = new AccountModel();
                    retModel.IsVip = result.Data.data.isR;
                    retModel.LoginId = EvritraID;
                    DateTime.TryParse(result.Data.data.timeExpire, out DateTime expiredTime);
                    retModel.Expired = expiredTime;
                    retModel.Id = result.Data.data.userId;
                    retModel.Token = result.Data.data.accessToken;
                    if (result.Data.data.functions != null)
                        retModel.Functions = result.Data.data.functions.Select(v => { return new Function() { DateExpired = v.timeExpired, FunctionId = v.functionId, UseNumber = v.useNumber, PurchaseType = v.purchaseType, TimeStart = v.timeStart }; }).ToArray();

                    return retModel;
                }
            }
            // Null covers both an HTTP failure at step one and a rejected account lookup at step
            // two.
            return null;
        }

        public AccountModel GetEvritraAccountById(string accountId)
        {
            CommonJsonModel jsonModel = CommonJsonModel.GetEvritraUserInfoModel(accountId);
            var request = new RestRequest(Lantanex_GetUserInfo_URL, Method.POST, DataFormat.Json);
            request.AddJsonBody(jsonModel);
            var result = restClient.Post<AccountMsgJsonModel>(request);
            if (IsResponseOK(result))
            {
                AccountModel retModel = new AccountModel();
                retModel.IsVip = result.Data.data.isR;
                retModel.LoginId = accountId;
                retModel.Token = result.Data.data.accessToken;
                DateTime.TryParse(result.Data.data.timeExpire, out DateTime expiredTime);
                retModel.Expired = expiredTime;
                // Id is the passed accountId, not the server's userId that the other lookups use.
                retModel.Id = accountId;
                if (result.Data.data.functions != null)
                    retModel.Functions = result.Data.data.functions.Select(v => { return new Function() { DateExpired = v.timeExpired, FunctionId = v.functionId, UseNumber = v.useNumber, PurchaseType = v.purchaseType, TimeStart = v.timeStart }; }).ToArray();

                return retModel;
            }
            return null;
        }

        /// <summary>
        /// 根据价格ID，获取相关的庚星信息
        /// </summary>
        /// <param name="priceIDs"></param>
        /// <returns></returns>
        public PrivilegeModel[] GetPrivileges(params string[] priceIDs)
        {
            // priceIDs is a params array, so a call with no arguments passes an empty array to the
            // model builder.
            CommonJsonModel jsonModel = CommonJsonModel.GetPriceItemModel(priceIDs);
            var request = new RestRequest(Lantanex_GetPrice_URL, Method.POST, DataFormat.Json);
            request.AddJsonBody(jsonModel);
            var result = restClient.Post<PrivilegeMsgJsonModel>(request);

            if (IsResponseOK(result))
            {
                // Each price item becomes a PrivilegeModel. FormatterPrice is "￥" plus the price,
                // and FormatterDiscountPrice is "￥" plus price times discount, so price 30 with
                // discount 0.5 gives "￥30" and "￥15". Category is derived from buyCount's string
                // form by PrivilegeCategoryHelper.
                return result.Data.data.Select(v => { return new PrivilegeModel() { OriginalPrice = v.price, Description = v.subject, FunctionId = v.functionId, Discount = v.discount, FormatterPrice = "￥" + v.price.ToString(), FormatterDiscountPrice = "￥" + (v.price * v.discount).ToString(), PurchaseType = v.purchasingType, Unit = "CNY", Category = PrivilegeCategoryHelper.ToPrivilegeCategory(v.buyCount.ToString()) }; }).ToArray();
            }
            return null;
        }

        /// <summary>
        /// 调用联想支付，并且上传支付信息，返回未支付的二维码链接
        /// </summary>
        /// <param name="accountId">账户ID</param>
        /// <param name="token">账户令牌</param>
        /// <param name="functionId">托管功能ID</param>
        /// <param name="price">价格，单位：元</param>
        /// <param name="prices">联想SDK价格，可能是分期的价格可能是价格分</param>
        /// <param name="title">标题</param>
        /// <param name="viptype">联想Vip类型（年或者月）</param>
        /// <param name="time">时间戳用于监控支付相关的数据</param>
        /// <returns>已支付或者支付失败时进行检测，扫码进行支付，10分钟内的返回同一个订单结果二维码及订单号，用于微信（支付宝）的检查回传</returns>
        public QRcodeModel PurchaseEvritraAccount(string accountId, string token, string functionId,double price, string prices, string title, int viptype, string time)
        {
            // A QR order created for the same account and function within the last ten minutes is
            // returned as is, and no new server order is made. PurchaseEvritraAccountWithLogin
            // uses the same cache key, so either method can return the other's cached order.
            var cacheData = GetFromCache(accountId, functionId, AccountCategory.Evritra);
            if (cacheData != null)
            {
                return cacheData;
            }

            var request = new RestRequest(CreatePaymentUrl);
            // partnerOrder is the local time to the millisecond (17 digits) followed by a random
            // number from 1000 to 9998, giving 21 characters. prices is passed through as text.
            PurchaseRequestJsonModel purchaseRequestJson = new PurchaseRequestJsonModel()
            {
                userId = accountId,
                token = token,
                functionId = functionId,
                packageName = Camory_AUTH_PackageName,
                partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString(),
                productName = title,
                productDesc = title,
                vipLength = viptype,
                price = price,
                prices = prices.ToString(),
                installDate = time,
                ver = VersionCode
            };

            request.AddJsonBody(purchaseRequestJson);
            var result = restClient.Post<PurchaseResponseJsonModel>(request);
            // Here succ must equal the string "True" exactly. IsResponseOK is not used, so a
            // lower-case "true" counts as failure.
            if (result.IsSuccessful && result.Data != null && result.Data.succ == "True")
            {
                var tradeNo = result.Data.data.tradeNo;
                // Price is stored in hundredths: 19.9 becomes (decimal)19.9 * 100 = 1990, which
                // the decimal cast keeps exact before truncation to int. No pass-check request is
                // made on this path, so CheckPass is null.
                QRcodeModel qRcodeModel = new QRcodeModel(AccountCategory.Evritra, true)
                {
                    QRcode = result.Data.data.tradeUrl,
                    CheckPass = null,
                    TradeNo = tradeNo,
                    Price = (int)((decimal)price * 100)
                };
                // Only successful orders are cached. A failed call leaves any older entry in place
                // for GetFromCache to expire.
                SetCache(accountId, functionId, AccountCategory.Evritra, qRcodeModel);
                return qRcodeModel;
            }
            return null;
        }
        /// <summary>
        /// 调用联想支付，并且上传支付信息，返回未支付的二维码链接
        /// </summary>
        /// <param name="accountId">账户ID</param>
        /// <param name="functionId">托管功能ID</param>
        /// <param name="price">价格，单位：元</param>
        /// <param name="prices">联想SDK价格，可能是分期的价格可能是价格分</param>
        /// <param name="title">标题</param>
        /// <param name="viptype">联想Vip类型（年或者月）</param>
        /// <param name="time">时间戳用于监控支付相关的数据</param>
        /// <returns>已支付或者支付失败时进行检测，扫码进行支付，10分钟内的返回同一个订单结果二维码及订单号，用于微信（支付宝）的检查回传</returns>
        public QRcodeModel PurchaseEvritraAccountWithLogin(string accountId,string functionId, double price, string prices, string title, int viptype, string time)
        {
            var cacheData = GetFromCache(accountId, functionId, AccountCategory.Evritra);
            if (cacheData != null)
            {
                return cacheData;
            }
            var request = new RestRequest(CreatePaymentUrl);
            // Differs from PurchaseEvritraAccount only in the token field, which is a fixed
            // literal rather than a caller-supplied value.
            var purchaseRequestJson = new PurchaseRequestJsonModel()
            {
                userId = accountId,
                token = "AAA",
                functionId = functionId,
                packageName = Camory_AUTH_PackageName,
                partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString(),
                productName = title,
                productDesc = title,
                vipLength = viptype,
                price = price,
                prices = prices.ToString(),
                installDate = time,
                ver = VersionCode
            };

            request.AddJsonBody(purchaseRequestJson);
            var result = restClient.Post<PurchaseResponseJsonModel>(request);
            // Like PurchaseEvritraAccount, only a response whose succ is "True" is an order and
            // gets cached.
            if (result.IsSuccessful && result.Data != null && result.Data.succ == "True")
            {
                var tradeNo = result.Data.data.tradeNo;
                var qRcodeModel = new QRcodeModel(AccountCategory.Evritra, true)
                {
                    QRcode = result.Data.data.tradeUrl,
                    CheckPass = null,
                    TradeNo = tradeNo,
                    Price = (int)((decimal)price * 100)
                };
                SetCache(accountId, functionId, AccountCategory.Evritra, qRcodeModel);
                return qRcodeModel;
            }
            return null;
        }

        /// <summary>
        /// 调用网源支付，并且上传支付信息，返回未支付的二维码链接
        /// </summary>
        /// <param name="accountId">账户ID</param>
        /// <param name="price">价格，单位：元</param>
        /// <param name="title">标题</param>
        /// <param name="vipType">Vip类型（年或者月）</param>
        /// <param name="time">时间戳用于监控支付相关的数据</param>
        /// <param name="category">账户类型（微信或者支付宝）</param>
        /// <returns>扫码进行支付的二维码及订单号，用于微信（支付宝）的检查回传</returns>
        public QRcodeModel PurchaseTorlavexAccount(string accountId, double price, string title, int vipType, string time, AccountCategory category)
        {
            // Only Alipay and WeChat are handled; other categories throw ArgumentException.
            // Nothing is cached here, so every call creates a new server order.
            if (category == AccountCategory.Alipay || category == AccountCategory.WeChat)
            {
                CommonJsonModel jsonModel = CommonJsonModel.GetPayQRCodeModel(accountId, price.ToString(), title, vipType);
                var targetUrl = category == AccountCategory.Alipay ? Lantanex_GetALIPayddLink_URL : Lantanex_GetWeChatPayLink_URL;
                // time travels in attach for both providers, and for Alipay also in body.
                jsonModel.attach = time;
                if (category == AccountCategory.Alipay)
                    jsonModel.body = time;

                var request = new RestRequest(targetUrl, Method.POST, DataFormat.Json);
                request.AddJsonBody(jsonModel);

                var result = restClient.Post<PurchaseMsgJsonModel>(request);
                if (IsResponseOK(result))
                {
                    QRcodeModel retModel = new QRcodeModel(category, false);
                    // Two response shapes are accepted: code_url is preferred with qr_code as the
                    // fallback, and outTradeId is preferred with out_trade_no as the fallback.
                    retModel.QRcode = result.Data.data.code_url == null ? result.Data.data.qr_code : result.Data.data.code_url;
                    retModel.TradeNo = result.Data.data.outTradeId == null ? result.Data.data.out_trade_no : result.Data.data.outTradeId;
                    // A second request fetches the pass-check string for the new trade. If that
                    // request fails, CheckPass is null but the QR result is still returned.
                    var checkPass = GetCheckPass(accountId, retModel.TradeNo, category);
                    retModel.CheckPass = checkPass;
                    retModel.Price = (int)((decimal)price * 100);
                    return retModel;
                }
                return null;
            }
            else
            {
                throw new ArgumentException("invalid account category ");
            }
        }

        /// <summary>
        /// 调用网源支付，并且上传支付信息，返回未支付的二维码链接
        /// </summary>
        /// <param name="functionId">托管功能ID</param>
        /// <param name="useId">账户ID</param>
        /// <param name="price">价格</param>
        /// <param name="title">标题</param>
        /// <param name="vipType">Vip类型（年或者月）</param>
        /// <param name="time">时间戳用于监控支付相关的数据</param>
        /// <param name="category">账户类型（微信或者支付宝）</param>
        /// <returns>扫码进行支付的二维码及订单号，用于微信（支付宝）的检查回传</returns>
        public QRcodeModel PurchaseTimeTorlavexAccount(string functionId, string useId, double price, string title, int vipType, string time, AccountCategory category)
        {
            if (category == AccountCategory.Alipay || category == AccountCategory.WeChat)
            {
                // Same flow as PurchaseTorlavexAccount, but the order body is built with a
                // function id, and useId is the account passed on to GetCheckPass.
                CommonJsonModel jsonModel = CommonJsonModel.GetPayQRCodeModelFunction(functionId, useId, price.ToString(), title, vipType);
                var targetUrl = category == AccountCategory.Alipay ? Lantanex_GetALIPayddLink_URL : Lantanex_GetWeChatPayLink_URL;
                jsonModel.attach = time;
                if (category == AccountCategory.Alipay)
                    jsonModel.body = time;

                var request = new RestRequest(targetUrl, Method.POST, DataFormat.Json);
                request.AddJsonBody(jsonModel);

                var result = restClient.Post<PurchaseMsgJsonModel>(request);
                if (IsResponseOK(result))
                {
                    QRcodeModel retModel = new QRcodeModel(category, false);
                    retModel.QRcode = result.Data.data.code_url == null ? result.Data.data.qr_code : result.Data.data.code_url;
                    retModel.TradeNo = result.Data.data.outTradeId == null ? result.Data.data.out_trade_no : result.Data.data.outTradeId;
                    var checkPass = GetCheckPass(useId, retModel.TradeNo, category);
                    retModel.CheckPass = checkPass;
                    retModel.Price = (int)((decimal)price * 100);
                    return retModel;
                }
                return null;
            }
            else
            {
                throw new ArgumentException("invalid account category ");
            }
        }

        private QRcodeModel GetFromCache(string accountId, string functionId, AccountCategory accountCategory)
        {
            // Only the first entry for the key is examined. A fresh entry (under ten minutes old)
            // returns its model; a stale one is removed and the loop exits at once, because the
            // Where enumeration over the list would throw on its next step after a removal. For
            // example, an entry stored 9.5 minutes ago is returned, while one stored 10 minutes
            // ago is dropped and null comes back.
            foreach (var t in qrModelCache.Where(v => v.Item1 == accountId && v.Item2 == functionId && v.Item3 == accountCategory))
            {
                if ((DateTime.Now - t.Item4).TotalMinutes < 10)
                {
                    return t.Item5;
                }
                else
                {
                    qrModelCache.Remove(t);
                    break;
                }
            }
            return null;
        }

        private void SetCache(string accountId, string functionId, AccountCategory accountCategory, QRcodeModel qRcodeModel)
        {
            // Removes at most one existing entry for the key, breaking out for the same
            // enumeration reason as GetFromCache. It then appends the new entry stamped with
            // DateTime.Now, which restarts the ten-minute window.
            foreach (var t in qrModelCache.Where(v => v.Item1 == accountId && v.Item2 == functionId && v.Item3 == accountCategory))
            {
                qrModelCache.Remove(t);
                break;
            }
            qrModelCache.Add(new Tuple<string, string, AccountCategory, DateTime, QRcodeModel>(accountId, functionId, accountCategory, DateTime.Now, qRcodeModel));
        }

        /// <summary>
        /// 扣除N次数
        /// </summary>
        /// <param name="token">令牌</param>
        /// <returns></returns>
        public AccountModel ReduceUseCount(string functionId, string token)
        {
            // The model from GetUseCountModel becomes a JObject extended with token, functionId
            // and purchasingType "times". JObject.Add throws ArgumentException if the model
            // already has a property with one of those names.
            CommonJsonModel jsonModel = CommonJsonModel.GetUseCountModel(token);
            var request = new RestRequest(Lantanex_ReduceUseCount_URL, dataFormat: DataFormat.Json);
            JObject oject = JObject.FromObject(jsonModel);
            oject.Add("token", token);
            oject.Add("functionId", functionId);
            oject.Add("purchasingType", "times");
            request.AddBody(oject.ToString());
            var result = restClient.Post<AccountMsgJsonModel>(request);
            if (IsResponseOK(result))
            {
                AccountModel retModel = new AccountModel();
                retModel.IsVip = result.Data.data.isR;
                // LoginId comes from EvritraID, which is non-empty only after
                // GetEvritraAccountByToken has succeeded on this instance. The other fields are
                // mapped as in the account lookups.
                retModel.LoginId = EvritraID;
                DateTime.TryParse(result.Data.data.timeExpire, out DateTime expiredTime);
                retModel.Expired = expiredTime;
                retModel.Id = result.Data.data.userId;
                retModel.Token = result.Data.data.accessToken;
                if (result.Data.data.functions != null)
                    retModel.Functions = result.Data.data.functions.Select(v => { return new Function() { DateExpired = v.timeExpired, FunctionId = v.functionId, UseNumber = v.useNumber, PurchaseType = v.purchaseType, TimeStart = v.timeStart }; }).ToArray();

                return retModel;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="orderId"></param>
        /// <param name="price"></param>
        /// <param name="subject"></param>
        /// <param name="installDateTime"></param>
        /// <param name="updateDateTime"></param>
        /// <returns></returns>
        public bool UploadOrder(string accountId, string orderId, double price, string functionId, string subject, DateTime installDateTime, DateTime updateDateTime)
        {
            // A fresh CommonJsonModel supplies packageName, sign, noncestr and timestamp. The rest
            // of the body is an anonymous object, so the field names are sent exactly as written.
            CommonJsonModel jsonModel = new CommonJsonModel();
            // payMoney is price divided by 100, so 1990 is sent as 19.9. versionCode is null when
            // the model has no head. installAndUpdateTime joins the two times, each formatted as
            // yyyy-MM-dd HH:mm:ss, with a hyphen between them.
            var data = new
            {
                packageName = jsonModel.packageName,
                sign = jsonModel.sign,
                noncestr = jsonModel.noncestr,
                timestamp = jsonModel.timestamp.ToString(),
                userId = accountId,
                orderId = orderId,
                orderType = "subscribe",
                subject = subject,
                functionId = functionId,
                payMoney = price / 100,
                versionCode = jsonModel.head?.versioncode,
                installAndUpdateTime = installDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "-" + updateDateTime.ToString("yyyy-MM-dd HH:mm:ss")
            };

            var request = new RestRequest(Lantanex_UploadOrder_Url, dataFormat: DataFormat.Json);
            request.AddJsonBody(data);
            // Posting as object means T has no succ property, so IsResponseOK accepts any 200
            // reply with a non-null body.
            var result = restClient.Post<object>(request);
            return IsResponseOK(result);
        }

        /// <summary>
        /// 回传微信订单
        /// </summary>
        /// <param name="accountId">账户ID</param>
        /// <param name="tradeNo">交易号</param>
        /// <returns>验证参数及密钥</returns>
        public string GetCheckPass(string accountId, string tradeNo, AccountCategory category)
        {
            // Only WeChat and Alipay produce a string; any other category, or a failed or empty
            // reply, returns null. In both branches the server's msg is used as the signature.
            if (category == AccountCategory.WeChat)
            {
                var request = new RestRequest(Lantanex_GetWeChatPassCheck_URL);
                var checkModel = PassCheckJsonModel.GetWeChatPassCheckModel(accountId, tradeNo);
                request.AddJsonBody(checkModel);
                var result = restClient.Post<PassCheckMsgJsonModel>(request);
                if (result.IsSuccessful && result.Data != null)
                {
                    // checkModel is read through IDictionary to get its signParams entry as a
                    // dynamic object. sign is set on it, and it is serialized to JSON and
                    // converted to an XML document with root element xml, whose text is returned.
                    dynamic signParams = ((IDictionary<string, object>)checkModel)["signParams"];
                    signParams.sign = result.Data.msg;
                    string signresult = JsonConvert.SerializeObject(signParams);
                    dynamic xmlroot = JsonConvert.DeserializeXNode(signresult, "xml");
                    return xmlroot.ToString();
                }
            }
            else if (category == AccountCategory.Alipay)
            {
                var request = new RestRequest(Lantanex_GetAlipayPassCheck_URL);
                var checkModel = PassCheckJsonModel.GetAlipayPassCheckModel(accountId, tradeNo);
                request.AddJsonBody(checkModel);
                var result = restClient.Post<PassCheckMsgJsonModel>(request);
                if (result.IsSuccessful && result.Data != null)
                {
                    // Here signParams is a dictionary. sign is added URL-escaped, and Add throws
                    // if a sign key already exists. biz_content is replaced by its escaped JSON
                    // form, and ConnectKeyValues joins the pairs as key=value& text in the
                    // dictionary's enumeration order.
                    var signParams = (IDictionary<string, object>)((IDictionary<string, object>)checkModel)["signParams"];
                    signParams.Add("sign", Uri.EscapeDataString(result.Data.msg));
                    string values = JsonConvert.SerializeObject(signParams["biz_content"]);
                    signParams["biz_content"] = Uri.EscapeDataString(values);
                    return ConnectKeyValues(signParams);
                }
            }
            return null;
        }

        /// <summary>
        /// 获取与OSS交互的用户标识
        /// </summary>
        /// <param name="ossKey"></param>
        /// <param name="packName"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static string GetOssAccessSecretKey(string ossKey, string packName, string salt)
        {
            // Static, so it builds its own RestClient with default settings instead of using the
            // shared client with the ten-second timeout. It still follows IsRelease through the
            // static URL property.
            var request = new RestRequest(Lantanex_GetOssAccessSecretKey_URL);
            var model = GetAccessSecretKeyJsonModel.GetStandardModel(ossKey, packName, salt);
            request.AddJsonBody(model);
            var restClient = new RestClient();
            var response = restClient.Post(request);
            if (response.IsSuccessful)
            {
                // The raw content is parsed, and succ is compared to "true" ignoring case; on a
                // match, data.ossSecret is returned as a string. Any other reply, or an
                // unsuccessful HTTP call, gives null.
                JObject jObject = JObject.Parse(response.Content);
                if ("true".Equals(jObject["succ"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return jObject["data"]["ossSecret"].ToString();
                }
            }
            return null;
        }

        public static bool EvritraVipSyncCondition(string packagename, string accessToken)
        {
            // Reads data.isSync from the raw content. It returns true only when isSync reads
            // "false" in any letter case; any other value, or an unsuccessful HTTP call, gives
            // false.
            var request = new RestRequest(Lantanex_EvritraVipSyncCondition_URL);
            var resClient  = new RestClient();
            var model = new EvritraVipSyncConditionModel(packagename,accessToken);
            request.AddJsonBody(model);
            var response = resClient.Post<AccountMsgJsonModel>(request);
            if (response.IsSuccessful)
            {
                JObject jObject = JObject.Parse(response.Content);
                if (jObject["data"]["isSync"].ToString().ToLower() == "false")
                {
                    return true;
                }
                else
                    return false;
            }
            return false;
        }

        public static bool EvritraVipSync(string packagename, string accessToken,string evritraId)
        {
            // Success means the HTTP call succeeded and the msg text contains the substring "成功".
            // The typed result is ignored and the content is parsed again.
            var request = new RestRequest(Lantanex_EvritraVipSync_URL);
            var resClient = new RestClient();
            var model = new EvritraVipSyncModel(packagename, accessToken,evritraId);
            request.AddJsonBody(model);
            var response = resClient.Post<AccountMsgJsonModel>(request);
            if (response.IsSuccessful)
            {
                JObject jObject = JObject.Parse(response.Content);
                if (jObject["msg"].ToString().Contains("成功"))
                {
                    return true;
                }
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// 将字典的键值用=连接，键值对用&连接为字符串
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public static string ConnectKeyValues<TValue>(IDictionary<string, TValue> keyValues)
        {
            // Pairs with a null value are skipped. Values are written with their ToString and are
            // not escaped here, which is why the Alipay branch of GetCheckPass escapes them before
            // calling. Example: {a:"1", b:null, c:"x"} gives "a=1&c=x".
            StringBuilder sb = new StringBuilder();
            foreach (var kv in keyValues)
            {
                if (kv.Value != null)
                    sb.Append(string.Format("{0}={1}&", kv.Key, kv.Value));
            }
            // Drops the trailing '&'. With no non-null values the builder is empty, and Remove(-1,
            // 1) throws ArgumentOutOfRangeException.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        private bool IsResponseOK<T>(IRestResponse<T> restResponse)
        {
            // Requires HTTP 200, no transport or deserialization exception, and a non-null body.
            if (restResponse.StatusCode == HttpStatusCode.OK && restResponse.ErrorException == null && restResponse.Data != null)
            {
                // The succ property is found on T by reflection. Its value's ToString must parse
                // as a bool and be true, so "True" and "true" pass while "1" fails. Types without
                // a succ property pass on the first check alone.
                PropertyInfo pi = typeof(T).GetProperty("succ");
                if (pi != null)
                {
                    if (bool.TryParse(pi.GetValue(restResponse.Data).ToString(), out bool temp) && temp)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region "暂存支付时支付信息"
        /// <summary>
        /// This records the order under the caller's order number before the Evritra SDK is invoked.
        /// It returns true only when succ is exactly "True".
        /// </summary>
        private bool SendLyPayInfoToTorlaVex(string orderNo, string accountId, string token, string functionId, double price, string prices, string title, int viptype, string time)
        {
            //上传服务端在联想SDK调用之前，以记录在数据库中
            var request = new RestRequest(CreatePaymentUrl2);
            // partnerOrder carries the caller's orderNo unchanged, so this server record and the
            // mchNo later given to the SDK name the same order. Unlike the QR purchase methods,
            // nothing is cached.
            var purchaseRequestJson = new PurchaseRequestJsonModel()
            {
                userId = accountId,
                token = token,
                functionId = functionId,
                packageName = Camory_AUTH_PackageName,
                partnerOrder = orderNo,
                productName = title,
                productDesc = title,
                vipLength = viptype,
                price = price,
                prices = prices.ToString(),
                installDate = time,
                ver = VersionCode
            };
            request.AddJsonBody(purchaseRequestJson);
            var result = restClient.Post<PurchaseResponseJsonModel>(request);
            if (result.IsSuccessful && result.Data != null && result.Data.succ == "True")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region "联想SDK载入"

        /// <summary>
        /// 弹出联想收银台
        /// </summary>
        /// <param name="orderNo">商户为该订单请求分配订单号</param>
        /// <param name="accountId">账户ID</param>
        /// <param name="token">账户令牌</param>
        /// <param name="functionId">托管功能ID</param>
        /// <param name="price">价格，单位：元</param>
        /// <param name="prices">联想SDK价格，可能是分期的价格可能是价格分</param>
        /// <param name="title">标题</param>
        /// <param name="viptype">联想Vip类型</param>
        /// <param name="time">日志</param>
        /// <param name="winHandle">制造调用的窗体句柄</param>
        /// <param name="payCallback">返回结果</param>
        /// <returns></returns>
        public int PopUpLyPay(string orderNo, string accountId, string token, string functionId, double price, string prices, string title, int viptype, string time, IntPtr winHandle, LYSDK_PAYSTATUS_CALLBACK payCallback)
        {
            // serverNo is the caller's order number, which is recorded on the server first. If
            // that fails, the SDK is not called and -100 is returned; otherwise the SDK's own
            // return code is passed back.
            var serverNo = orderNo;
            //自动上传该订单给服务器
            if (SendLyPayInfoToTorlaVex(serverNo, accountId, token, functionId, price, prices, title, viptype, time))
            {
                //传入为调用窗口的句柄，当支付完成时候会返回到该窗体中
                IntPtr hwndMain = winHandle;
                // The cashier config sets goodsDes and goodsName to the title URL-encoded as
                // UTF-8, goodsCode to viptype, payAmount to the price in hundredths (19.9 gives
                // 1990), and payNotify to the mode-dependent callback URL. AppId and MchId go
                // through long.Parse, so both must be numeric.
                Dictionary<string, object> payConfigDic = new Dictionary<string, object>();
                var _subject = HttpUtility.UrlEncode(title, Encoding.UTF8);
                payConfigDic.Add("appId", long.Parse(AppId));
                payConfigDic.Add("mchId", long.Parse(MchId));
                payConfigDic.Add("mchNo", serverNo);
                payConfigDic.Add("goodsDes", _subject);
                payConfigDic.Add("goodsName", _subject);
                payConfigDic.Add("goodsCode", viptype.ToString());
                payConfigDic.Add("payAmount", (int)((decimal)price * 100));
                payConfigDic.Add("payNotify", PayCallbackUrl2);
                payConfigDic.Add("productCode", "COMMON_CASHIER");

                var config = JsonConvert.SerializeObject(payConfigDic);
                // The Evritra key and token are passed as StringBuilders for the native call, with
                // 1024 as the buffer length.
                return EvritraSDK.LYSDK_PayByToken(hwndMain, new StringBuilder(EvritraKey), config, new StringBuilder(token), null, 1024, payCallback);
            }
            else
            {
                return -100;
            }
        }

        /// <summary>
        /// 以不登录账户的方式弹出联想收银台
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <param name="accountId">账户ID</param>
        /// <param name="token">账户令牌</param>
        /// <param name="functionId">托管功能ID</param>
        /// <param name="price">价格，单位：元</param>
        /// <param name="prices">联想SDK价格，可能是分期的价格可能是价格分</param>
        /// <param name="title">标题</param>
        /// <param name="viptype">联想Vip类型</param>
        /// <param name="time">日志</param>
        /// <param name="winHandle">制造调用的窗体句柄</param>
        /// <param name="payCallback">返回结果</param>
        /// <returns></returns>
        public int PopUpLyPayNoAccountSigning(string orderNo, string accountId, string token, string functionId, double price, string prices, string title, int viptype, string time, IntPtr winHandle, LYSDK_PAYSTATUS_CALLBACK payCallback)
        {
            var serverNo = orderNo;
            //自动上传该订单给服务器
            if (SendLyPayInfoToTorlaVex(serverNo, accountId, token, functionId, price, prices, title, viptype, time))
            {
                //传入为调用窗口的句柄，当支付完成时候会返回到该窗体中
                IntPtr hwndMain = winHandle;
                // Same order record and config as PopUpLyPay, but the SDK call takes the key as a
                // plain string and does not receive the token. It gets a 10240-character result
                // buffer whose capacity is passed as its length.
                Dictionary<string, object> payConfigDic = new Dictionary<string, object>();
                var _subject = HttpUtility.UrlEncode(title, Encoding.UTF8);
                payConfigDic.Add("appId", long.Parse(AppId));
                payConfigDic.Add("mchId", long.Parse(MchId));
                payConfigDic.Add("mchNo", serverNo);
                payConfigDic.Add("goodsDes", _subject);
                payConfigDic.Add("goodsName", _subject);
                payConfigDic.Add("goodsCode", viptype.ToString());
                payConfigDic.Add("payAmount", (int)((decimal)price * 100));
                payConfigDic.Add("payNotify", PayCallbackUrl2);
                payConfigDic.Add("productCode", "COMMON_CASHIER");

                var config = JsonConvert.SerializeObject(payConfigDic);
                var ret = new StringBuilder(10240);
                return EvritraSDK.LYSDK_Pay(hwndMain, EvritraKey, config, ret, ret.Capacity, payCallback);
            }
            else
            {
                return -100;
            }
        }

        /// <summary>
        /// 弹出联想收银台
        /// </summary>
        /// <param name="deviceId">Imei1</param>
        /// <param name="orderNo"></param>
        /// <param name="accountId"></param>
        /// <param name="token"></param>
        /// <param name="functionId"></param>
        /// <param name="price"></param>
        /// <param name="prices"></param>
        /// <param name="title"></param>
        /// <param name="viptype"></param>
        /// <param name="time"></param>
        /// <param name="winHandle"></param>
        /// <param name="payCallback"></param>
        /// <returns></returns>
        public int PopUpLyPayByDevice(string deviceId, string orderNo, string accountId, string token, string functionId, double price, string prices, string title, int viptype, string time, IntPtr winHandle, LYSDK_PAYSTATUS_CALLBACK payCallback)
        {
            var serverNo = orderNo;
            //自动上传该订单给服务器
            if (SendLyPayInfoToTorlaVex(serverNo, accountId, token, functionId, price, prices, title, viptype, time))
            {
                //传入为调用窗口的句柄，当支付完成时候会返回到该窗体中
                IntPtr hwndMain = winHandle;
                Dictionary<string, object> payConfigDic = new Dictionary<string, object>();
                var _subject = HttpUtility.UrlEncode(title, Encoding.UTF8);
                payConfigDic.Add("appId", long.Parse(AppId));
                // The only config difference from PopUpLyPay is the added deviceId entry. The key
                // and the serialized config go to the native call as StringBuilders, with a
                // 10240-character result buffer.
                payConfigDic.Add("deviceId", deviceId);
                payConfigDic.Add("mchId", long.Parse(MchId));
                payConfigDic.Add("mchNo", serverNo);
                payConfigDic.Add("goodsDes", _subject);
                payConfigDic.Add("goodsName", _subject);
                payConfigDic.Add("goodsCode", viptype.ToString());
                payConfigDic.Add("payAmount", (int)((decimal)price * 100));
                payConfigDic.Add("payNotify", PayCallbackUrl2);
                payConfigDic.Add("productCode", "COMMON_CASHIER");

                var config = JsonConvert.SerializeObject(payConfigDic);
                var ret = new StringBuilder(10240);
                return EvritraSDK.LYSDK_PayByDeviceID(hwndMain, new StringBuilder(EvritraKey), new StringBuilder(config), ret, ret.Capacity, payCallback);
            }
            else
            {
                return -100;
            }
        }
        #endregion

        #region 微信公众号

        //REQUEST ENDPOINTS
        public string WxOfficialAccountTicketUrl => @"https://publicaccount.appservice.example/account/api/wx/officialAccount/ticket";
        /// <summary>
        /// GetWxOfficialAccountQrcodeState posts to this endpoint the sign data that
        /// GetWxOfficialAccountQrcode used to obtain the ticket.
        /// </summary>
        public string WxOfficialAccountScanStatusUrl => @"https://publicaccount.appservice.example/account/api/wx/officialAccount/scanStatus";

        //RESPONSE ENDPOINTS
        public string WxOfficialAccountQrcodeUrl => @"https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket={0}";

        /// <summary>
        /// 微信公众号请求接口，获取二维码
        /// </summary>
        /// <returns></returns>
        public WxOfficialQrcodeData GetWxOfficialAccountQrcode()
        {
            CommonJsonModel jsonModel = new CommonJsonModel();

            // A new GUID in sceneStr makes each QR request distinct. timestamp is parsed from the
            // model's string form with long.Parse, and noncestr, sign and packageName come from a
            // fresh CommonJsonModel.
            WxOfficialSignJsonModel wxOfficialSignJsonModel = new WxOfficialSignJsonModel()
            {
                noncestr = jsonModel.noncestr,
                timestamp = long.Parse(jsonModel.timestamp),
                sign = jsonModel.sign,
                sceneStr = Guid.NewGuid().ToString(),
                packageName = jsonModel.packageName
            };

            var request = new RestRequest(WxOfficialAccountTicketUrl, Method.POST, DataFormat.Json);
            request.AddJsonBody(wxOfficialSignJsonModel);
            var result = restClient.Post<WxOfficialTicketJsonModel>(request);
            if (IsResponseOK(result))
            {
                // The ticket in data is inserted into the QR code URL. SignData is returned so the
                // caller can pass the same object to GetWxOfficialAccountQrcodeState.
                string qrcodeUrl = string.Format(WxOfficialAccountQrcodeUrl, result.Data.data);
                return new WxOfficialQrcodeData() { Qrcode = qrcodeUrl, SignData = wxOfficialSignJsonModel };
            }
            return null;
        }

        /// <summary>
        /// 查询二维码扫码状态
        /// </summary>
        /// <param name="signData"></param>
        /// <returns></returns>
        public WxOfficialQrcodeUserData GetWxOfficialAccountQrcodeState(WxOfficialSignJsonModel signData)
        {
            var request = new RestRequest(WxOfficialAccountScanStatusUrl, Method.POST, DataFormat.Json);

            request.AddJsonBody(signData);
            restClient.Post(request);

            var result = restClient.Post<WxOfficialQrcodeStatusJsonModel>(request);

            // An accepted reply with no data means the code has not been scanned. With data, the
            // state is Scanned and carries accessToken, openId and userId. Any rejected reply,
            // including a timeout or network failure, is reported as Expired.
            if (IsResponseOK(result))
            {
                if (result.Data.data == null)
                {
                    return new WxOfficialQrcodeUserData() { State = LoginQrcodeState.Unscan };
                }
                else
                {
                    return new WxOfficialQrcodeUserData() { State = LoginQrcodeState.Scanned, AccessToken = result.Data.data.accessToken, OpenId = result.Data.data.openId, UserId = result.Data.data.userId };
                }
            }
            else
            {
                return new WxOfficialQrcodeUserData() { State = LoginQrcodeState.Expired };
            }
        }
        #endregion
    }
}
