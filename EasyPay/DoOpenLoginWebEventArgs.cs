using System;

namespace EasyPay
{
    /// <summary>
    /// 打开登陆Web页面参数
    /// </summary>
    public class DoOpenLoginWebEventArgs : EventArgs
    {
        /// <summary>
        /// 登陆URL连接
        /// </summary>
        public string LoginUrl { get; set; }

        /// <summary>
        /// 自行打开窗口操作，接受一个登陆URL参数，返回处理结果
        /// </summary>
        public Func<string, bool?> ShowCustomWindow { get; set; }
        
    }
}
