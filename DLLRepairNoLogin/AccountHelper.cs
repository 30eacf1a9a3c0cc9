/*
 * Keeps one shared view model that tracks a device account and a user account taken from
 * AccountManager, works out VIP state from them, and keeps a sign-in flag in the registry. The
 * sign-in methods call AccountManager and then copy its current account through GetCurrentAccount
 * into UserAccount or DeviceAccount. Those setters raise change notifications for the VIP
 * properties that depend on them and invoke the callback delegates. Under the EvritraIntermodal
 * channel a device session runs beside the user one, and VIP checks look at both accounts.
 * AppRegPath must be set before IsEvritraLogin or the registry helpers are used.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using TorlaVex.Account;
using TorlaVex.Account.Model;
using TorlaVex.Common.Args;
using TorlaVex.Common.Enums;
using DataServicesPlatform = TorlaVex.Common.Enums.DataServicesPlatform;
using Microsoft.Win32;
using TorlaVex.ServerCommunicate;

namespace DLLRepairNoLogin
{
    public class AccountHelper : ViewModelBase
    {
        /// <summary>
        /// Used only to guard creation of the single instance in Instance.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// The setter writes this field, but the getter reads the registry instead.
        /// </summary>
        private bool isEvritraLogin;
        private static AccountHelper instance;

        /// <summary>
        /// These are public delegate fields, so assigning with = replaces any handler set earlier.
        /// </summary>
        public Action<LoginStatus> UserLoginStateChanged;
        public Action<AccountInfo> DeviceAccountChanged;
        public Action<AccountInfo> UserAccountChanged;
        /// <summary>
        /// The isVip and isForeverVip getters compute their results from the accounts and do not
        /// read these fields.
        /// </summary>
        public bool _isVip;
        public bool _isForeverVip;
        /// <summary>
        /// Holds the last result of VipExpired and is returned when no branch of the getter finds a
        /// date.
        /// </summary>
        private DateTime _vipExpired;
        public AccountInfo _deviceAccount;
        public AccountInfo _userAccount;
        public DataServicesPlatform PackageChannel { get; set; }
        public string AppRegPath { get; set; }
        public bool IsEvritraLogin
        {
            get
            {
                // Only the stored string "1" reads as signed in. A missing value, "0" or anything
                // else reads as false. The getter always reads the registry, never the
                // isEvritraLogin field.
                string hasLogged = GetRegistryKeyValue("IsEvritraLogin")?.ToString();
                if ("1".Equals(hasLogged))
                {
                    return true;
                }

                return false;
            }
            set
            {
                isEvritraLogin = value;
                // The registry holds the string "1" or "0", which the getter compares against "1".
                SetRegistryKey("IsEvritraLogin", isEvritraLogin?"1":"0");
            }
        }
        public string PackageName { get; set; }
        private AccountHelper()
        {
            // Instance creates at most one object, so this subscription is made at most once.
            AccountManager.Instance.LoginStatusChanged += LoginStatusChanged;
        }

        public static AccountHelper Instance
        {
            get
            {
                // The outer check avoids locking once the instance exists. The inner check stops
                // two threads that both passed the outer check from each creating an instance.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new AccountHelper();
                        }
                    }
                }
                return instance;
            }
        }
        public bool isVip
        {
            get
            {
                // On the EvritraIntermodal channel either account being VIP is enough. Otherwise
                // only the user account counts.
                if (isEvritraIntermodalPack)
                {
                    return (DeviceAccount != null && DeviceAccount.IsVip) || (UserAccount != null && UserAccount.IsVip);
                }
                
                return UserAccount != null && UserAccount.IsVip;
                
            }

            set { _isVip = value; }
        }
        public bool isForeverVip
        {
            get
            {
                if (isEvritraIntermodalPack )
                {
                    // Here only the expiry year 2099 is checked, not IsVip. The user-account
                    // branch below likewise ignores IsVip, while the non-intermodal path further
                    // down requires both.
                    if (DeviceAccount != null && DeviceAccount.VipExpired.Year == 2099)
                        return true;
                    
                    if (UserAccount != null )
                        return (UserAccount.VipExpired.Year == 2099);
                    return false;
                }
                if(UserAccount == null) return false;
                if (UserAccount.IsVip && UserAccount.VipExpired.Year == 2099) return true;
                return false;
                

            }
            set { _isForeverVip = value; }
        }
        public bool isEvritraIntermodalPack
        {
            get
            {
                if (PackageChannel == DataServicesPlatform.EvritraIntermodal)
                {
                    return true;
                }
                return false;
                
            }
        }
        public DateTime VipExpired
        {
            get
            {
                if (isEvritraIntermodalPack)
                {
                    if (Instance.UserAccount != null )
                    {
                        // Year 1 is the default DateTime, so it marks an unset expiry. Example:
                        // user 2025-03-01 and device 2026-01-01 gives the device date, 2026-01-01.
                        if (Instance.UserAccount.VipExpired.Year > 1)
                        {
                            if (Instance.DeviceAccount != null && Instance.DeviceAccount.VipExpired.Year>1)
                            {
                                _vipExpired = Instance.UserAccount.VipExpired > Instance.DeviceAccount.VipExpired ? Instance.UserAccount.VipExpired : Instance.DeviceAccount.VipExpired;
                                return _vipExpired;
                            }
                            _vipExpired = Instance.UserAccount.VipExpired;
                            return _vipExpired;
                        }
                    }
                    
                    if (Instance.DeviceAccount != null )
                    {
                        // DateTime.Year is never below 1, so any non-null device account supplies
                        // its date here.
                        if (Instance.DeviceAccount.VipExpired.Year >= 1)
                        {
                            _vipExpired = Instance.DeviceAccount.VipExpired;
                            return _vipExpired;
                        }
                    }
   
                }
                else
                {
                    if (Instance.UserAccount != null)
                    {
                        _vipExpired = Instance.UserAccount.VipExpired;
                        return _vipExpired;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
                
                // Reached only on the intermodal path when neither account gives a date. Before
                // any assignment this is default(DateTime).
                return _vipExpired;
            }

            set
            {
                _vipExpired = value;
                // The getter recomputes its value, so an assigned value is returned only through
                // the fallback at the end of the getter.
                RaisePropertyChanged(nameof(VipExpired));
            }
        }
        /// <summary>
        /// 设备账户
        /// </summary>
        public AccountInfo DeviceAccount
        {
            get { return _deviceAccount; }
            set
            {
                _deviceAccount = value;
                RaisePropertyChanged(nameof(DeviceAccount));

                // isVip, isForeverVip and VipExpired are derived from this account, so bindings to
                // them are refreshed as well.
                RaisePropertyChanged(nameof(isVip));
                RaisePropertyChanged(nameof(isForeverVip));
                RaisePropertyChanged(nameof(VipExpired));


                // The callback fires only for a non-null account, unlike UserAccountChanged.
                if (DeviceAccount != null) DeviceAccountChanged?.Invoke(DeviceAccount);
            }
        }

        /// <summary>
        /// 用户账户
        /// </summary>
        public AccountInfo UserAccount
        {
            get { return _userAccount; }
            set
            {
                _userAccount = value;
                RaisePropertyChanged(nameof(UserAccount));

                RaisePropertyChanged(nameof(IsUserMainFocus));
                
                RaisePropertyChanged(nameof(isVip));
                RaisePropertyChanged(nameof(isForeverVip));
                RaisePropertyChanged(nameof(VipExpired));
                // Also fires with null, for example when LoginOut clears the user.
                UserAccountChanged?.Invoke(UserAccount);
            }
        }

        /// <summary>
        /// 设备账户是否登录
        /// </summary>
        public bool IsDeviceLogin => DeviceAccount != null;

        /// <summary>
        ///  用户账户是否登录
        /// </summary>
        public bool IsUserLogin => UserAccount != null;
        /// <summary>
        /// 是否用户账户为主账户，这个情况下只能显示用户账户
        /// </summary>
        public bool IsUserMainFocus => IsUserLogin;


        public string EvritraId { get; set; }

        private void LoginStatusChanged(object sender, LoginStatusArgs e)
        {
            UserLoginStateChanged?.Invoke(e.LoginStatus);
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions.
        /// </summary>
        public async void Login()
        {
            if (isEvritraIntermodalPack)
            {
                // Clears the current user and finishes the device sign-in before a new manual
                // sign-in.
                await Instance.LoginOut();
            }
            bool result;
            switch (PackageChannel)
            {

                case DataServicesPlatform.WPS:
                    result = await AccountManager.Instance.LoginByManual(AccountCategory.WPSDAPP);
                    break;
                case DataServicesPlatform.EvritraIntermodal:
                    result = await AccountManager.Instance.LoginByManual(AccountCategory.Evritra);
                    break;
                default:
                    result = await AccountManager.Instance.LoginByManual();
                    break;
            }

            // If sign-in fails, UserAccount stays as it was, which on the intermodal channel is
            // null after LoginOut.
            if (result)
            {
                UserAccount = GetCurrentAccount();
                if (isEvritraIntermodalPack)
                {
                    EvritraId = AccountManager.Instance.EvritraId;
                    // Storing the flag makes the next LoginByAuto repeat the manual sign-in.
                    IsEvritraLogin = true;
                }
            }
        }

        public async Task LoginByDevice()
        {
            // The result of LoginByDeviceId is not checked. DeviceAccount becomes null if the
            // current account Id is "0".
            await AccountManager.Instance.LoginByDeviceId(AccountCategory.Evritra);
            DeviceAccount = GetCurrentAccount();
        }

        public async void LoginByAuto()
        {
            if (isEvritraIntermodalPack)
            {
                // The device sign-in completes before the manual one starts.
                await LoginByDevice();
                if (IsEvritraLogin)
                {
                    // Login is not awaited, so LoginByAuto can finish first. Login also calls
                    // LoginOut, which signs in by device again.
                    Login();
                }
            }
            else
            {
                AccountManager.Instance.LoginByAuto();
                // UserAccount is read from AccountManager right after LoginByAuto returns.
                UserAccount = GetCurrentAccount();
            }
        }

        public AccountInfo GetCurrentAccount()
        {
            // An Id of "0" means there is no signed-in account.
            if (AccountManager.Instance.CurrentAccount.Id == "0")
            {
                return null;
            }

            // A new AccountInfo is built field by field, so later writes to its properties, as in
            // RefreshAllVipAfterVipSync, do not touch AccountManager's CurrentAccount object.
            return new AccountInfo()
            {
                CacheTime = AccountManager.Instance.CurrentAccount.CacheTime,
                HeadImage = AccountManager.Instance.CurrentAccount.HeadImage,
                Functions = AccountManager.Instance.CurrentAccount.Functions,
                UserName = AccountManager.Instance.CurrentAccount.UserName,
                Id = AccountManager.Instance.CurrentAccount.Id,
                IsVip = AccountManager.Instance.CurrentAccount.IsVip,
                LoginType = AccountManager.Instance.CurrentAccount.LoginType,
                NickName = AccountManager.Instance.CurrentAccount.NickName,
                Token = AccountManager.Instance.CurrentAccount.Token,
                VipExpired = AccountManager.Instance.CurrentAccount.VipExpired,

            };

        }

        public async Task LoginOut()
        {
            AccountManager.Instance.Logout();

            // Setting null through the setter raises the VIP notifications and UserAccountChanged
            // with null.
            UserAccount = null;
            if (isEvritraIntermodalPack)
            {
                // The flag is cleared before the device sign-in, so a later LoginByAuto signs in
                // by device only.
                IsEvritraLogin = false;
                await LoginByDevice();
            }
        }


        public bool EvritraVipSyncCondition()
        {
            // DeviceAccount must already be set, for example by LoginByDevice, because its Token
            // is read.
            return ServerCommunicateManager.EvritraVipSyncCondition(PackageName, DeviceAccount.Token);
        }

        public bool EvritraVipSync()
        {
            // EvritraId is filled in by a successful Login on the intermodal channel.
            return ServerCommunicateManager.EvritraVipSync(PackageName, DeviceAccount.Token, EvritraId);
        }
        
        
        


        public async void RefreshAllVip()
        {
            var state = await AccountManager.Instance.RefreshCurrentAccount();
            // Each refresh attempt is followed by a one-second pause before the result is used.
            await Task.Delay(1000);

            if (state)
            {
                if (isEvritraIntermodalPack)
                {
                    // A refresh goes to the user account when one is signed in, otherwise to the
                    // device account.
                    if (IsUserMainFocus)
                    {
                        UserAccount = GetCurrentAccount();
                    }
                    else
                    {
                        DeviceAccount = GetCurrentAccount();
                    }
                }
                else
                {
                    UserAccount = GetCurrentAccount();
                }
                
            }
            else
            {
                // On failure the method starts itself again, so it repeats until a refresh
                // succeeds.
                RefreshAllVip();
            }
        }
        
        public async void RefreshAllVipAfterVipSync()
        {
            await AccountManager.Instance.RefreshCurrentAccount();
            UserAccount = GetCurrentAccount();
            // The device account object is changed in place rather than replaced, which is why the
            // notifications below are raised by hand.
            DeviceAccount.VipExpired = DateTime.MinValue;
            DeviceAccount.IsVip = false;
            // The setter is bypassed, so listeners and bindings are notified by hand.
            RaisePropertyChanged(nameof(isVip));
            RaisePropertyChanged(nameof(isForeverVip));
            RaisePropertyChanged(nameof(VipExpired));
            DeviceAccountChanged?.Invoke(DeviceAccount);
        }

        public void SetRegistryKey(string keyName, object keyValue)
        {
            // AppRegPath is the full key path including its root hive. Registry.SetValue creates
            // the key if it does not exist.
            Registry.SetValue(AppRegPath, keyName, keyValue);
        }

        public object GetRegistryKeyValue(string keyName)
        {
            // The null default covers both a missing value and a missing key, so IsEvritraLogin
            // reads false in either case.
            return Registry.GetValue(AppRegPath, keyName, null);
        }
    }
}
