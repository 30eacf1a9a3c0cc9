namespace DLLErrorRepairCommon.ViewModels
{
    /// <summary> 当前用户 </summary>
    public class UserVm
    {
        public static UserVm Default { get; } = new UserVm();

        /// <summary> 支付模块当前账户的用户 Id；未登录时为空字符串 </summary>
        public string UserID => EasyPay.UserAccountHelper.DefaultAccount?.User?.ShowName ?? "";
    }
}
