/*
 * Opens the partner cashier through PaymentManager against the shared AppServer and checks the
 * outcome. A ServerCommunicateManager for the repair package is set, then PopUpLyPay runs with a
 * zero window handle. The callback is expected to report unpaid, and the order upload to carry the
 * discount price in fen.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;
using TorlaVex.Common.Enums;
using TorlaVex.Payment;
using TorlaVex.Payment.Model;
using TorlaVex.ServerCommunicate;
using Xunit;

namespace Enterprise.Tests.PaymentPart
{
    [Collection("AppServer")]
    public class PaymentManagerTests
    {
        private readonly AppServer server;

        public PaymentManagerTests(AppServerFixture fixture)
        {
            server = fixture.Server;
        }

        [Fact]
        public void PartnerCashierUploadsTheOrderInFenThenReportsNotPaid()
        {
            PaymentManager.Instance.ServerCommunicate = new ServerCommunicateManager("2021000", "com.example.dllrepair", server.Salt, "1001", "2002", "", "1.0.9.3");
            var item = new PrivilegeItem { FunctionId = "vip_year", Title = "VIP", Price = 99, DiscountPrice = 19.9, VipType = ProductVipType.Year };
            bool? paid = null;
            string order = null;

            // The callback has already run by the time PopUpLyPay returns, since paid is no longer
            // null at the next assertion.
            Assert.True(PaymentManager.Instance.PopUpLyPay(IntPtr.Zero, item, "u1", "tk", DataServicesPlatform.QH360LY, DateTime.Now, DateTime.Now,
                (suc, orderNo, bought) => { paid = suc; order = orderNo; }));

            Assert.False(paid);
            // This picks the last request whose body names the order the callback reported. Last
            // throws if no such request exists.
            JObject upload = server.Requests.Select(r => r.Json).Last(body => (string)body["partnerOrder"] == order);
            // The discount price is what gets uploaded, not Price 99: 19.9 × 100 = "1990".
            Assert.Equal("1990", (string)upload["prices"]);
            Assert.False(server.Trades[order].Paid);
        }
    }
}
