/*
 * Tests the telemetry manager end to end against the shared test server, which collects every
 * event it receives in TelemetryEvents. The constructor sends the launch report once per process,
 * and each test then triggers reports and polls the server until a matching event arrives. The
 * failure-store tests read today's stored failures through DBHelper and retry while the store is
 * busy. Most tests tag their events with a fresh Unique value, so events left by earlier tests
 * never match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs;
using TorlaVex.Common.Enums;
using Xunit;
using ZenveTor;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

namespace Enterprise.Tests.ZenveTorPart
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and run one at a time, so flipping
    /// RefuseTelemetry cannot leak into a parallel test.
    /// </summary>
    [Collection("AppServer")]
    public class ZenveTorManagerTests
    {
        private const string AppName = "DllRepair";
        /// <summary>
        /// This lock is static because xUnit builds a new instance for every test, and only a lock
        /// shared by all instances stops two constructors from both reporting the launch.
        /// </summary>
        private static readonly object LaunchLock = new object();
        private readonly AppServer server;

        public ZenveTorManagerTests(AppServerFixture fixture)
        {
            server = fixture.Server;
            lock (LaunchLock)
            {
                // Inited is checked inside the lock, so the launch is reported only once no matter
                // how many tests run.
                if (ZenveTorManager.Inited) return;
                // The device reader asks WMI, which exists only on Windows: elsewhere its first read
                // throws and later reads give an empty device.
                try { _ = LocalInfoReader.Instance; } catch (PlatformNotSupportedException) { }
                ZenveTorManager.ReportAppLaunch(AppName, "1.0.9.3", DataServicesPlatform.QH360, 1700000000, 1700000100, false,
                    new Dictionary<string, object> { { "launchMark", "first" } });
            }
        }

        private JObject Received(Func<JObject, bool> match)
        {
            // The loop polls 200 times at 50 ms, about ten seconds, before giving up with a
            // TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                JObject found = server.TelemetryEvents.FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(50);
            }
            throw new TimeoutException("event not received");
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Unlike Received, a condition still false after the last poll fails the test through
            // the assert rather than by throwing.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary> Stored failures that contain the text, read once the store is not busy (off Windows a read beside a write can meet half-written pages). </summary>
        private static int StoredCount(string text)
        {
            // The loop has no bound of its own: the filter stops catching at i == 200, so the
            // 201st busy read rethrows.
            for (int i = 0; ; i++)
            {
                try
                {
                    return DBHelper.GetUploadFailStringForToday().Count(m => m.Contains(text));
                }
                catch (Exception e) when ((e is System.IO.IOException || e is LiteDB.LiteException) && i < 200)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// The result is the prefix plus the first 8 hex digits of a new GUID, for example "page"
        /// becomes "page3f9a1c2b".
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void LaunchReportReachesTheReceiverWithTheValuesGiven()
        {
            // No test sends this event itself; it comes from the single report made in the
            // constructor.
            JObject launch = Received(e => (string)e["en"] == "wm_launch_event");

            Assert.Equal("QH360", (string)launch["c"]);
            Assert.Equal(AppName, (string)launch["a"]["ad"]);
            Assert.Equal("1.0.9.3", (string)launch["a"]["vc"]);
            Assert.Equal(1700000000, (long)launch["ep"]["first_install"]);
            Assert.Equal(1700000100, (long)launch["ep"]["last_update"]);
            Assert.Equal("first", (string)launch["u"]["launchMark"]);
            // The launch also produces a page event whose pageUrl is "Health".
            Received(e => (string)e["en"] == "page_event" && (string)e["ep"]["pageUrl"] == "Health");
        }

        [Fact]
        public void PageAndCustomEventsAreSentWithTheirButtonClickMirror()
        {
            string pageUrl = Unique("page");
            ZenveTorManager.ReportTracking(pageUrl);
            // A fresh page URL has no count yet for today, so its first serial number is 0.
            Assert.Equal(0, (int)Received(e => (string)e["en"] == "page_event" && (string)e["ep"]["pageUrl"] == pageUrl)["ep"]["serialNo"]);

            string location = Unique("loc");
            // One custom report produces two events: one named by the first argument and a
            // Button_click copy with the same Location.
            ZenveTorManager.TrackCustomEventReport("促销活动页面", location, "打开", "ok");

            JObject page = Received(e => (string)e["en"] == "促销活动页面" && (string)e["ep"]["Location"] == location);
            Assert.Equal("打开", (string)page["ep"]["ActionType"]);
            // The fourth argument shows up on the copy under the key "Statue".
            JObject mirror = Received(e => (string)e["en"] == "Button_click" && (string)e["ep"]["Location"] == location);
            Assert.Equal("ok", (string)mirror["ep"]["Statue"]);
        }

        [Fact]
        public void PurchaseIsReportedWithOrderAndState()
        {
            string order = Unique("order");
            // Passing true yields state "success", and the null source argument is reported as the
            // default source string asserted below.
            ZenveTorManager.ReportPurchase(PurchaseEventParamModel.PurchaseCategory.one_year, 9900, "CNY", "QH360", order, true, null, "年度会员");

            JObject purchase = Received(e => (string)e["en"] == "purchase" && (string)e["ep"]["purchase_order"] == order);
            Assert.Equal(9900, (int)purchase["ep"]["purchase_amount"]);
            Assert.Equal("success", (string)purchase["ep"]["purchase_state"]);
            Assert.Equal("直接购买", (string)purchase["ep"]["purchase_source"]);
            Assert.Equal("年度会员", (string)purchase["ep"]["Purchase_Content"]);
            Assert.Equal(JTokenType.Integer, purchase["ep"]["SerialNo"].Type);
        }

        [Fact]
        public void ExceptionReportCarriesEveryInnerMessage()
        {
            string mark = Unique("boom");
            // The mark appears in both the outer and the inner message, so the assert below checks
            // that the inner message reaches errorMsg too.
            ZenveTorManager.ReportException(new InvalidOperationException(mark, new ArgumentException("inner-" + mark)));

            JObject report = Received(e => (string)e["en"] == "WinExceptionEvent" && ((string)e["ep"]["errorMsg"]).Contains(mark));
            Assert.Contains("inner-" + mark, (string)report["ep"]["errorMsg"]);
        }

        [Fact]
        public void SerialNumbersCountPerNameWithinTheDay()
        {
            string name = Unique("count");
            // Each call returns the current count for the name and then increments it: 0, 1, 2; an
            // unseen name starts again at 0.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { DBHelper.GetUpdateSerialNo(name), DBHelper.GetUpdateSerialNo(name), DBHelper.GetUpdateSerialNo(name) });
            Assert.Equal(0, DBHelper.GetUpdateSerialNo(Unique("other")));
        }

        [Fact]
        public void FailedEventIsStoredThenResentOnTheNextStartAndRemoved()
        {
            string location = Unique("resend");
            // While the server refuses events, failed sends are written to the store instead.
            server.RefuseTelemetry = true;
            // The VIP flag changes between the store and the resend (the resending client starts with its own flag).
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, "TrackVip");
            try
            {
                ZenveTorManager.ReportTracking("Health");
                ZenveTorManager.TrackCustomEventReport("登录", location, "扫码");
                // The two stored entries for the location are the custom event and its
                // Button_click copy.
                WaitFor(() => StoredCount(location) == 2);
            }
            finally
            {
                // Both settings are restored in finally so a failed wait cannot leave later tests
                // with a refusing server.
                server.RefuseTelemetry = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, "TrackVip");
            }
            // The "Health" page report is not kept in the store even though it was refused.
            Assert.Equal(0, StoredCount("\"pageUrl\":\"Health\""));

            // A start that finds the store busy (the heartbeat writes to it) resends nothing: start again.
            Func<JObject, bool> login = e => (string)e["en"] == "登录" && (string)e["ep"]["Location"] == location;
            // Each new PostClient is a fresh start that may resend the store; the loop tries up to
            // five starts and waits about two seconds after each.
            for (int i = 0; i < 5 && !server.TelemetryEvents.Any(login); i++)
            {
                new PostClient();
                for (int j = 0; j < 40 && !server.TelemetryEvents.Any(login); j++) Thread.Sleep(50);
            }

            JObject resent = Received(login);
            Assert.Equal("扫码", (string)resent["ep"]["ActionType"]);
            Received(e => (string)e["en"] == "Button_click" && (string)e["ep"]["Location"] == location);
            // After a successful resend the stored entries are removed.
            WaitFor(() => StoredCount(location) == 0);
        }
    
        /// <summary>
        /// Target type for DicToObject, with one property for each kind of value tested below.
        /// </summary>
        private class Fields
        {
            public string Name { get; set; }
            public bool On { get; set; }
            public bool Off { get; set; }
            public long Count { get; set; }
            public DateTime When { get; set; }
            public List<string> Tags { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void DictionaryValuesOfEveryKindFillTheObject()
        {
            var tags = new List<string> { "a" };
            // The inputs cover a string parsed into a bool, null, empty strings for long and
            // DateTime, a list, and a plain int.
            var model = DataHandle.DicToObject<Fields>(new Dictionary<string, object>
            {
                { "Name", "n" }, { "On", "true" }, { "Off", null }, { "Count", "" }, { "When", "" }, { "Tags", tags }, { "Size", 5 }
            });

            Assert.Equal("n", model.Name);
            Assert.True(model.On);
            // A null value leaves the bool at false and an empty string leaves the long at 0.
            Assert.False(model.Off);
            Assert.Equal(0L, model.Count);
            // Assert.Same proves the list reference is assigned as is, not copied.
            Assert.Same(tags, model.Tags);
            Assert.Equal(5, model.Size);
        }
    }
}
