/*
 * Forwards only paid status changes from the payment SDK's event to whichever action was set last.
 * All other status changes are ignored.
 */
using System;
using SDK360Pay;

namespace EasyPay.Utils
{
    /// <summary> 360 支付 SDK 的支付结果转给当前的挽留弹窗 </summary>
    public static class _360SDKTool
    {
        /// <summary> 支付成功时调用；每个弹窗打开时替换 </summary>
        public static Action<PayStatusChangedEventArgs> PaySuccessAction { get; set; }

        public static void Sdk360PayHelper_PayStatusChanged(object sender, PayStatusChangedEventArgs e)
        {
            if (e.IsPaid)
            {
                PaySuccessAction?.Invoke(e);
            }
        }
    }
}
