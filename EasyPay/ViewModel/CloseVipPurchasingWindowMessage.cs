/*
 * Declares an empty class whose instances carry no data or behavior.
 */
namespace EasyPay.ViewModel
{
    public class CloseVipPurchasingWindowMessage
    {

    }
}
