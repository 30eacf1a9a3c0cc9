/*
 * View model for the discounts page. It shows a price and a claimed count, and its command starts
 * the installed main program and then closes the uninstaller. The count starts from the value kept
 * in TempConfig plus a random 10 to 199. A dispatcher timer then adds 1 or 2 at random 1 to 9
 * second gaps, saving the count back to TempConfig each time and drawing a new gap.
 */
using CamoryUI;
using System;
using System.IO;
using Microsoft.Win32;
using Uninstall.Configs;
using Uninstall.Utils;
using System.Windows.Threading;
using System.Windows.Input;

namespace Uninstall.ViewModels
{
    public class GetDiscountsPageVm : UninstallPageVm
    {

        public decimal Price
        {
            get => _price;
            set => SetValue(ref _price, value);
        }

        public int ClaimedCount
        {
            get => _claimedCount;
            set => SetValue(ref _claimedCount, value);
        }

        decimal _price = 19.9m;

        int _claimedCount;

        public ICommand GetDiscountsCommand => EnsureCommand(
            () =>
            {
                GetDiscounts();
            });

        DispatcherTimer _claimedCountTimer;
        public GetDiscountsPageVm() : base()
        {
            // For example, a stored 500 plus a draw of 37 shows 537. This is saved back at once,
            // so the next instance starts from 537.
            ClaimedCount = TempConfig.Instance.ClaimedCount + new Random().Next(10, 200);
            TempConfig.Instance.ClaimedCount = ClaimedCount;
            StartClaimedCountTimer();
        }

        public virtual void GetDiscounts()
        {
            // A --app-location value, as passed by the Temp relaunch, wins. Otherwise the folder
            // comes from the product's 64-bit machine registry entry.
            string appLocation = CommandArgs.Value?.AppLocation;

            if (string.IsNullOrWhiteSpace(appLocation))
            {
                appLocation = RegistryHelper.GetProductInfo(
                AppInfo.Instance.ProductCode,
                RegistryHive.LocalMachine,
                RegistryView.Registry64)?.InstallLocation;

                if (string.IsNullOrWhiteSpace(appLocation))
                {
                    CUI.ShowWarningMessageBox(CUI.GetLang("L_Msg_NotFoundInstalledApp"));
                    return;
                }
            }

            string appExePath;
            try
            {
                // Path.Combine throws on invalid path characters, which is treated like a missing
                // installation.
                appExePath = Path.Combine(appLocation, AppInfo.Instance.AppExeName);
            }
            catch
            {
                CUI.ShowWarningMessageBox(CUI.GetLang("L_Msg_NotFoundInstalledApp"));
                return;
            }

            // The main program is started with --uninstall-act, and the uninstaller then shuts
            // down without running any uninstall action.
            ProcessHelper.TryRun(appExePath, "--uninstall-act");
            UninstallProgressVm.Instance.Exit();         
        }


        private void StartClaimedCountTimer()
        {
            // The lock guards creation. Tick is raised on the dispatcher thread that created the
            // timer.
            lock (this)
            {
                if (_claimedCountTimer == null)
                {
                    _claimedCountTimer = new DispatcherTimer();
                    _claimedCountTimer.Interval = GetClaimedCountTimerInterval();
                    _claimedCountTimer.Tick += ClaimedCountTimer_Tick;
                    _claimedCountTimer.Start();
                }
            }
        }
        /// <summary>
        /// Stops and restarts the timer with a fresh random interval, so each gap between
        /// increments differs.
        /// </summary>
        private void ResetClaimedCountTimer()
        {
            lock (this)
            {
                if (_claimedCountTimer != null)
                {
                    _claimedCountTimer.Stop();
                    _claimedCountTimer.Interval = GetClaimedCountTimerInterval();
                    _claimedCountTimer.Start();
                }
            }
        }
        /// <summary>
        /// Unhooks the handler and drops the timer, so a later StartClaimedCountTimer creates a new
        /// one.
        /// </summary>
        private void StopClaimedCountTimer()
        {
            lock (this)
            {
                if (_claimedCountTimer != null)
                {
                    _claimedCountTimer.Stop();
                    _claimedCountTimer.Tick -= ClaimedCountTimer_Tick;
                    _claimedCountTimer = null;
                }
            }
        }

        /// <summary>
        /// Next(1, 10) excludes 10, so the delay is 1 to 9 whole seconds.
        /// </summary>
        private TimeSpan GetClaimedCountTimerInterval() => TimeSpan.FromSeconds(new Random().Next(1, 10));

        private void ClaimedCountTimer_Tick(object sender, EventArgs e)
        {
            ResetClaimedCountTimer();
            // Adds 1 or 2, since the upper bound 3 is excluded.
            ClaimedCount = ClaimedCount + new Random().Next(1,3);
            TempConfig.Instance.ClaimedCount = ClaimedCount;
        }

    }

}
