/*
 * Holds one function's account-based usage record: purchase type, optional start and expiry times,
 * use count and function id.
 */
using System;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    /// <summary>
    /// 基于账号的功能使用情况信息
    /// </summary>
    public class AccountBaseJsonFunctionModel
    {

        public string purchaseType { get; set; }

        public DateTime? timeExpired { get; set; }
        public int useNumber { get; set; }
        public string functionId { get; set; }
        public DateTime? timeStart { get; set; } = null;
    }
}
