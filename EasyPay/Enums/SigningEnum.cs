/*
 * Auto-renewal signing order: either pay first and then sign the contract, or sign first and then
 * pay.
 */
using System.ComponentModel;

namespace EasyPay.Enums
{
    /// <summary>
    /// 自动续费签约类型
    /// </summary>
    public enum SigningEnum
    {
        [Description("先付款后签约")]
        DeductionFirst = 0,
        [Description("先签约后付款")]
        SignTheContractFirst = 1
    }
}
