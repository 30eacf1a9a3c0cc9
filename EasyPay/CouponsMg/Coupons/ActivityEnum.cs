namespace CouponsMg.Coupons
{
    /// <summary>
    /// Values are set explicitly so stored or sent numbers stay stable; add new campaigns with new
    /// numbers.
    /// </summary>
    public enum ActivityEnum
    {
        //没有参与到活动
        Ordinary = 0,

        //双十一活动
        Double11 = 1,

        //双十二活动
        Double12 = 2,

        //周年庆活动
        AnniversaryCelebration = 3,

        //支付宝订阅活动
        AlipaySubscription = 4,

        //LY618普通活动
        LY618_Ordinary = 5,

        //LY618盲盒活动
        LY618_BlindBox = 6,

        //关怀老用户活动
        OldUser = 7,
        //LY618红包雨活动
        LY618Activity_RedRain = 8
    }
}
