using System.ComponentModel;

namespace EasyPay.Enums
{
    /// <summary>
    /// 特权状态
    /// </summary>
    public enum PrivilegeStatus
    {
        /// <summary>
        /// 加载中
        /// </summary>
        [Description("加载中")]
        Loading,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("加载成功")]
        Suc,

        /// <summary>
        /// 失败
        /// </summary>
        [Description("加载失败")]
        Fail
    }
}
