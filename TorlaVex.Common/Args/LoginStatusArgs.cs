using System;

namespace TorlaVex.Common.Args
{
    /// <summary> 登录状态 </summary>
    public enum LoginStatus
    {
        /// <summary> 未登录或已退出 </summary>
        Logout,
        /// <summary> 登录二维码已生成，等待扫码 </summary>
        WaitingScan,
        /// <summary> 已登录 </summary>
        Logined,
        /// <summary> 登录失败（二维码过期或服务器拒绝） </summary>
        Failed,
    }

    public class LoginStatusArgs : EventArgs
    {
        public LoginStatusArgs(LoginStatus loginStatus, string qrcode = null)
        {
            LoginStatus = loginStatus;
            Qrcode = qrcode;
        }

        public LoginStatus LoginStatus { get; }

        /// <summary> 等待扫码时要显示的登录二维码内容 </summary>
        public string Qrcode { get; }
    }
}
