namespace DLLErrorRepairCommon.Windows
{
    /// <summary>
    /// 关闭VIP界面消息。
    /// </summary>
    public class CloseVipPurchasingWindowMessage
    {
    }
}
