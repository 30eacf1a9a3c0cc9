/*
 * Tracks one payment QR code and asks its payment provider whether it has been paid. The
 * constructor fixes the provider and creates one RestClient, which every later query reuses. Once
 * QRcode, TradeNo and CheckPass are set, each UpdateStatusAsync call runs a blocking query to
 * WeChat Pay, Alipay or Evritra on the thread pool. It then maps the provider's answer onto
 * TradeStatus, which is the only state the queries change.
 */
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using TorlaVex.ServerCommunicate.JsonModel;
using TorlaVex.ServerCommunicate.JsonModel.EvritraChannel;
using TorlaVex.ServerCommunicate.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorlaVex.ServerCommunicate.CommonModel
{
    /// <summary>
    /// RestSharp fills trade_state by matching the property name to the field in the reply.
    /// </summary>
    public class TradeMsg
    {
        public string trade_state { get; set; }
    }

    public class TradeMsgAli
    {
        public Alipay_trade_query_response alipay_trade_query_response { get; set; }

        public class Alipay_trade_query_response
        {
            public string code { get; set; }
        }
    }

    public class QRcodeModel
    {
        #region 公有成员
        /// <summary>
        /// 二维码路径
        /// </summary>
        public string QRcode { get; set; }

        /// <summary>
        /// 交易单号
        /// </summary>
        public string TradeNo { get; set; }

        /// <summary>
        /// 校验值
        /// </summary>
        public string CheckPass { get; set; }
        
        /// <summary>
        /// 交易状态
        /// </summary>
        public TradeStatus TradeStatus { get; private set; } = TradeStatus.NotPay;

        public int Price { get; set; }
        #endregion

        #region 私有成员
        private string WCQueryTradeUrl = "https://api.mch.weixin.qq.com/pay/orderquery";
        private string AliQueryTradeUrl = "https://openapi.alipay.com/gateway.do?";
        private string EvritraQueryTradeUrl = "https://cloud-rest.lenovomm.com/cloud-intermodal-core/api/v1/pay/query/trade";
        /// <summary>
        /// Only when this is true does UpdateStatusAsync query Evritra; otherwise an Evritra
        /// account is never polled here.
        /// </summary>
        private bool payWithoutLogin;
        private RestClient restClient;
        private AccountCategory account;
        #endregion

        #region 公有方法

        public QRcodeModel(AccountCategory accountModel, bool payWithoutLogin)
        {
            account = accountModel;
            this.payWithoutLogin = payWithoutLogin;
            restClient = new RestClient();
        }

        /// <summary>
        /// The query methods block inside Task.Run, so the returned task completes only after the
        /// query has finished, and any network or parse exception faults that task. For any other
        /// account, or for Evritra with payWithoutLogin false, nothing runs and TradeStatus keeps
        /// its value.
        /// </summary>
        public Task UpdateStatusAsync()
        {
            return Task.Run(() =>
            {
                // WeChat and Alipay are queried with CheckPass; Evritra is queried with TradeNo.
                if (account == AccountCategory.WeChat)
                    QueryWcTradeStatusAsync(CheckPass);
                else if (account == AccountCategory.Alipay)
                    QueryAliTradeStatusAsync(CheckPass);
                else if (account == AccountCategory.Evritra && payWithoutLogin)
                    QueryEvritraTradeStatusAsync(TradeNo);
            });
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 查询微信支付交易状态
        /// </summary>
        /// <param name="tradeNo"></param>
        private void QueryWcTradeStatusAsync(string tradeNo)
        {
            RestRequest request = new RestRequest(WCQueryTradeUrl);
            // CheckPass is sent unchanged as the whole XML request body.
            request.AddParameter("text/xml", tradeNo, ParameterType.RequestBody);
            var msg = restClient.Post<TradeMsg>(request);
            // "USERPAYING" keeps NotPay. "PAYERROR", any unlisted value and null all fall through
            // to Closed.
            switch (msg.Data.trade_state)
            {
                case "SUCCESS":
                    TradeStatus = TradeStatus.Success;
                    break;
                case "NOTPAY":
                case "ACCEPT":
                case "USERPAYING":
                    TradeStatus = TradeStatus.NotPay;
                    break;
                case "PAYERROR":
                default:
                    TradeStatus = TradeStatus.Closed;
                    break;
            }
        }

        /// <summary>
        /// 查询支付宝交易状态
        /// </summary>
        /// <param name="tradeNo"></param>
        /// <returns></returns>
        private void QueryAliTradeStatusAsync(string tradeNo)
        {
            // CheckPass is appended to the gateway URL as it stands, so it must already be the
            // complete query string.
            RestRequest request = new RestRequest(AliQueryTradeUrl + tradeNo);
            var msg = restClient.Post(request);

            JObject jobj = JObject.Parse(msg.Content);
            // The ?. handles a reply without alipay_trade_query_response, and a missing
            // trade_status also casts to null. Both cases give NotPay; any value other than
            // TRADE_SUCCESS or WAIT_BUYER_PAY gives Closed.
            var trade_state = (string)jobj["alipay_trade_query_response"]?["trade_status"];
            switch (trade_state)
            {
                case "TRADE_SUCCESS":
                    TradeStatus = TradeStatus.Success;
                    break;
                case "WAIT_BUYER_PAY":
                case null:
                    TradeStatus = TradeStatus.NotPay;
                    break;
                default:
                    TradeStatus = TradeStatus.Closed;
                    break;
            }
        }

        /// <summary>
        /// 查询联想交易状态
        /// </summary>
        /// <param name="tradeNo"></param>
        /// <returns></returns>
        private void QueryEvritraTradeStatusAsync(string tradeNo)
        {
            RestRequest request = new RestRequest(EvritraQueryTradeUrl);
            var modelBase = new LoginBaseJsonModel();
            // Round-tripping the base model through JSON turns its properties into a key-sorted
            // string map. Its sign key arrives with a null value.
            var queryModel = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(modelBase));
            queryModel.Add("tradeNo",tradeNo);
            // The indexer replaces the existing sign key, where Add would throw. It runs after
            // tradeNo is added, so SignGen receives the map with tradeNo already in it.
            queryModel["sign"] = SignGen.CreateRequestMySign(queryModel);
            request.AddJsonBody(queryModel);

            var resp = restClient.Post(request);
            JObject jobj = JObject.Parse(resp.Content);
            // If message is not "success" in any casing, TradeStatus stays as it was. This path
            // only ever sets Success (payStatus 1) or NotPay, never Closed.
            if ("success".Equals((string)jobj["message"], System.StringComparison.OrdinalIgnoreCase))
            {
                var paid = (int)jobj["data"]["payStatus"] == 1;
                TradeStatus = paid ? TradeStatus.Success : TradeStatus.NotPay;
            }
        }
        #endregion
    }
}
