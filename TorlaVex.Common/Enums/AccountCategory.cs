/*
 * Platforms an account logs in or pays with; AccountManager uses Alipay, WeChat and Evritra.
 */
namespace TorlaVex.Common.Enums
{
    /// <summary> 账户类型：登录或支付所用的平台 </summary>
    public enum AccountCategory
    {
        Alipay,
        WeChat,
        Evritra,
        WPSDAPP,
    }
}
