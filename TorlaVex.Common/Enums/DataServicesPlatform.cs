/*
 * Release channels. Implicit values count up from Standard = 0, so WPS is 2 and
 * com_nativeiOSPut_app is 10, while QH360LY jumps to 19.
 */
namespace TorlaVex.Common.Enums
{
    /// <summary>
    /// 发布渠道。名称即数据约定（上报与配置以 ToString() 为键），QH360LY 的值为 19。
    /// </summary>
    public enum DataServicesPlatform
    {
        Standard = 0,
        HW,
        WPS,
        QH360,
        PaoWan,
        AWSChina,
        EvritraIntermodal,
        Qh360ConvertUwp,
        Qh360LongyiUwpGift,
        Qh360LongyiDllRepair,
        com_nativeiOSPut_app,
        QH360LY = 19,
    }
}
