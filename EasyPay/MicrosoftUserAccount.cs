/*
 * Connects the account base class to the Windows Store. A login finds a locally authenticated
 * Windows user, builds a StoreContext for that user and reads add-on licenses to decide VIP
 * status. Listing add-ons parses each price and subscription period from the product's extended
 * JSON, and a purchase asks the Store for a product by its Store ID. Progress is reported through
 * CurrentLoginStatus and CurrentLPrivilegeStatus. A login, either direct or automatic, must set
 * microsoftStoreContext before a purchase, because the purchase path reads it with no null check.
 */
using EasyPay.Enums;
using EasyPay.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TorlaVex.Common.Enums;
using Windows.Services.Store;
using Windows.System;

namespace EasyPay
{
    public class MicrosoftUserAccount : BaseUserAccount
    {

        /// <summary>
        /// Internal, so instances can only be created inside this assembly.
        /// </summary>
        internal MicrosoftUserAccount()
        {
        }
        /// <summary>
        /// Windows user chosen by GetUserLogin and used to build the user-specific StoreContext.
        /// </summary>
        private User microsoftUser { get; set; }

        /// <summary>
        /// Null until ThirdPartAutoLoginAsync or GetUserLogin assigns it; DoPurchase and
        /// AssociationWindow assume it is set.
        /// </summary>
        private StoreContext microsoftStoreContext { get; set; }


        public override UserAccountType AccountType => UserAccountType.Mircosoft;

        /// <summary>
        /// Sets Loading, logs in automatically if no context exists, and sets Fail and returns
        /// false when that login fails or the Store returns no products; otherwise fills Privileges
        /// and sets Suc.
        /// </summary>
        private async Task<bool> DoGetAllPrivilegeItem()
        {
            CurrentLPrivilegeStatus = PrivilegeStatus.Loading;

            if (microsoftStoreContext == null)
            {
                if (!await ThirdPartAutoLoginAsync())
                {
                    CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;

                }
            }

            var productList = new List<PrivilegeItem>();
            StoreProductQueryResult queryResult = await microsoftStoreContext.GetAssociatedStoreProductsAsync(new[] { "Durable",
               "Consumable","Subscription"});
            if (queryResult.Products.Count == 0)
            {
                CurrentLPrivilegeStatus = PrivilegeStatus.Fail;

                return false;
            }
            // The descending CustomDeveloperData order is kept only among items the final OrderBy
            // treats as equal, because OrderBy is stable; Skus[0] assumes each product has at
            // least one SKU.
            foreach (var product in queryResult.Products.OrderByDescending(x => x.Value.Skus[0].CustomDeveloperData))
            {
                StoreProduct p = product.Value;

                // Products whose description is exactly "HIDDEN" are left out of the list.
                if (p.Description != "HIDDEN")
                {
                    var priceObject = Windows.Data.Json.JsonObject.Parse(p.ExtendedJsonData)["DisplaySkuAvailabilities"].GetArray()[0].GetObject();

                    // The numeric list price from the first availability, such as 4.5, becomes
                    // DigitalPrice; Price keeps the Store's formatted text.
                    var value = priceObject["Availabilities"].GetArray()[0].GetObject()["OrderManagementData"].GetObject()["Price"].GetObject()["ListPrice"].GetNumber();


                    var skuS = priceObject["Sku"].GetObject();

                    // Stays 0 when a recurrence unit is not Year, Month or Quarter.
                    var type = 0;
                    // A null RecurrencePolicy marks a one-time product, which is treated as
                    // ForeverVIP.
                    if (skuS["RecurrencePolicy"].ValueType != Windows.Data.Json.JsonValueType.Null)
                    {
                        var unitType = skuS["RecurrencePolicy"].GetObject()["Duration"].GetObject()["UnitType"].GetString();
                        if (unitType == "Year")
                        {
                            type = ProductVipType.Year;
                        }
                        else if (unitType == "Month")
                        {
                            type = ProductVipType.Month;
                        }
                        else if (unitType == "Quarter")
                        {
                            type = ProductVipType.Quarter;
                        }
                    }
                    else
                    {
                        type = ProductVipType.ForeverVIP;
                    }
                    var privilege = new PrivilegeItem
                    {
                        Key = p.StoreId,
                        Price = p.Price.FormattedPrice,
                        Title = p.Title,
                        Unit = p.Price.CurrencyCode,
                        DigitalPrice = value,
                        VIPType = type
                    };
                    productList.Add(privilege);
                }
            }
            // The final order comes from how PrivilegeItem compares itself.
            Privileges = productList.OrderBy(v => v).ToArray();

            CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
            return true;
        }

        public override Task<bool> GetAllPrivilegeItem()
        {
            return DoGetAllPrivilegeItem();
        }


        /// <summary>
        /// Filtering by price IDs is not offered for this account type.
        /// </summary>
        public override Task<bool> GetAllPrivilegeItem(string[] pricesIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A purchase counts as successful only when the status is Succeeded and ExtendedError is
        /// null. Both outcomes call NotifyPurchased with the price in hundredths, truncated by the
        /// int cast (4.5 gives 450), VIPType 0 when null, and a fresh GUID.
        /// </summary>
        private async Task<PayResult> DoPurchase(PrivilegeItem privilegeItem)
        {
            try
            {

                var purchaseResult = await microsoftStoreContext.RequestPurchaseAsync(privilegeItem.Key);

                if (purchaseResult.Status == StorePurchaseStatus.Succeeded && purchaseResult.ExtendedError == null)
                {
                    //购买成功
                    NotifyPurchased((int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit, privilegeItem.VIPType??0, "microsoft", Guid.NewGuid().ToString(), true);
                    return new PayResult()
                    {
                        IsSuccess = true,
                        UserAccountType = UserAccountType.Mircosoft,
                        PayAmount = privilegeItem.DigitalPrice
                    };
                }
                else
                {
                    //购买失败

                    NotifyPurchased((int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit, privilegeItem.VIPType??0, "microsoft", Guid.NewGuid().ToString(), false);
                    return new PayResult()
                    {
                        IsSuccess = false,
                        UserAccountType = UserAccountType.Mircosoft,
                        PayAmount = privilegeItem.DigitalPrice
                    };
                }
            }
            catch (Exception)
            {

                // Rethrows unchanged, so Store errors reach the caller.
                throw;
            }
        }
        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // Gives the Store purchase dialog an owner window before the request is made.
            AssociationWindow();
            return DoPurchase(privilegeItem);
        }


        /// <summary>
        /// Picks the first user that is both LocalUser and LocallyAuthenticated. With no such user
        /// it sets Fail and returns false; exceptions are rethrown.
        /// </summary>
        private async Task<bool> GetUserLogin()
        {
            try
            {
                CurrentLoginStatus = LoginStatus.Loading;
                #region 获取账户信息
                User[] users = (await Windows.System.User.FindAllAsync()).ToArray();

                var localUser = users.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated
                && p.Type == UserType.LocalUser
                ).FirstOrDefault();
                #endregion

                if (localUser != null)
                {
                    User = new UserInfo();
                    microsoftUser = localUser;
                    var firstName = await localUser.GetPropertyAsync("FirstName");
                    var lastName = await localUser.GetPropertyAsync("LastName");

                    // A name property that is not a string yields an empty part, such as " Smith".
                    User.UserName = $"{firstName as string} {lastName as string}";

                    // Replaces any default context with one bound to this user.
                    microsoftStoreContext = StoreContext.GetForUser(microsoftUser);



                    var app = await microsoftStoreContext.GetAppLicenseAsync();

                    // Sorted by expiration, latest first, so First() is the license that runs
                    // longest.
                    var result = app.AddOnLicenses
                        .Where(v => v.Value != null)
                        .OrderByDescending(x => x.Value.ExpirationDate.DateTime);
                    if (result != null && result.Count() > 0)
                    {
                        var currentVip = result.First().Value.ExpirationDate.DateTime;

                        // VIP only if the latest license lasts until at least the start of
                        // tomorrow; a license ending later today does not count. If licenses exist
                        // but none qualifies, IsVIP is not set here.
                        if (currentVip >= DateTime.Now.Date.AddDays(1))
                        {
                            User.IsVIP = true;
                            User.ExpiredDate = result.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd");

                        }
                    }
                    else
                    {
                        User.IsVIP = false;
                    }

                    SetUserCache();

                    CurrentLoginStatus = LoginStatus.Suc;
                    return true;
                }
                else
                {
                    CurrentLoginStatus = LoginStatus.Fail;
                    return false;
                }

            }
            catch (Exception)
            {

                throw;
            }




        }

        public override Task<bool> ThirdPartLoginAsync()
        {
            return GetUserLogin();
        }


        /// <summary>
        /// The COM interface that lets a desktop process give a WinRT object such as StoreContext
        /// an owner window.
        /// </summary>
        [ComImport, Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1"),
       InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        private void AssociationWindow()
        {
            IInitializeWithWindow initWindow = (IInitializeWithWindow)(object)microsoftStoreContext;
            // The process's main window handle, which is zero when it has no main window.
            IntPtr hWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            initWindow.Initialize(hWnd);
        }

        /// <summary>
        /// Logout is not possible here and always reports false.
        /// </summary>
        public override bool UserLogoutAsync()
        {
            return false;
        }

        /// <summary>
        /// Always assigns the default StoreContext first, so the cached path still leaves a context
        /// in place. A cached user is reused only when useCache is true and its UpdateDate is at
        /// most 7 days old. A cache updated 8 days ago forces a full GetUserLogin.
        /// </summary>
        public override Task<bool> ThirdPartAutoLoginAsync(bool useCache = true)
        {
            microsoftStoreContext = StoreContext.GetDefault();
            var userinfo = GetUserCache();
            if (userinfo != null && (DateTime.Now - userinfo.UpdateDate).TotalDays <= 7 && useCache)
            {
                User = userinfo;
                // Sets Suc on a thread-pool task and completes with true.
                return Task.Run(() =>
                {
                    CurrentLoginStatus = LoginStatus.Suc;
                    return true;

                });
            }
            else
            {
                return GetUserLogin();
            }



        }

        /// <summary>
        /// The members below are not supported for Store accounts and throw NotSupportedException.
        /// </summary>
        public override Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            throw new NotSupportedException();
        }

        public override Task<bool> GetUserInfo()
        {
            throw new NotSupportedException();
        }

        public override Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            throw new NotSupportedException();
        }

        public override Task<PayResult> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            throw new NotSupportedException();
        }

		public override Task<bool> OfficialAccountLoginAsync()
		{
			throw new NotSupportedException();
		}

		public override void LyAccountMsgTransUser()
		{
			throw new NotSupportedException();
		}
	}
}
