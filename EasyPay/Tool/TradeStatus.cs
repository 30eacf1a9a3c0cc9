namespace EasyPay.Tool
{
    /// <summary>
    /// 交易状态
    /// </summary>
    public enum TradeStatus
    {
        /// <summary>
        /// 交易已经关闭
        /// </summary>
        Closed,
        /// <summary>
        /// 未支付
        /// </summary>
        NotPay,
        /// <summary>
        /// 交易成功
        /// </summary>
        Success,
    }
}
