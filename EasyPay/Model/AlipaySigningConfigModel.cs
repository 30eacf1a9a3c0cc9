using EasyPay.Enums;

namespace EasyPay.Model
{
    /// <summary> 支付宝签约（周期扣款）配置 </summary>
    public class AlipaySigningConfigModel
    {
        public string Name { get; set; }

        public SigningEnum SigningModel { get; set; }

        public PeriodEnum PeriodType { get; set; }

        /// <summary> 扣款周期 </summary>
        public string Period { get; set; }

        /// <summary> 首期金额 </summary>
        public double FirstTimePrice { get; set; }

        /// <summary> 每期金额 </summary>
        public double SingleAmount { get; set; }

        public string OriginalPrice { get; set; }
    }
}
