/*
 * Payment states onto which QRcodeModel maps each provider's trade status.
 */
namespace TorlaVex.ServerCommunicate.CommonModel
{
    /// <summary>
    /// 交易状态
    /// </summary>
    public enum TradeStatus
    {
        Success,
        NotPay,
        Closed
    }
}
