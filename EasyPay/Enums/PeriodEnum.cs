namespace EasyPay.Enums
{
    /// <summary>
    /// 支持的周期
    /// </summary>
    public enum PeriodEnum
    {
        /// <summary>
        /// Explicit values keep DAY at 0, which is also the default for an unset field.
        /// </summary>
        DAY =0,//按天
        MONTH =1,//按月
    }
}
