// Stand-in for the app server's account and payment API, the partner's (Evritra) OAuth and trade query,
// the WeChat official-account login and the WeChat / Alipay trade queries. Accounts are created on first
// login and are not VIP; a trade stays unpaid until a test calls MarkPaid; an official-account code is
// scanned only when a test calls ScanOfficialAccountCode.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ServerAccount
    {
        public string UserId;
        public string LoginPlatform;
        public string LoginId;
        public string AccessToken;
        public bool IsVip;
        public DateTime Expire;
        public bool EvritraSynced;
        public ConcurrentDictionary<string, int> Uses = new ConcurrentDictionary<string, int>();
    }

    public class ServerTrade
    {
        public string TradeNo;
        public string Channel;
        public string UserId;
        public string FunctionId;
        public double Price;
        public int VipMonths;
        public int UseCount;
        public bool Paid;
    }

    public partial class AppServer
    {
        /// <summary> The API salt that the app server shares with the client (CommonJsonModel's sign). </summary>
        public string Salt { get; set; } = "appserver-salt";
        /// <summary> The merchant key that signs the WeChat / Alipay trade queries. </summary>
        public string MerchantKey { get; set; } = "merchant-key";

        public ConcurrentDictionary<string, ServerAccount> Accounts { get; } = new ConcurrentDictionary<string, ServerAccount>();
        public ConcurrentDictionary<string, ServerTrade> Trades { get; } = new ConcurrentDictionary<string, ServerTrade>();
        /// <summary> Orders reported through joint360 uploadOrder. </summary>
        public ConcurrentQueue<JObject> UploadedOrders { get; } = new ConcurrentQueue<JObject>();
        private readonly ConcurrentDictionary<string, string> evritraIds = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> officialCodes = new ConcurrentDictionary<string, string>();
        private int counter;

        private void AddPayRoutes()
        {
            routes["/appPay/api/user/info/threePartiesLogin"] = Login;
            routes["/appPay/api/pay/price/getPrice"] = GetPrice;
            routes["/appPay/api/evritra/order/trade"] = r => EvritraOrder(r, null);
            routes["/appPay/api/evritra/order/uploadOrder"] = r => EvritraOrder(r, (string)r.Json["partnerOrder"]);
            routes["/appPay/api/weixin/order/getQrCode"] = r => QrOrder(r, "WX");
            routes["/appPay/api/alipay/order/getQrCode"] = r => QrOrder(r, "ALI");
            routes["/appPay/api/weixin/common/getPassCheck"] = r => PassCheck(r, false);
            routes["/appPay/api/alipay/common/getPassCheck"] = r => PassCheck(r, true);
            routes["/appPay/api/user/info/reduceUseNumber"] = ReduceUseNumber;
            routes["/appPay/api/joint360/order/uploadOrder"] = UploadOrder;
            routes["/appOther/api/oss/secretKey"] = OssSecretKey;
            routes["/appPay/api/user/info/evritraVipSyncCondition"] = EvritraVipSyncCondition;
            routes["/appPay/api/user/info/evritraVipSync"] = EvritraVipSync;
            routes["/account/api/wx/officialAccount/ticket"] = OfficialAccountTicket;
            routes["/account/api/wx/officialAccount/scanStatus"] = OfficialAccountScanStatus;
            routes["/cloud-intermodal-core/api/v1/oauth/token"] = EvritraOAuth;
            routes["/cloud-intermodal-core/api/v1/pay/query/trade"] = EvritraQueryTrade;
            routes["/pay/orderquery"] = WeChatOrderQuery;
            routes["/gateway.do"] = AlipayGateway;
            routes["/appPay/api/alipay/order/pageSign"] = AlipayPageSign;
            routes["/appPay/api/user/info/theCancellation"] = Cancellation;
        }

        #region test calls
        /// <summary> Marks a trade paid: its buyer gets the uses or the VIP length it bought. </summary>
        public void MarkPaid(string tradeNo)
        {
            ServerTrade trade = Trades[tradeNo];
            trade.Paid = true;
            ServerAccount account = Accounts.Values.FirstOrDefault(a => a.UserId == trade.UserId || a.LoginId == trade.UserId);
            if (account == null) return;
            if (trade.UseCount > 0)
            {
                account.Uses.AddOrUpdate(trade.FunctionId, trade.UseCount, (k, v) => v + trade.UseCount);
                return;
            }
            account.IsVip = true;
            DateTime from = account.Expire > DateTime.Now ? account.Expire : DateTime.Now;
            // The length as TorlaVex.Common's ProductVipType gives it: 7 is a week, 13 and 14 are permanent, else months.
            switch (trade.VipMonths)
            {
                case 7: account.Expire = from.AddDays(7); break;
                case 13:
                case 14: account.Expire = new DateTime(2099, 12, 31); break;
                default: account.Expire = from.AddMonths(trade.VipMonths > 0 ? trade.VipMonths : 12); break;
            }
        }

        /// <summary> The official-account code of the given scene is scanned by the WeChat user openId. </summary>
        public void ScanOfficialAccountCode(string sceneStr, string openId)
        {
            officialCodes[sceneStr] = openId;
        }

        public ServerAccount FindAccount(string loginPlatform, string loginId)
        {
            return Accounts.TryGetValue(loginPlatform + ":" + loginId, out var account) ? account : null;
        }
        #endregion

        private ServerAccount GetOrCreateAccount(string platform, string loginId)
        {
            return Accounts.GetOrAdd(platform + ":" + loginId, k => new ServerAccount
            {
                UserId = "u" + Interlocked.Increment(ref counter),
                LoginPlatform = platform,
                LoginId = loginId,
                AccessToken = Guid.NewGuid().ToString("N"),
            });
        }

        private ServerAccount AccountByToken(string token)
        {
            return Accounts.Values.FirstOrDefault(a => token != null && a.AccessToken == token);
        }

        /// <summary> UPPER(MD5("noncestr=..&amp;timestamp=..&amp;key=" + salt)), as the client signs. </summary>
        private bool SignOk(JToken body)
        {
            return body != null && (string)body["sign"] == Md5Upper("noncestr=" + (string)body["noncestr"] + "&timestamp=" + (string)body["timestamp"] + "&key=" + Salt);
        }

        private static readonly ServerResponse SignError = ServerResponse.Json(new { succ = false, statusCode = 401, msg = "sign error" });

        private static object AccountMessage(ServerAccount account)
        {
            bool vip = account.IsVip && account.Expire > DateTime.Now;
            return new
            {
                succ = true,
                statusCode = 200,
                msg = "ok",
                time = UnixMilliseconds(),
                data = new
                {
                    isR = vip,
                    timeExpire = account.IsVip ? account.Expire.ToString("yyyy-MM-dd HH:mm:ss") : null,
                    accessToken = account.AccessToken,
                    userId = account.UserId,
                    functions = account.Uses.Select(u => new { functionId = u.Key, purchaseType = "times", useNumber = u.Value, timeExpired = (DateTime?)null, timeStart = (DateTime?)null }).ToArray(),
                },
            };
        }

        private ServerResponse Login(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            string platform = (string)body["loginPlatform"];
            string loginId = platform == "ALI" ? (string)body["aliUserId"] : (string)body["openId"];
            if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(loginId))
                return ServerResponse.Json(new { succ = false, statusCode = 400, msg = "login id missing" });
            return ServerResponse.Json(AccountMessage(GetOrCreateAccount(platform, loginId)));
        }

        private ServerResponse GetPrice(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            var wanted = body["functionIds"]?.Values<string>().ToList() ?? new List<string>();
            var prices = JArray.Parse(File.ReadAllText(Path.Combine(DataFolder, "prices.json")));
            var data = prices.Where(p => wanted.Count == 0 || wanted.Contains((string)p["functionId"])).ToArray();
            return ServerResponse.Json(new { succ = true, statusCode = 200, data });
        }

        /// <summary> The partner's order: a new trade (trade) or the caller's order number recorded (uploadOrder). </summary>
        private ServerResponse EvritraOrder(ServerRequest request, string partnerOrder)
        {
            JObject body = request.Json;
            string userId = (string)body["userId"], functionId = (string)body["functionId"];
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(functionId) || (string)body["partnerOrder"] == null)
                return ServerResponse.Json(new { succ = false, statusCode = 400, msg = "order incomplete" });
            string tradeNo = partnerOrder ?? "LX" + DateTime.Now.ToString("yyyyMMdd") + Interlocked.Increment(ref counter);
            Trades[tradeNo] = new ServerTrade { TradeNo = tradeNo, Channel = "LX", UserId = userId, FunctionId = functionId, Price = (double)body["price"], VipMonths = (int?)body["vipLength"] ?? 0 };
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = new { tradeNo, tradeUrl = "https://cloud-rest.lenovomm.com/cashier?tradeNo=" + tradeNo } });
        }

        private ServerResponse QrOrder(ServerRequest request, string channel)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            string userId = (string)body["userId"];
            if (string.IsNullOrEmpty(userId) || !double.TryParse((string)body["total_fee"], out double price))
                return ServerResponse.Json(new { succ = false, statusCode = 400, msg = "order incomplete" });
            string tradeNo = channel + DateTime.Now.ToString("yyyyMMdd") + Interlocked.Increment(ref counter);
            var function = body["functions"]?.FirstOrDefault();
            Trades[tradeNo] = new ServerTrade
            {
                TradeNo = tradeNo, Channel = channel, UserId = userId, Price = price,
                FunctionId = (string)function?["functionId"],
                UseCount = function == null ? 0 : int.Parse((string)function["buyCount"]),
                VipMonths = (int?)body["vipType"] ?? 0,
            };
            object data = channel == "WX"
                ? new { code_url = "weixin://wxpay/bizpayurl?pr=" + tradeNo, outTradeId = tradeNo }
                : (object)new { qr_code = "https://qr.alipay.com/" + tradeNo, out_trade_no = tradeNo };
            return ServerResponse.Json(new { succ = true, statusCode = 200, data, time = UnixMilliseconds() });
        }

        /// <summary> The merchant's sign of a trade query: sorted k=v&amp; of every field but sign, then the key. </summary>
        private string MerchantSign(IEnumerable<KeyValuePair<string, string>> fields)
        {
            var sorted = fields.Where(f => f.Key != "sign" && !string.IsNullOrEmpty(f.Value)).OrderBy(f => f.Key, StringComparer.Ordinal);
            return Md5Upper(string.Join("&", sorted.Select(f => f.Key + "=" + f.Value)) + "&key=" + MerchantKey);
        }

        private ServerResponse PassCheck(ServerRequest request, bool alipay)
        {
            JObject body = request.Json;
            if (!SignOk(body["verifyParams"])) return SignError;
            var fields = ((JObject)body["signParams"]).Properties()
                .Select(p => new KeyValuePair<string, string>(p.Name, p.Value.Type == JTokenType.Object ? p.Value.ToString(Formatting.None) : (string)p.Value));
            return ServerResponse.Json(new { succ = true, statusCode = 200, msg = MerchantSign(fields) });
        }

        private ServerResponse WeChatOrderQuery(ServerRequest request)
        {
            XElement xml = XElement.Parse(request.Body);
            var fields = xml.Elements().Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value)).ToList();
            if ((string)xml.Element("sign") != MerchantSign(fields))
                return ServerResponse.Xml("<xml><return_code>FAIL</return_code><return_msg>sign error</return_msg></xml>");
            string state = Trades.TryGetValue((string)xml.Element("out_trade_no") ?? "", out var trade) ? (trade.Paid ? "SUCCESS" : "NOTPAY") : "ORDERNOTEXIST";
            // Only return_code, result_code and trade_state are sent back, with no sign, unlike
            // WeChat Pay's order query, whose successful replies are signed.
            return ServerResponse.Xml($"<xml><return_code>SUCCESS</return_code><result_code>SUCCESS</result_code><trade_state>{state}</trade_state></xml>");
        }

        private ServerResponse AlipayGateway(ServerRequest request)
        {
            var fields = request.Query.AllKeys.Where(k => k != null).Select(k => new KeyValuePair<string, string>(k, request.Query[k])).ToList();
            // Checked with the same MD5 merchant sign as the WeChat query, and answered unsigned,
            // whereas the Alipay open API signs requests with RSA keys and returns a sign next to
            // the response.
            if (request.Query["sign"] != MerchantSign(fields))
                return ServerResponse.Json(new { alipay_trade_query_response = new { code = "40002", sub_msg = "invalid sign" } });
            string tradeNo = (string)JObject.Parse(request.Query["biz_content"] ?? "{}")["out_trade_no"];
            if (tradeNo == null || !Trades.TryGetValue(tradeNo, out var trade))
                return ServerResponse.Json(new { alipay_trade_query_response = new { code = "40004", sub_msg = "trade not exist" } });
            return ServerResponse.Json(new { alipay_trade_query_response = new { code = "10000", out_trade_no = tradeNo, trade_status = trade.Paid ? "TRADE_SUCCESS" : "WAIT_BUYER_PAY" } });
        }

        private ServerResponse ReduceUseNumber(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            ServerAccount account = AccountByToken((string)body["token"]);
            string functionId = (string)body["functionId"];
            if (account == null) return ServerResponse.Json(new { succ = false, statusCode = 401, msg = "token invalid" });
            bool used = false;
            account.Uses.AddOrUpdate(functionId ?? "", 0, (k, v) => { used = v > 0; return used ? v - 1 : v; });
            if (!used) return ServerResponse.Json(new { succ = false, statusCode = 403, msg = "no uses left" });
            return ServerResponse.Json(AccountMessage(account));
        }

        private ServerResponse UploadOrder(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            UploadedOrders.Enqueue(body);
            return ServerResponse.Json(new { succ = true, statusCode = 200, msg = "ok" });
        }

        private ServerResponse OssSecretKey(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body)) return SignError;
            string secret = Md5Upper((string)body["packageName"] + ":" + (string)body["ossKey"] + ":" + MerchantKey);
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = new { ossSecret = secret } });
        }

        private ServerResponse EvritraVipSyncCondition(ServerRequest request)
        {
            JObject body = request.Json;
            ServerAccount account = AccountByToken((string)body["accessToken"]);
            if (!SignOk(body) || account == null) return ServerResponse.Json(new { succ = false, statusCode = 401, msg = "token invalid" });
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = new { isSync = account.EvritraSynced } });
        }

        /// <summary> Moves the device account's VIP to the partner account, once. </summary>
        private ServerResponse EvritraVipSync(ServerRequest request)
        {
            JObject body = request.Json;
            ServerAccount account = AccountByToken((string)body["accessToken"]);
            string evritraId = (string)body["evritraId"];
            if (!SignOk(body) || account == null || string.IsNullOrEmpty(evritraId)) return ServerResponse.Json(new { succ = false, statusCode = 401, msg = "token invalid" });
            if (account.EvritraSynced) return ServerResponse.Json(new { succ = false, statusCode = 409, msg = "已同步过" });
            ServerAccount target = GetOrCreateAccount("LX", evritraId);
            if (account.IsVip && account.Expire > target.Expire)
            {
                target.IsVip = true;
                target.Expire = account.Expire;
            }
            account.IsVip = false;
            account.Expire = default;
            account.EvritraSynced = true;
            return ServerResponse.Json(new { succ = true, statusCode = 200, msg = "同步成功" });
        }

        private ServerResponse OfficialAccountTicket(ServerRequest request)
        {
            JObject body = request.Json;
            string scene = (string)body["sceneStr"];
            if (!SignOk(body) || string.IsNullOrEmpty(scene)) return SignError;
            officialCodes[scene] = null;
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = "ticket-" + scene });
        }

        private ServerResponse OfficialAccountScanStatus(ServerRequest request)
        {
            JObject body = request.Json;
            if (!SignOk(body) || !officialCodes.TryGetValue((string)body["sceneStr"] ?? "", out string openId))
                return ServerResponse.Json(new { succ = false, statusCode = 404, msg = "qrcode expired" });
            if (openId == null) return ServerResponse.Json(new { succ = true, statusCode = 200, data = (object)null });
            ServerAccount account = GetOrCreateAccount("WX", openId);
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = new { userId = account.UserId, openId, accessToken = account.AccessToken } });
        }

        /// <summary> The partner's OAuth: one partner id per user token. </summary>
        private ServerResponse EvritraOAuth(ServerRequest request)
        {
            string token = request.Headers["token"];
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty((string)request.Json["sign"]))
                return ServerResponse.Error(401, "token or sign missing");
            string id = evritraIds.GetOrAdd(token, t => "lx" + Interlocked.Increment(ref counter));
            return ServerResponse.Json(new { message = "success", data = id });
        }

        /// <summary> The Alipay subscription page of a logged-in user: its address carries the agreed amounts. </summary>
        private ServerResponse AlipayPageSign(ServerRequest request)
        {
            JObject body = request.Json;
            if (AccountByToken((string)body["accessToken"]) == null) return ServerResponse.Json(new { succ = false, statusCode = 401, msg = "token invalid" });
            string agreement = "SIGN" + Interlocked.Increment(ref counter);
            return ServerResponse.Json(new { succ = true, statusCode = 200, data = $"https://openapi.alipay.com/gateway.do?agreement_no={agreement}&first={body["firstTimePrice"]}&single={body["singleAmount"]}&period={body["period"]}" });
        }

        /// <summary> Closes the account of the token: it is removed. </summary>
        private ServerResponse Cancellation(ServerRequest request)
        {
            ServerAccount account = AccountByToken((string)request.Json["accessToken"]);
            if (account == null) return ServerResponse.Json(new { succ = false, statusCode = 401, msg = "token invalid" });
            Accounts.TryRemove(account.LoginPlatform + ":" + account.LoginId, out _);
            return ServerResponse.Json(new { succ = true, statusCode = 200, msg = "ok" });
        }

        private ServerResponse EvritraQueryTrade(ServerRequest request)
        {
            JObject body = request.Json;
            if (string.IsNullOrEmpty((string)body["sign"]) || !Trades.TryGetValue((string)body["tradeNo"] ?? "", out var trade))
                return ServerResponse.Json(new { message = "trade not exist" });
            return ServerResponse.Json(new { message = "success", data = new { payStatus = trade.Paid ? 1 : 0 } });
        }
    }
}
