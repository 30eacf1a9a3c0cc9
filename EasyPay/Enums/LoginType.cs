using System.ComponentModel;

namespace EasyPay.Enums
{
    /// <summary>
    /// 登录类型(不完全)
    /// </summary>
    public enum LoginType
    {
        /// <summary>
        /// The numbering is implicit: EvritraLY 0, Wechat 1, ALI 2, MachineCode 3. These numbers
        /// do not match PayType.
        /// </summary>
        [Description("联想账户")]
        EvritraLY,
        [Description("微信")]
        Wechat,
        [Description("支付宝")]
        ALI,
        [Description("机械码")]
        MachineCode,
    }

    /// <summary>
    /// 登录方式
    /// </summary>
    public enum LoginWay
    {
        [Description("阿里微信第三方")]
        AlipayOrWechat,
        [Description("联想sdk")]
        EvritraSDK
    }
}
