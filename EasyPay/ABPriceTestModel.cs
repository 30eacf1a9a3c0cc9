namespace EasyPay
{
    /// <summary> 价格测试配置中的一组价格 </summary>
    public class ABPriceModel
    {
        public string price { get; set; }

        public string orginPrice { get; set; }

        public string discount { get; set; }
    }

    /// <summary> 价格测试配置（ABTest 下载的价格 JSON） </summary>
    public class ABPriceTestModel
    {
        /// <summary> 挽留弹窗的价格 </summary>
        public ABPriceModel retain { get; set; }
    }
}
