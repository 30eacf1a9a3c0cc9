/*
 * Account variant that identifies the user by the machine code instead of a sign-in.
 * LoginAsyncByDeviceID reads the login type from the host delegate and sets the status to Loading
 * on the calling thread, then on a worker thread builds the device-id request model from
 * UserAccountHelper.MachineCode and sets the status to Suc or Fail from GetUserInfo's result.
 * Because the status setter raises events, those last handlers run on that worker thread.
 */
using System;
using System.Web;

using System.Windows.Interop;


using RestSharp;
using System.Threading.Tasks;
using EasyPay.Model;
using EasyPay.Enums;
using EasyPay.Tool;
using EasyPay.JsonModel;
using System.Drawing.Imaging;
using QRCoder;
using System.Windows;
using EasyPay.View;
using System.Windows.Threading;
using EasyPay.Views;

using HandyControl.Controls;
using HandyControl.Tools.Extension;
using GlobalConfig;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using EasyPay.ViewModel;
using CouponsMg.Coupons;
using System.Xml.Serialization;
using CouponsMg;

namespace EasyPay
{
    //通过机器码获取信息

    class MachineCodeUserAccount : NationUserAccount
    {
        public override Task<bool> LoginAsyncByDeviceID()
        {
            // GetLoginType must already be registered through SetWin32LoginType.
            LoginType = GetLoginType();
            CurrentLoginStatus = EasyPay.Enums.LoginStatus.Loading;
            return Task.Run(() =>
            {

                UserKey = UserAccountHelper.MachineCode;
                var lantanexJsonModel = LantanexJsonModel.GetDeviceIDUserInfoModel(UserKey);

                var isOk = this.GetUserInfo(lantanexJsonModel);

                if (isOk)
                {
                    CurrentLoginStatus = EasyPay.Enums.LoginStatus.Suc;
                    return isOk;
                }
                else
                {
                    CurrentLoginStatus = EasyPay.Enums.LoginStatus.Fail;
                    return isOk;
                }
            });


        }


        /// <summary>
        /// Posts the model to the third-party login endpoint and, on an OK result, builds
        /// MachineCodeUser: VIP from isR, the expiry cut to yyyy-MM-dd or left empty when it does
        /// not parse, UserName set to the machine code and ShowName to the server's user id. The
        /// user is then cached; a response that is not OK leaves MachineCodeUser unchanged.
        /// </summary>
        protected bool GetMachineCodeUserInfo(LantanexJsonModel lantanexJsonModel)
        {
            var requestRest = new RestRequest(AccountConfig.Lantanex_GetUserInfo_URL, Method.POST);
            requestRest.AddJsonBody(lantanexJsonModel);
            var respose = restClient.Post<LantanexWrapUserInfoJsonModel>(requestRest);
            if (IsResultOK(respose))
            {
                var m = respose.Data;
                var userId = m.data.userId;

                var isVip = m.data.isR;

                var expireDate = string.Empty;
                if (DateTime.TryParse(m.data.timeExpire, out var tempTime))
                    expireDate = tempTime.ToString("yyyy-MM-dd");


                MachineCodeUser = new UserInfo()
                {
                    ExpiredDate = expireDate,
                    IsVIP = isVip,
                    UserName = UserKey,
                    ShowName = userId,

                };

                SetMachineCodeUserCache();
                return true;
            }
            return false;
        }


        protected void SetMachineCodeUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            dataDispatcher.SetValue("userInfoByMachineCode", MachineCodeUser.ToString());
        }

        protected UserInfo GetMachineCodeUserCache()
        {
            var dataDispatcher = LocalDataFactory.GetLocalDataByCurrentEnv();
            return UserInfo.ToUserInfo(dataDispatcher.GetValue("userInfoByMachineCode"));
        }
    }
}
