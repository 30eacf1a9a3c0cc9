/*
 * Platforms the payment code supports: Microsoft Store (uwp) or third-party (win32).
 */
using System.ComponentModel;

namespace EasyPay.Enums
{
    /// <summary>
    /// 支持的平台
    /// </summary>
    public enum Platform
    {
        [Description("微软商店")]
        uwp=0,
        [Description("第三方平台")]
        win32=1
    }
}
