namespace EasyPay.Tool
{
    /// <summary>
    /// 缓存数据接口
    /// </summary>
    public interface LocalData
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>值</returns>
        string GetValue(string key);

        /// <summary>
        /// 设置值
        /// </summary>
        void SetValue(string key, string value);

        /// <summary>
        /// 移除值
        /// </summary>
        void RemoveValue(string key);
    }
}
