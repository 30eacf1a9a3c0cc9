/*
 * Keeps the one current account and changes it by QR-scan login, device-id login, automatic login
 * from a remembered file, refresh, or logout. Logins fetch an AccountModel from ServerCommunicate,
 * convert it with ToAccountInfo and hand it to SetLogin. SetLogin stores the account, writes the
 * remember file when asked and raises LoginStatusChanged; every failure reaches SetLogin with
 * null. Only scan login writes that file; LoginByAuto replays it through Lookup, and Logout
 * deletes it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TorlaVex.Account.Model;
using TorlaVex.Common.Args;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using TorlaVex.ServerCommunicate.CommonModel;
using TorlaVex.ServerCommunicate.JsonModel;

namespace TorlaVex.Account
{
    /// <summary>
    /// 当前账户：扫码登录、设备登录、自动登录、退出与刷新，均通过 ServerCommunicateManager 向应用服务器查询。
    /// 调用方须先设置 ServerCommunicate。
    /// </summary>
    public class AccountManager
    {
        /// <summary>
        /// These codes are stored as AccountInfo.LoginType and in the remember file. Lookup
        /// switches on them and treats any unknown code as WeChat.
        /// </summary>
        private const string LoginTypeWeChat = "WX";
        private const string LoginTypeAlipay = "ALI";
        private const string LoginTypeDevice = "Device";
        private const string LoginTypeEvritra = "LX";

        /// <summary> 扫码状态的查询间隔 </summary>
        private static readonly TimeSpan ScanPollInterval = TimeSpan.FromSeconds(1);
        /// <summary> 登录二维码的有效时间 </summary>
        private static readonly TimeSpan ScanTimeout = TimeSpan.FromMinutes(5);

        /// <summary> 上次登录的方式与标识，供下次启动自动登录 </summary>
        private static readonly string LastLoginFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TorlaVex", "LastLogin.txt");

        public static AccountManager Instance { get; } = new AccountManager();

        public event EventHandler<LoginStatusArgs> LoginStatusChanged;

        /// <summary> 与应用服务器通信的客户端，由调用方创建 </summary>
        public ServerCommunicateManager ServerCommunicate { get; set; }

        /// <summary> 设备号，默认由机器名生成 </summary>
        public string DeviceId { get; set; } = Md5(Environment.MachineName);

        /// <summary>
        /// A new AccountInfo has Id "0", the not-logged-in marker that RefreshCurrentAccount
        /// checks.
        /// </summary>
        public AccountInfo CurrentAccount { get; private set; } = new AccountInfo();

        /// <summary> 合作方账户 Id </summary>
        public string EvritraId { get; private set; }

        /// <summary> 合作方账户的令牌 </summary>
        public string EvritraToken { get; private set; }

        private AccountManager()
        {
        }

        /// <summary>
        /// 扫码登录：显示公众号登录二维码，扫码后按微信 openId 登录；合作方渠道用扫码所得的令牌登录合作方账户。
        /// </summary>
        public async Task<bool> LoginByManual(AccountCategory category = AccountCategory.WeChat)
        {
            try
            {
                WxOfficialQrcodeData qrcode = ServerCommunicate.GetWxOfficialAccountQrcode();
                if (qrcode == null)
                {
                    // A missing QR code raises Failed directly rather than through SetLogin.
                    OnLoginStatusChanged(LoginStatus.Failed);
                    return false;
                }
                OnLoginStatusChanged(LoginStatus.WaitingScan, qrcode.Qrcode);
                // Polls every second until the state leaves Unscan or five minutes pass, so about
                // 300 queries at most; each query runs on a pool thread.
                DateTime deadline = DateTime.Now + ScanTimeout;
                WxOfficialQrcodeUserData scan;
                do
                {
                    await Task.Delay(ScanPollInterval);
                    scan = await Task.Run(() => ServerCommunicate.GetWxOfficialAccountQrcodeState(qrcode.SignData));
                }
                while (scan.State == LoginQrcodeState.Unscan && DateTime.Now < deadline);

                AccountInfo account = null;
                // Any other final state, including Unscan at the deadline, leaves account null, so
                // SetLogin raises Failed and returns false.
                if (scan.State == LoginQrcodeState.Scanned)
                {
                    // The Evritra category logs in with the scan's access token and records
                    // EvritraId and EvritraToken. Any other category looks up the WeChat openId.
                    account = await Task.Run(() => category == AccountCategory.Evritra
                        ? LoginEvritra(scan.AccessToken)
                        : ToAccountInfo(ServerCommunicate.GetTorlavexAccountById(scan.OpenId, AccountCategory.WeChat), LoginTypeWeChat));
                }
                // Only this path passes remember as true, so LoginByAuto can replay a scan login
                // later.
                return SetLogin(account, true);
            }
            catch (Exception)
            {
                // Any exception, including one thrown while polling, ends as Failed and false.
                return SetLogin(null, false);
            }
        }

        /// <summary> 以设备号登录设备账户 </summary>
        public async Task LoginByDeviceId(AccountCategory category)
        {
            try
            {
                // The result is not remembered, so the remember file keeps whatever scan login
                // last wrote.
                SetLogin(await Task.Run(() => ToAccountInfo(ServerCommunicate.GetTorlavexAccountByDeviceId(DeviceId), LoginTypeDevice)), false);
            }
            catch (Exception)
            {
                SetLogin(null, false);
            }
        }

        /// <summary> 按上次的登录方式与标识重新登录；没有记住的登录时不做任何事 </summary>
        public void LoginByAuto()
        {
            if (!File.Exists(LastLoginFile))
            {
                return;
            }
            // SetLogin wrote the login type and login id on two lines, so part 0 is the type and
            // part 1 is the id.
            string[] lastLogin = File.ReadAllText(LastLoginFile).Split('\n');
            try
            {
                // A file with only one line makes the index throw, which ends as Failed just like
                // a failed lookup.
                SetLogin(Lookup(lastLogin[0], lastLogin[1]), false);
            }
            catch (Exception)
            {
                SetLogin(null, false);
            }
        }

        public void Logout()
        {
            // The new AccountInfo puts Id back to "0", and removing the file stops the next
            // LoginByAuto from logging back in.
            CurrentAccount = new AccountInfo();
            EvritraId = null;
            EvritraToken = null;
            if (File.Exists(LastLoginFile))
            {
                File.Delete(LastLoginFile);
            }
            OnLoginStatusChanged(LoginStatus.Logout);
        }

        /// <summary> 从服务器重新读取当前账户；未登录时无需刷新 </summary>
        public async Task<bool> RefreshCurrentAccount()
        {
            AccountInfo current = CurrentAccount;
            // Not being logged in counts as a successful refresh, with no server call.
            if (current.Id == "0")
            {
                return true;
            }
            try
            {
                AccountInfo refreshed = await Task.Run(() => Lookup(current.LoginType, current.LoginId));
                if (refreshed == null)
                {
                    // On null or an exception, the old account stays, and unlike SetLogin, no
                    // status event is raised.
                    return false;
                }
                CurrentAccount = refreshed;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only builds the account; EvritraId and EvritraToken are not touched here, even for the
        /// LX type.
        /// </summary>
        private AccountInfo Lookup(string loginType, string loginId)
        {
            switch (loginType)
            {
                case LoginTypeDevice:
                    return ToAccountInfo(ServerCommunicate.GetTorlavexAccountByDeviceId(loginId), loginType);
                case LoginTypeEvritra:
                    return ToAccountInfo(ServerCommunicate.GetEvritraAccountById(loginId), loginType);
                case LoginTypeAlipay:
                    return ToAccountInfo(ServerCommunicate.GetTorlavexAccountById(loginId, AccountCategory.Alipay), loginType);
                default:
                    return ToAccountInfo(ServerCommunicate.GetTorlavexAccountById(loginId, AccountCategory.WeChat), loginType);
            }
        }

        private AccountInfo LoginEvritra(string token)
        {
            AccountInfo account = ToAccountInfo(ServerCommunicate.GetEvritraAccountByToken(token), LoginTypeEvritra);
            // EvritraId and EvritraToken change only on a successful lookup; a failed one keeps
            // the earlier values.
            if (account != null)
            {
                EvritraId = ServerCommunicate.EvritraID;
                EvritraToken = token;
            }
            return account;
        }

        /// <summary> 设为当前账户；扫码登录的账户记住，供下次自动登录 </summary>
        private bool SetLogin(AccountInfo account, bool remember)
        {
            if (account == null)
            {
                OnLoginStatusChanged(LoginStatus.Failed);
                return false;
            }
            CurrentAccount = account;
            if (remember)
            {
                // The folder may not exist yet. The file is overwritten with the type, a newline
                // and the id on each remembered login.
                Directory.CreateDirectory(Path.GetDirectoryName(LastLoginFile));
                File.WriteAllText(LastLoginFile, account.LoginType + "\n" + account.LoginId);
            }
            OnLoginStatusChanged(LoginStatus.Logined);
            return true;
        }

        /// <summary>
        /// A null model gives null, which lets callers pass server results straight to SetLogin.
        /// UserName and NickName both take the login id, and CacheTime takes the local time of
        /// conversion.
        /// </summary>
        private static AccountInfo ToAccountInfo(AccountModel model, string loginType)
        {
            if (model == null)
            {
                return null;
            }
            return new AccountInfo
            {
                Id = model.Id,
                LoginType = loginType,
                LoginId = model.LoginId,
                Token = model.Token,
                IsVip = model.IsVip,
                VipExpired = model.Expired,
                Functions = model.Functions,
                UserName = model.LoginId,
                NickName = model.LoginId,
                CacheTime = DateTime.Now,
            };
        }

        private void OnLoginStatusChanged(LoginStatus status, string qrcode = null)
        {
            LoginStatusChanged?.Invoke(this, new LoginStatusArgs(status, qrcode));
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                // Hex of the 16-byte hash with dashes stripped and lowercased, 32 characters in
                // all. UTF-8 gives one stable id for any machine name.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
