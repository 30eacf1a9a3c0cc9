/*
 * Payment methods, each with a Chinese Description label: WeChat Pay is 0, Alipay is 1.
 */
using System.ComponentModel;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 支持的支付方式
    /// </summary>
    public enum PayType
    {
        [Description("微信支付")]
        WeCahat=0,
        [Description("支付宝")]
        AliPay=1
    }
}
