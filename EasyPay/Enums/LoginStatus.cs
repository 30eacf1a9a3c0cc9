using System.ComponentModel;

namespace EasyPay.Enums
{
    /// <summary>
    /// There are no explicit values, so Loading is 0 and is also the default; reordering changes
    /// the stored numbers.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// 加载中
        /// </summary>
        [Description("登陆中")]
        Loading,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("登陆成功")]
        Suc,

        /// <summary>
        /// 失败
        /// </summary>
        [Description("登陆失败")]
        Fail
    }
}
