/*
 * Holds one generated payment code together with its login type, order result, purchase item,
 * creation time and whether the purchase was reported.
 */
using System;
using EasyPay.Enums;

namespace EasyPay.Model
{
    /// <summary> 已生成的支付二维码，供短时间内重复使用 </summary>
    public class QRCodeModel
    {
        public LoginType CurrentLoginType { get; set; }

        public PayResult PayResult { get; set; }

        public PurchaseItem PurchaseItem { get; set; }

        public DateTime CreatTime { get; set; }

        /// <summary> 购买是否已上报 </summary>
        public bool IsReported { get; set; }
    }
}
