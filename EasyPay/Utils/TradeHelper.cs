/*
 * Asks the server-communication layer for an order's pay status and maps the answer to this
 * module's TradeStatus by name.
 */
using System;
using System.Threading.Tasks;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using TorlaVex.Account;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate.CommonModel;

namespace EasyPay.Utils
{
    public static class TradeHelper
    {
        /// <summary>
        /// 查询订单的支付状态：微信、支付宝订单先向服务器取校验参数，再向支付平台查询；查询失败时为未支付
        /// </summary>
        public static async Task<Tool.TradeStatus> QueryTradeStatusAsync(LoginType payWay, string tradeNo, PurchaseItem item)
        {
            try
            {
                var server = AccountManager.Instance.ServerCommunicate;
                // ALI maps to Alipay, EvritraLY to the partner category, and every other pay way
                // to WeChat.
                var category = payWay == LoginType.ALI ? AccountCategory.Alipay : payWay == LoginType.EvritraLY ? AccountCategory.Evritra : AccountCategory.WeChat;
                var model = new QRcodeModel(category, category == AccountCategory.Evritra) { TradeNo = tradeNo };
                if (category != AccountCategory.Evritra)
                {
                    string userId = UserAccountHelper.DefaultAccount?.User?.ShowName;
                    // Non-partner queries first fetch a check value for the user and order on a
                    // worker thread. The partner query skips this step.
                    model.CheckPass = await Task.Run(() => server.GetCheckPass(userId, tradeNo, category));
                }
                await model.UpdateStatusAsync();
                // Converted by enum name, so each library status needs a TradeStatus member with
                // the same name. A missing name makes Enum.Parse throw, and the catch then returns
                // NotPay.
                return (Tool.TradeStatus)Enum.Parse(typeof(Tool.TradeStatus), model.TradeStatus.ToString());
            }
            catch (Exception)
            {
                return Tool.TradeStatus.NotPay;
            }
        }
    }
}
