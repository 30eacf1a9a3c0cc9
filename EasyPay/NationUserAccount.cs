/*
 * Implements the third-party account on top of BaseUserAccount. Each login path sets LoginType and
 * UserKey, then GetUserInfo posts them to the application server, whose reply supplies the access
 * token and VIP data that become User and are cached. Price requests split the server's items into
 * membership packages and pay-per-use items. Purchase and CreatCodeStr then post an order with the
 * user's ShowName and return the code text in PayResult. Every request this class builds goes
 * through one RestClient with a ten-second timeout and is judged by IsResultOK, and ordering reads
 * User and accessToken, so login must succeed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using EasyPay.Enums;
using EasyPay.JsonModel;
using EasyPay.Model;
using EasyPay.Utils;
using RestSharp;
using TorlaVex.Account;
using TorlaVex.Account.Model;
using TorlaVex.Common.Enums;

namespace EasyPay
{
    /// <summary>
    /// 第三方平台账户：微信、支付宝（公众号扫码登录）、设备号或合作方账户登录，会员信息、价格和下单都请求应用服务器。
    /// </summary>
    public class NationUserAccount : BaseUserAccount
    {
        /// <summary> 已生成的支付码，各弹窗共用 </summary>
        public static List<QRCodeModel> QRCodes { get; } = new List<QRCodeModel>();

        /// <summary>
        /// Shared by every request of this instance. ThrowOnAnyError false makes failures come back
        /// inside the response, so IsResultOK checks StatusCode and ErrorException instead of
        /// catching exceptions.
        /// </summary>
        protected RestClient restClient = new RestClient { Timeout = 10000, ThrowOnAnyError = false };

        public NationUserAccount()
        {
            // Both delegates default to WeChat. ThirdPartLoginAsync and Purchase call them each
            // time, so replacing a delegate changes later choices.
            GetLoginType = () => LoginType.Wechat;
            GetPayType = () => LoginType.Wechat;
        }

        public override UserAccountType AccountType => UserAccountType.Nation;

        /// <summary> 当前的登录方式 </summary>
        public LoginType LoginType { get; set; } = LoginType.Wechat;

        /// <summary> 登录所用的标识：openId、支付宝 userId、设备号或合作方 Id </summary>
        public string UserKey { get; set; }

        /// <summary> 应用服务器的令牌 </summary>
        public string accessToken { get; protected set; }

        #region 登录

        /// <summary> 以设备号登录 </summary>
        public virtual Task<bool> LoginAsyncByDeviceID()
        {
            // LoginType must be set before GetUserInfo runs, because UserInfoModel chooses the
            // request body from it.
            LoginType = LoginType.MachineCode;
            UserKey = UserAccountHelper.MachineCode;
            // The result is the server lookup's, which also sets CurrentLoginStatus.
            return GetUserInfo(true);
        }

        public override async Task<bool> ThirdPartLoginAsync()
        {
            // Dispatches on the delegate, not on the LoginType property. MachineCode and EvritraLY
            // have their own paths, and every other value, including ALI, goes through the scan
            // login.
            switch (GetLoginType())
            {
                case LoginType.MachineCode:
                    return await LoginAsyncByDeviceID();
                case LoginType.EvritraLY:
                    return await LYAutoLoginAsync(false);
                default:
                    return await OfficialAccountLoginAsync();
            }
        }

        /// <summary> 微信公众号扫码登录 </summary>
        public override async Task<bool> OfficialAccountLoginAsync()
        {
            CurrentLoginStatus = LoginStatus.Loading;
            // When the manual login returns false, the status becomes Fail and the server is not
            // asked.
            if (!await AccountManager.Instance.LoginByManual(AccountCategory.WeChat))
            {
                CurrentLoginStatus = LoginStatus.Fail;
                return false;
            }
            // On success, the manager's current account supplies UserKey and LoginType before the
            // server lookup.
            return await UseManagerAccount();
        }

        /// <summary> 重新登录上次的账户；服务器不可用时可用缓存的用户信息 </summary>
        public override async Task<bool> ThirdPartAutoLoginAsync(bool useCache = true)
        {
            // With no remembered UserKey, the manager's auto login is tried, and an account Id of
            // "0" counts as no account. With a UserKey, the server is asked directly.
            if (UserKey == null)
            {
                await Task.Run(() => AccountManager.Instance.LoginByAuto());
                if (AccountManager.Instance.CurrentAccount.Id != "0" && await UseManagerAccount())
                {
                    return true;
                }
            }
            else if (await GetUserInfo(true))
            {
                return true;
            }
            // When both attempts fail, the cached UserInfo can stand in and keep the user logged
            // in. With useCache false the cache is skipped and the status ends as Fail.
            UserInfo cached = useCache ? GetUserCache() : null;
            if (cached != null)
            {
                User = cached;
                CurrentLoginStatus = LoginStatus.Suc;
                return true;
            }
            CurrentLoginStatus = LoginStatus.Fail;
            return false;
        }

        /// <summary> 合作方账户登录：自动登录上次的账户，或扫码登录 </summary>
        public override async Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            CurrentLoginStatus = LoginStatus.Loading;
            if (isAutoLogin)
            {
                await Task.Run(() => AccountManager.Instance.LoginByAuto());
            }
            else
            {
                await AccountManager.Instance.LoginByManual(AccountCategory.Evritra);
            }
            // Only a manager account whose LoginType is "LX" counts as a partner login. Its data
            // is copied without a server request and then cached.
            if (AccountManager.Instance.CurrentAccount.LoginType == "LX")
            {
                LyAccountMsgTransUser();
                SetUserCache();
                CurrentLoginStatus = LoginStatus.Suc;
                return true;
            }
            // Otherwise the cache is used only when useCache is true. The default false leaves
            // User null and the status Fail.
            User = useCache ? GetUserCache() : null;
            CurrentLoginStatus = User != null ? LoginStatus.Suc : LoginStatus.Fail;
            return User != null;
        }

        /// <summary> 合作方账户转为用户信息 </summary>
        public override void LyAccountMsgTransUser()
        {
            AccountInfo account = AccountManager.Instance.CurrentAccount;
            LoginType = LoginType.EvritraLY;
            UserKey = account.LoginId;
            accessToken = account.Token;
            // Id becomes ShowName, which later serves as the userId in orders. The expiry string
            // is empty for non-VIP accounts.
            User = new UserInfo
            {
                UserName = account.LoginId,
                ShowName = account.Id,
                IsVIP = account.IsVip,
                ExpiredDate = account.IsVip ? account.VipExpired.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty,
            };
        }

        public override bool UserLogoutAsync()
        {
            // Clears the manager session, the token, the user and the stored UserInfo entry.
            // Because UserKey is now null, the next ThirdPartAutoLoginAsync takes the manager
            // auto-login path.
            AccountManager.Instance.Logout();
            UserKey = null;
            accessToken = null;
            User = null;
            Tool.LocalDataFactory.GetLocalDataByCurrentEnv().RemoveValue("UserInfo");
            CurrentLoginStatus = LoginStatus.Fail;
            return true;
        }

        private Task<bool> UseManagerAccount()
        {
            AccountInfo account = AccountManager.Instance.CurrentAccount;
            UserKey = account.LoginId;
            // Maps the manager's login type string: "ALI" to ALI, "Device" to MachineCode, "LX" to
            // EvritraLY, and anything else to Wechat. This choice decides which request body
            // UserInfoModel builds.
            LoginType = account.LoginType == "ALI" ? LoginType.ALI : account.LoginType == "Device" ? LoginType.MachineCode : account.LoginType == "LX" ? LoginType.EvritraLY : LoginType.Wechat;
            return GetUserInfo(true);
        }

        #endregion

        #region 用户信息

        public override Task<bool> GetUserInfo() => GetUserInfo(true);

        /// <summary> 从服务器重新读取当前用户 </summary>
        public override Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            // Runs the blocking request on a worker thread. A null UserKey gives false without
            // sending a request, and ChangeLoginStatus false leaves CurrentLoginStatus untouched.
            return Task.Run(() =>
            {
                bool ok = UserKey != null && GetUserInfo(UserInfoModel());
                if (ChangeLoginStatus)
                {
                    CurrentLoginStatus = ok ? LoginStatus.Suc : LoginStatus.Fail;
                }
                return ok;
            });
        }

        /// <summary> 以登录参数请求用户信息，成功时更新 User 并缓存 </summary>
        public bool GetUserInfo(LantanexJsonModel lantanexJsonModel)
        {
            var request = new RestRequest(AccountConfig.Lantanex_GetUserInfo_URL, Method.POST);
            request.AddJsonBody(lantanexJsonModel);
            // This post is synchronous, so the async callers wrap it in Task.Run.
            var response = restClient.Post<LantanexWrapUserInfoJsonModel>(request);
            if (!IsResultOK(response))
            {
                return false;
            }
            // The server's userId becomes ShowName and UserKey becomes UserName. An expiry that
            // does not parse, such as a null timeExpire, gives an empty string.
            var data = response.Data.data;
            accessToken = data.accessToken;
            User = new UserInfo
            {
                UserName = UserKey,
                ShowName = data.userId,
                IsVIP = data.isR,
                ExpiredDate = DateTime.TryParse(data.timeExpire, out DateTime expired) ? expired.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty,
            };
            // The cache is written only after success, so a failed refresh keeps the previous
            // cache.
            SetUserCache();
            return true;
        }

        private LantanexJsonModel UserInfoModel()
        {
            // Each login type builds its own request body from UserKey. Unmatched types, including
            // Wechat, use the WeChat form.
            switch (LoginType)
            {
                case LoginType.MachineCode:
                    return LantanexJsonModel.GetDeviceIDUserInfoModel(UserKey);
                case LoginType.ALI:
                    return LantanexJsonModel.GetAliUserInfoModel(UserKey);
                case LoginType.EvritraLY:
                    return LantanexJsonModel.GetEvritraUserInfoModel(UserKey);
                default:
                    return LantanexJsonModel.GetWechatUserInfoModel(UserKey);
            }
        }

        #endregion

        #region 价格

        /// <summary>
        /// Passes an empty id array to the same price request.
        /// </summary>
        public override Task<bool> GetAllPrivilegeItem() => GetAllPrivilegeItem(new string[0]);

        /// <summary> 读取价格：会员套餐进 Privileges（按价格从高到低），按次购买的进 OncePriceList </summary>
        public override Task<bool> GetAllPrivilegeItem(string[] pricesIds)
        {
            return Task.Run(() =>
            {
                // A null result means the request failed or returned no data. In that case the old
                // Privileges and OncePriceList are left as they were.
                PrivilegeItem[] items = RequestPrices(pricesIds);
                if (items == null)
                {
                    CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
                // Items whose Unit is "times" are pay-per-use. The rest are packages sorted by
                // discounted price, highest first, for example 99, 49, 19.
                Privileges = items.Where(v => v.Unit != "times").OrderByDescending(v => v.DigitalPrice).ToArray();
                OncePriceList = items.Where(v => v.Unit == "times").ToArray();
                CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                return true;
            });
        }

        /// <summary> 该功能价格最高的一项；没有时为 null </summary>
        public Task<PrivilegeItem> GetMaxPrivilegeItem(string functionId)
        {
            // Asks for one function's prices and picks the highest discounted price. The result is
            // null when the request fails or returns nothing.
            return Task.Run(() => RequestPrices(new[] { functionId })?.OrderByDescending(v => v.DigitalPrice).FirstOrDefault());
        }

        private PrivilegeItem[] RequestPrices(string[] functionIds)
        {
            var request = new RestRequest(AccountConfig.Lantanex_GetPrice_URL, Method.POST);
            request.AddJsonBody(LantanexJsonModel.GetPriceModel(functionIds));
            var response = restClient.Post<CamoryWrapPrivilegeJsonModel>(request);
            if (!IsResultOK(response) || response.Data.data == null)
            {
                return null;
            }
            return response.Data.data.Select(v =>
            {
                // The shown price is price times discount, rounded to two places, for example 30 ×
                // 0.66 = 19.8. OriginalPrice keeps the undiscounted price as text, and Unit
                // becomes "times" or "CNY" so GetAllPrivilegeItem can split the list.
                double price = Math.Round(v.price * v.discount, 2);
                return new PrivilegeItem
                {
                    Key = v.functionId,
                    Title = v.subject,
                    DigitalPrice = price,
                    Price = price.ToString(),
                    OriginalPrice = v.price.ToString(),
                    Unit = v.purchasingType == "times" ? "times" : "CNY",
                    VIPType = v.vipType,
                    Category = PrivilegeCategoryHelper.ToPrivilegeCategory(v.buyCount.ToString()),
                };
            }).ToArray();
        }

        #endregion

        #region 下单

        /// <summary> 以设定的支付方式下单 </summary>
        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // Uses the current pay-type delegate, which is WeChat by default.
            return CreatCodeStr(privilegeItem, GetPayType());
        }

        /// <summary> 下单并返回支付码的内容；未登录或服务器拒绝时 IsSuccess 为 false </summary>
        public override Task<PayResult> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            return Task.Run(() =>
            {
                // Requires a logged-in User, because its ShowName is the user id sent with the
                // order.
                if (User == null || privilegeItem == null)
                {
                    return new PayResult { IsSuccess = false, SuccessMessage = "未登录", UserAccountType = AccountType };
                }
                var request = new RestRequest(PayUrl(payType), Method.POST);
                // Partner orders carry the token and a locally made order number. It is a 17-digit
                // yyyyMMddHHmmssfff timestamp followed by a random number from 1000 to 9998.
                if (payType == LoginType.EvritraLY)
                {
                    request.AddJsonBody(new
                    {
                        userId = User.ShowName, token = accessToken, packageName = AccountConfig.Lantanex_AUTH_PackageName,
                        partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999),
                        functionId = privilegeItem.Key, productName = privilegeItem.Title, productDesc = privilegeItem.Title,
                        vipLength = privilegeItem.VIPType ?? 0, price = privilegeItem.DigitalPrice, count = 1,
                    });
                }
                else
                {
                    // Other pay types send the user id, the price as text, the title and the VIP
                    // length. A missing VIPType is sent as 0.
                    request.AddJsonBody(LantanexJsonModel.GetPayQRCodeModel(User.ShowName, privilegeItem.DigitalPrice.ToString(), privilegeItem.Title, privilegeItem.VIPType ?? 0));
                }
                var response = restClient.Post<LantanexWrapPurchaseJsonModel>(request);
                // On failure, the server's msg is used if a body was parsed; otherwise RestSharp's
                // error message is used.
                if (!IsResultOK(response) || response.Data.data == null)
                {
                    return new PayResult { IsSuccess = false, SuccessMessage = response.Data?.msg ?? response.ErrorMessage, UserAccountType = AccountType };
                }
                var data = response.Data.data;
                // The first non-null of the code fields and of the order-number fields is taken,
                // so any of these response shapes fills PayResult. SuccessMessage holds the code
                // text that is rendered as a QR code.
                return new PayResult
                {
                    IsSuccess = true,
                    SuccessMessage = data.code_url ?? data.qr_code ?? data.tradeUrl,
                    PurchaseOrder = data.outTradeId ?? data.out_trade_no ?? data.tradeNo,
                    PayAmount = privilegeItem.DigitalPrice,
                    UserAccountType = AccountType,
                };
            });
        }

        private static string PayUrl(LoginType payType)
        {
            // ALI and EvritraLY have their own order URLs. Every other pay type posts to the
            // WeChat URL.
            switch (payType)
            {
                case LoginType.ALI:
                    return AccountConfig.Lantanex_GetALIPayddLink_URL;
                case LoginType.EvritraLY:
                    return AccountConfig.CreatePaymentUrl;
                default:
                    return AccountConfig.Lantanex_GetWeChatPayLink_URL;
            }
        }

        /// <summary> 支付宝签约（周期扣款）：请求签约页面，返回其二维码 PNG 的 Base64；失败时为 null </summary>
        public string GetAlipayDirectSigningPlayCode(AlipaySigningConfigModel config)
        {
            // Returns null before sending any request when no user is logged in or no config is
            // given.
            if (User == null || config == null)
            {
                return null;
            }
            var request = new RestRequest(AccountConfig.AlipayDirectSigning_Url, Method.POST);
            request.AddJsonBody(new
            {
                userId = User.ShowName, accessToken, subject = config.Name, firstTimePrice = config.FirstTimePrice, singleAmount = config.SingleAmount,
                periodType = config.PeriodType.ToString(), period = config.Period, signingModel = (int)config.SigningModel,
            });
            var response = restClient.Post<CamoryWrapSigningJsonModel>(request);
            // The returned text is encoded as a QR PNG with 5-pixel modules and a quiet zone, then
            // converted to Base64 for the caller.
            if (!IsResultOK(response) || string.IsNullOrEmpty(response.Data.data))
            {
                return null;
            }
            return Convert.ToBase64String(QRCodeHelper.Png(response.Data.data, 5, 4));
        }

        #endregion

        /// <summary> HTTP 200、无异常、有数据，且有 succ 时 succ 为 true </summary>
        public bool IsResultOK<T>(IRestResponse<T> restResponse)
        {
            if (restResponse.StatusCode != HttpStatusCode.OK || restResponse.ErrorException != null || restResponse.Data == null)
            {
                return false;
            }
            // A response type without a succ property passes on the HTTP checks alone. If it has
            // one, its value must print as true, so a null or false succ fails.
            PropertyInfo succ = typeof(T).GetProperty("succ");
            return succ == null || bool.TryParse(succ.GetValue(restResponse.Data)?.ToString(), out bool ok) && ok;
        }
    }
}
