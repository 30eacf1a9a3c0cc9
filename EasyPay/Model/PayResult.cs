using EasyPay.Enums;

namespace EasyPay.Model
{
    /// <summary> 下单结果 </summary>
    public class PayResult
    {
        public bool IsSuccess { get; set; }

        /// <summary> 成功时为支付二维码的内容，失败时为原因 </summary>
        public string SuccessMessage { get; set; }

        /// <summary> 订单号 </summary>
        public string PurchaseOrder { get; set; }

        public UserAccountType UserAccountType { get; set; }

        /// <summary> 支付金额（元） </summary>
        public double PayAmount { get; set; }
    }
}
