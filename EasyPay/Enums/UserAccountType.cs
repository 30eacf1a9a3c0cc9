/*
 * Holds two enums: the account's platform type (third-party or Microsoft Store) and the membership
 * tier a user holds.
 */
using System.ComponentModel;



namespace EasyPay.Enums
{
    /// <summary>
    /// 用户账户类型
    /// </summary>
    public enum UserAccountType
    {
        /// <summary>
        /// Nation is 0 and Mircosoft is 1, from implicit numbering.
        /// </summary>
        [Description("第三方平台用户类型")]
        Nation,
        [Description("微软商店平台用户类型")]
        Mircosoft
    }

    /// <summary>
    /// 会员类型
    /// </summary>
    public enum VipType
    {
        /// <summary>
        /// After this value the numbers count up in declaration order, so PermanentVip is 3 and
        /// None is 8. The three enterprise tiers share one Description and differ only by the node
        /// count in their names.
        /// </summary>
        [Description("企业年度会员")]
        EnterpriseYearVip_100Platform=0,//企业年度会员-100节点
        [Description("企业年度会员")]
        EnterpriseYearVip_50Platform,//企业年度会员-50节点
        [Description("企业年度会员")]
        EnterpriseYearVip_30Platform,//企业年度会员-30节点
        [Description("永久会员")]
        PermanentVip,//永久会员
        [Description("年度会员")]
        YearVip,//年度会员
        [Description("季度会员")]
        QuarterVip,//季度会员
        [Description("月度会员")]
        MonthVip,//月度会员
        [Description("功能次数")]
        TimesVip,//功能次数
        [Description("非会员")]
        None,//非会员
    }
}
