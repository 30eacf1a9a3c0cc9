/*
 * Holds a signed-in account as the rest of the program sees it, together with the per-product
 * entitlements attached to it. The setters are internal, so only code in this assembly can fill an
 * AccountModel.
 */
using System;

namespace TorlaVex.ServerCommunicate.CommonModel
{
    public class AccountModel
    {
        public string LoginId { get; internal set; }

        public string Id { get; internal set; }

        public bool IsVip { get; internal set; }

        public DateTime Expired { get; internal set; }

        public string Token { get; internal set; }

        public Function[] Functions { get; internal set; }
    }

    /// <summary>
    /// One entitlement. Its setters are public, and its start and expiry dates are nullable, so an
    /// entry may carry neither.
    /// </summary>
    public class Function
    {
        /// <summary>
        /// 绑定方式
        /// </summary>
        public string PurchaseType { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime? DateExpired { get; set; }

        /// <summary>
        /// 剩余使用次数
        /// </summary>
        public int UseNumber { get; set; }

        /// <summary>
        /// 产品Id
        /// </summary>
        public string FunctionId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? TimeStart { get; set; }
    }
}
