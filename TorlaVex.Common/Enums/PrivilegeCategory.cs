/*
 * Membership tiers, plus a parser that turns the server's buyCount text into one of them.
 */
namespace TorlaVex.Common.Enums
{
    /// <summary> 会员类型 </summary>
    public enum PrivilegeCategory
    {
        VIP = 0,
        SVIP = 1,
        AI = 2,
    }

    public static class PrivilegeCategoryHelper
    {
        /// <summary> 服务器价格项的 buyCount 转为会员类型，未知的值按普通会员 </summary>
        public static PrivilegeCategory ToPrivilegeCategory(string value)
        {
            // Text that is not an integer, or names no member, falls back to VIP: "2" gives AI,
            // while "5" or "abc" gives VIP.
            if (int.TryParse(value, out int number) && System.Enum.IsDefined(typeof(PrivilegeCategory), number))
                return (PrivilegeCategory)number;
            return PrivilegeCategory.VIP;
        }
    }
}
