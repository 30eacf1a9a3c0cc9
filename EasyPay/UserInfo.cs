/*
 * Holds a user's account and VIP data and round-trips it through one "-+-"-separated string for
 * the local cache: ToString writes the name, show name, VIP flag, expiry and update ticks, and
 * ToUserInfo parses them back. The functions, VIP type, remaining number and cache expiry are not
 * in the string, so they return to their defaults after a cache load.
 */
using System;
using System.Collections.Generic;

namespace EasyPay
{
    public class UserInfo
    {
        public string UserName { get => userName; set => userName = value; }

        public bool IsVIP { get; set; }

        /// <summary>
        /// True only when ExpiredDate parses and falls on or after a fixed far-future cutoff; an
        /// empty or unparsable date gives false.
        /// </summary>
        public bool IsForeverVIP {
            get {
                if (string.IsNullOrEmpty(this.ExpiredDate))
                {
                    return false;
                }
                else {
                    try
                    {
                        DateTime date = Convert.ToDateTime(this.ExpiredDate);
                        DateTime fDate = Convert.ToDateTime("2098-12-30 00:00:00");
                        return date.CompareTo(fDate) >= 0;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }



        public int UserRemainingNumber { get; set; }

        public string ExpiredDate { get; set; }

        /// <summary>
        /// 缓存过期时间
        /// </summary>
        public string CacheExpireDate { get; set; }

        public Dictionary<string, string>[] functions { get; set; }

        public string ShowName { get => showName; set => showName = value; }

        public EasyPay.Enums.VipType CurrentVipType { get; set; } = EasyPay.Enums.VipType.None;

        //创建时间
        public DateTime UpdateDate { get; internal set; } = DateTime.Now;

        private string userName;
        private string showName;

        public override string ToString()
        {
            return $"{UserName}-+-{ShowName}-+-{IsVIP}-+-{ExpiredDate}-+-{UpdateDate.Ticks}";
        }

        public static UserInfo ToUserInfo(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
            {
                // Groups in order: name, show name, true or false in any case, an expiry that
                // starts as yyyy-MM-dd or is at most one character, and ticks of 18 or more
                // digits.
                var reg = new System.Text.RegularExpressions.Regex($"(.*)\\-\\+\\-(.*)\\-\\+\\-(false|true)\\-\\+\\-(\\d{{4}}-\\d{{2}}-\\d{{2}}.*|.?)\\-\\+\\-(\\d{{18,}})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var match = reg.Match(s);
                if (match.Success)
                {
                    if (!string.IsNullOrEmpty(match.Groups[4].Value))
                    {
                        // Parsing a non-empty expiry also turns off the uninstall-coupon popup
                        // flag.
                        UserAccountHelper.IsPopUninstallCouponWindow = false;
                    }
                    return new UserInfo()
                    {
                        UserName = match.Groups[1].Value,
                        ShowName = match.Groups[2].Value,
                        ExpiredDate = match.Groups[4].Value,
                        UpdateDate = new DateTime(long.Parse(match.Groups[5].Value)),
                        IsVIP = (!string.IsNullOrWhiteSpace(match.Groups[3].Value) && bool.Parse(match.Groups[3].Value))
                    };
                }
            }
            return null;
        }
    }
}
