/*
 * Opens the partner cashier for one item. Each call makes a fresh order number, converts the paid
 * price to fen, builds a channel and time string, and registers a callback in _callbacks before
 * handing everything to ServerCommunicate. The callback stays referenced until the cashier
 * reports. It then removes itself and passes success, the order number and the item to the caller.
 */
using System;
using System.Collections.Concurrent;
using TorlaVex.Common.Enums;
using TorlaVex.Payment.Model;
using TorlaVex.ServerCommunicate;

namespace TorlaVex.Payment
{
    /// <summary>
    /// 合作方收银台支付：先把订单上报服务器，再弹出收银台；支付结果经回调返回。调用方须先设置 ServerCommunicate。
    /// </summary>
    public class PaymentManager
    {
        public static PaymentManager Instance { get; } = new PaymentManager();

        public ServerCommunicateManager ServerCommunicate { get; set; }

        /// <summary> 收银台回调在支付结束前须保持引用 </summary>
        private readonly ConcurrentDictionary<string, LYSDK_PAYSTATUS_CALLBACK> _callbacks = new ConcurrentDictionary<string, LYSDK_PAYSTATUS_CALLBACK>();

        private PaymentManager()
        {
        }

        /// <summary> 以合作方账户弹出收银台；订单上报失败时返回 false </summary>
        public bool PopUpLyPay(IntPtr winHandle, PrivilegeItem item, string accountId, string token, DataServicesPlatform channel,
            DateTime installTime, DateTime updateTime, Action<bool, string, PrivilegeItem> payCallback)
        {
            string orderNo = NewOrderNo();
            // Any return value other than -100 counts as success.
            return ServerCommunicate.PopUpLyPay(orderNo, accountId, token, item.FunctionId, item.DiscountPrice, Prices(item), item.Title, item.VipType,
                Time(channel, installTime, updateTime), winHandle, Callback(orderNo, item, payCallback)) != -100;
        }

        /// <summary> 以设备账户弹出收银台；订单上报失败时返回 false </summary>
        public bool PopUpLyPayByDevice(IntPtr winHandle, PrivilegeItem item, string accountId, string token, DataServicesPlatform channel,
            DateTime installTime, DateTime updateTime, Action<bool, string, PrivilegeItem> payCallback)
        {
            string orderNo = NewOrderNo();
            return ServerCommunicate.PopUpLyPayByDevice(accountId, orderNo, accountId, token, item.FunctionId, item.DiscountPrice, Prices(item), item.Title, item.VipType,
                Time(channel, installTime, updateTime), winHandle, Callback(orderNo, item, payCallback)) != -100;
        }

        /// <summary> 收银台返回 0 表示已支付 </summary>
        private LYSDK_PAYSTATUS_CALLBACK Callback(string orderNo, PrivilegeItem item, Action<bool, string, PrivilegeItem> payCallback)
        {
            // Removes itself first, so each order's entry is dropped on its first report. Code 0
            // means success, and an empty order number from the cashier falls back to the local
            // one.
            LYSDK_PAYSTATUS_CALLBACK callback = (code, order) =>
            {
                _callbacks.TryRemove(orderNo, out _);
                payCallback?.Invoke(code == 0, string.IsNullOrEmpty(order) ? orderNo : order, item);
            };
            _callbacks[orderNo] = callback;
            return callback;
        }

        /// <summary>
        /// Going through decimal avoids binary error: 19.9 as a double times 100 is 1989.999…,
        /// which would truncate to 1989, while decimal gives exactly 1990. Fractions of a fen are
        /// cut, not rounded.
        /// </summary>
        private static string Prices(PrivilegeItem item) => ((int)((decimal)item.DiscountPrice * 100)).ToString();

        private static string Time(DataServicesPlatform channel, DateTime installTime, DateTime updateTime)
        {
            // The channel enters by name, for example "Standard:", followed by the install and
            // update times to the second, joined by a dash.
            return $"{channel}:{installTime:yyyy-MM-dd HH:mm:ss}-{updateTime:yyyy-MM-dd HH:mm:ss}";
        }

        /// <summary>
        /// 17 timestamp digits down to milliseconds, plus a random number from 1000 to 9998, for 21
        /// digits in all.
        /// </summary>
        private static string NewOrderNo() => DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999);
    }
}
