/*
 * Keeps the don't-remind option in the shared local store. The value is read once, when Default is
 * first created, and written back only when Save is called.
 */
using EasyPay.Tool;

namespace EasyPay.Properties
{
    /// <summary> 模块的用户设置，保存在本地存储 </summary>
    public class Settings
    {
        public static Settings Default { get; } = new Settings();

        /// <summary> 会员弹窗不再提醒 </summary>
        public bool NotRemindAgain { get; set; } = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue(nameof(NotRemindAgain)) == bool.TrueString;

        public void Save()
        {
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue(nameof(NotRemindAgain), NotRemindAgain.ToString());
        }
    }
}
