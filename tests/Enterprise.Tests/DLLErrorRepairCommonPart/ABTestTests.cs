/*
 * Tests the A/B runner's group assignment, price configs and scan/repair records, plus a second
 * class covering the user-data booking store. Groups are assigned from the config the shared
 * AppServer fixture serves and stored one per text file in RoleFolder; these files and the static
 * UserAccountHelper values stay in place between tests. The constructor sets the static platform
 * and package version before every test. Some later runs depend on what an earlier call in the
 * same test left behind.
 */
using System;
using System.IO;
using System.Linq;
using DLLErrorRepairCommon.Configs;
using DLLErrorRepairCommon.Utils;
using DLLErrorRepairCommon.ViewModels;
using EasyPay;
using Stubs;
using TorlaVex.Common.Enums;
using Xunit;
using ABTestRunner = DLLErrorRepairCommon.ABTest.ABTest;

namespace Enterprise.Tests.DLLErrorRepairCommonPart
{
    [Collection("AppServer")]
    public class ABTestTests
    {
        /// <summary>
        /// Every role file read or written below lives in this folder.
        /// </summary>
        private static readonly string RoleFolder = PathUtils.CreateFileDirectoryIfNeed(ABTestRunner.userRoleFoderName);

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the static platform and
        /// version code that two of the tests change.
        /// </summary>
        public ABTestTests(AppServerFixture fixture)
        {
            AppSettings.Default.Platform = DataServicesPlatform.QH360;
            AccountConfig.Camory_AUTH_PackageVersionCode = "1.1.0";
        }

        private static string StoredRole(string file) => File.ReadAllText(Path.Combine(RoleFolder, file));

        [Fact]
        public void RemoteConfigGivesEveryTestAGroupAndKeepsAStoredOne()
        {
            // Emptying the folder removes every stored role, so this first run must assign each
            // group itself.
            Directory.Delete(RoleFolder, true);
            Directory.CreateDirectory(RoleFolder);

            new ABTestRunner().ABRouleConfig();

            Assert.Equal("b", UserAccountHelper.WeekVipTestRole);
            Assert.Equal("b", StoredRole("abWeekSubscribeVipTestRole.txt"));
            // Any of the four groups is valid here, so the test checks only membership.
            Assert.Contains(UserAccountHelper.ABLY618ActivityTestRole, new[] { "a", "b", "c", "d" });
            Assert.Equal(UserAccountHelper.UsetRole, StoredRole("ABTestUserRole.txt"));
            // Switched off: "a".
            Assert.Equal("a", UserAccountHelper.TransAPIRole);
            Assert.Equal("a", StoredRole("abTransAPIRole.txt"));
            // The no-login test is served to everyone as "b", but this platform is held in "a".
            Assert.Equal("a", UserAccountHelper.ABNoLogin);

            // Writing "c" into the stored file and running again shows that a stored role is kept
            // instead of being reassigned.
            File.WriteAllText(Path.Combine(RoleFolder, "ABTestUserRole.txt"), "c");
            new ABTestRunner().ABRouleConfig();
            Assert.Equal("c", UserAccountHelper.UsetRole);
        }

        [Fact]
        public void PlatformAndVersionDecideTheForcedGroups()
        {
            // Removing the stored no-login role keeps a value saved by another test from standing
            // in for the forced group.
            File.Delete(Path.Combine(RoleFolder, "abNoLogin.txt"));
            AppSettings.Default.Platform = DataServicesPlatform.Qh360LongyiUwpGift;
            new ABTestRunner().ABRouleConfig();
            Assert.Equal("b", UserAccountHelper.ABNoLogin);

            AccountConfig.Camory_AUTH_PackageVersionCode = "1.0.9.2";
            new ABTestRunner().ABRouleConfig();
            Assert.Equal("a", UserAccountHelper.ABNoLogin);
        }

        [Fact]
        public void UnassignedRoleFallsBackToTheBundledConfig()
        {
            // With no stored file, the role comes from the bundled config ("a"), and that value is
            // also written to the file and to UserAccountHelper.
            File.Delete(Path.Combine(RoleFolder, "abGiftAccelerator.txt"));

            Assert.Equal("a", ABTestRunner.GetLocationABRole("abGiftAccelerator.txt"));
            Assert.Equal("a", StoredRole("abGiftAccelerator.txt"));
            Assert.Equal("a", UserAccountHelper.ABGiftAccelerator);
            File.WriteAllText(Path.Combine(RoleFolder, "abGiftAccelerator.txt"), "b");
            // HeaderDic reads the file when it is called, so the "b" written just above shows up
            // under the file name without ".txt".
            Assert.Equal("b", ABTestRunner.HeaderDic()["abGiftAccelerator"]);
        }

        [Fact]
        public void PriceConfigsFillThePriceModelsAndThePlatformOverride()
        {
            new ABTestRunner().DynamicPriceCludle();
            Assert.Equal("99", UserAccountHelper.PriceModel.retain.price);
            Assert.Equal("129", UserAccountHelper.PriceModel_old.retain.price);

            // This run with QH360 must come first, because the WPS run below is expected to keep
            // the 79 it sets.
            new ABTestRunner().OtherDynamicPriceCludle();
            Assert.Equal("79", UserAccountHelper.OtherPriceModel.retain.price);

            // A platform the file does not name keeps the override it had.
            AppSettings.Default.Platform = DataServicesPlatform.WPS;
            new ABTestRunner().OtherDynamicPriceCludle();
            Assert.Equal("79", UserAccountHelper.OtherPriceModel.retain.price);
        }

        [Fact]
        public void ScanAndRepairRecordsRoundTrip()
        {
            // A fresh mark proves that the values read back come from this run and not from
            // records left over from earlier runs.
            string mark = Guid.NewGuid().ToString("N");
            ABTestRunner.SaveScanRecord("scan " + mark);
            ABTestRunner.SaveRepairRecord("repair " + mark);
            Assert.Equal("scan " + mark, ABTestRunner.GetScanRecord());
            Assert.Equal("repair " + mark, ABTestRunner.GetRepairRecord());
        }
    }

    /// <summary>
    /// This class has no collection attribute and does not touch the server.
    /// </summary>
    public class BookingStoreTests
    {
        [Fact]
        public void BookingMarkersAreListedByPrefixUntilTheyExpire()
        {
            // The prefix encodes the slot as year, month, day, hour and minute: 2030-01-02 09:30
            // gives "203001020930".
            Assert.Equal("ReservationDataA_203001020930_", ReservationDataA.GetPrefix(new DateTime(2030, 1, 2, 9, 30, 0)));
            // A random offset of up to a million minutes puts the slot about two years wide, so
            // markers from earlier runs are unlikely to share its prefix.
            string slot = ReservationDataA.GetPrefix(new DateTime(2030, 1, 1).AddMinutes(new Random().Next(1000000)));
            Assert.True(UserDataHelper.TrySet(slot + "u1", ReservationDataA.Instance, ReservationDataA.DeleteAfterDays));
            Assert.True(UserDataHelper.TrySet(slot + "u2", ReservationDataA.Instance, ReservationDataA.DeleteAfterDays));
            // The listing order isn't checked, so the keys are sorted before they are compared.
            Assert.Equal(new[] { slot + "u1", slot + "u2" }, UserDataHelper.GetFileList(slot).OrderBy(k => k));

            // This marker is written straight to disk with an expiry in the past. The listing
            // below leaves it out and deletes its file.
            File.WriteAllText(Path.Combine(PathUtils.CreateFileDirectoryIfNeed("UserData"), slot + "gone.json"), "{\"Expire\":\"2000-01-01T00:00:00\",\"Value\":\"{}\"}");
            Assert.Equal(2, UserDataHelper.GetFileList(slot).Count());
            Assert.False(File.Exists(Path.Combine(PathUtils.CreateFileDirectoryIfNeed("UserData"), slot + "gone.json")));
        }

        [Fact]
        public void BookingCountIsReducedDownToZero()
        {
            UserDataHelper.TrySet(UserRemainingReservationCount.Key, new UserRemainingReservationCount { Count = 1 });
            // Starting from a count of 1, the first reduction gives 0 and the second stays at 0
            // rather than going below zero.
            Assert.Equal(0, UserDataHelper.ReduceReservationCount());
            Assert.Equal(0, UserDataHelper.ReduceReservationCount());
            // The stored count of 0 is returned, not the factory's 9.
            Assert.Equal(0, UserDataHelper.GetOrDefault(UserRemainingReservationCount.Key, () => new UserRemainingReservationCount { Count = 9 }).Count);
            // A key that isn't stored falls back to the factory, whose new ReservationConfig has
            // MaxDays 7.
            Assert.Equal(7, UserDataHelper.GetOrDefault(ReservationConfig.Key + "-none", () => new ReservationConfig()).MaxDays);
        }
    }
}
