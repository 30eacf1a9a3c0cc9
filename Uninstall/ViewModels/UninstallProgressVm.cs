/*
 * Shared object reached through Instance that holds the page sequence, the uninstall state, the
 * progress value and the registered uninstall actions. App registers pages and actions at startup,
 * and page view models then call NextPage, PreviousPage, Uninstall and Exit. Uninstall jumps to
 * the progress page and starts a dispatcher timer that fills the bar toward 99 over about 60
 * seconds. It runs the actions on a background task, then speeds the bar to 100. Passing 100 marks
 * the state Uninstalled and advances one page, or exits when there is no next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CamoryUI;
using Microsoft.Win32;
using Uninstall.Configs;
using Uninstall.Utils;

namespace Uninstall.ViewModels
{
    /// <summary>
    /// 卸载的总进度状态
    /// </summary>
    public class UninstallProgressVm : UIVm
    {
       
        public static UninstallProgressVm Instance => SingleInstanceBuilder<UninstallProgressVm>.Get();

        #region Page

        UninstallPageItem _currentPageItem;
        public UninstallPageItem CurrentPageItem
        {
            get => _currentPageItem;
            set => SetValue(ref _currentPageItem, value, OnCurrentPageItemChanged);
        }

        /// <summary>
        /// Keeps CurrentPage and TopPage in step with the selected item; a null item clears both.
        /// </summary>
        private void OnCurrentPageItemChanged(UninstallPageItem newValue, UninstallPageItem oldValue)
        {
            if (newValue == null)
            {
                CurrentPage = null;
                TopPage = false;
            }
            else
            {
                CurrentPage = newValue.Page;
                TopPage = newValue.Top;
            }
        }   

        private Control _currentPage;
        public Control CurrentPage
        {
            get => _currentPage;
            private set => SetValue(ref _currentPage, value);
        }

        private bool _topPage;

        public bool TopPage
        {
            get => _topPage;
            private set => SetValue(ref _topPage, value);
        }

        readonly List<UninstallPageItem> _pages = new List<UninstallPageItem>();
        /// <summary>
        /// Replaces any earlier registration and drops null items. The first remaining item becomes
        /// current, or null when none remain.
        /// </summary>
        public void RegisterPage(params UninstallPageItem[] items)
        {
            _pages.Clear();

            if (items != null && items.Count() > 0)
            {
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        _pages.Add(item);
                    }
                }
            }
            CurrentPageItem = _pages.FirstOrDefault();
        }

        /// <summary>
        /// Makes the same moves as NextPage but reports whether one happened, so OnInstalled can
        /// exit from the last page. With no current item, it jumps to the last page and reports
        /// true.
        /// </summary>
        bool NextPageCore()
        {
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.LastOrDefault();
                return true;
            }

            // Items are compared by reference; an unregistered item gives -1 and no move.
            var index = _pages.FindIndex(p => p == CurrentPageItem);
            if (index >= 0 && index < _pages.Count - 1)
            {
                CurrentPageItem = _pages[index + 1];
                return true;
            }
            else
            {
                return false;
            }
        }

        public void NextPage()
        {
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.LastOrDefault();
                return;
            }

            var index = _pages.FindIndex(p => p == CurrentPageItem);
            // On the last page nothing happens; with 4 pages, index 3 stays put.
            if (index >= 0 && index < _pages.Count - 1)
            {
                CurrentPageItem = _pages[index + 1];
            }
        }

        public void PreviousPage()
        {
            if (CurrentPageItem == null)
            {
                CurrentPageItem = _pages.FirstOrDefault();
                return;
            }

            var index = _pages.FindIndex(p => p == CurrentPageItem);
            // The test index > 0 keeps the first page in place.
            if (index > 0 && index < _pages.Count)
            {
                CurrentPageItem = _pages[index - 1];
            }
        }

        #endregion Page

        #region 按角色分类的属性

        //根据角色切换页面
        public bool IsRoleB
        {
            get { return _isRoleB; }
            set { _isRoleB = value; }
        }

        #endregion //按角色分类的属性

        #region 运行模式属性

        /// <summary>
        ///  运行模式
        /// </summary>
        public UninstallState State
        {
            get => _state;
            private set => SetValue(ref _state, value);
        }

        #endregion //运行模式属性

        #region 进度属性

        /// <summary>
        /// 卸载进度
        /// </summary>
        public float InstallProgressValue
        {
            get => _installProgressValue;
            set => SetValue(ref _installProgressValue, value);
        }

        /// <summary>
        /// Only the first call creates a timer. While one exists, later calls keep it and its
        /// speed.
        /// </summary>
        private void StartProgressTimer(int seconds = 60)
        {
            if (_progressTimer == null)
            {
                lock (this)
                {
                    if (_progressTimer == null)
                    {
                        // Values below 1 are raised to 1, which gives a 10 ms period.
                        if (seconds < 1) seconds = 1;

                        _progressTimer = new DispatcherTimer();
                        // The period is a hundredth of the duration, so about 100 ticks of +1 take
                        // the requested time; 60 seconds gives 600 ms per tick.
                        _progressTimer.Interval = TimeSpan.FromMilliseconds(seconds * 1000 / 100);
                        _progressTimer.Tick += ProgressTimer_Tick;
                        _progressTimer.IsEnabled = true;
                    }
                }
            }
        }

        private void StopProgressTimer()
        {
            if (_progressTimer != null)
            {
                lock (this)
                {
                    if (_progressTimer != null)
                    {
                        // Disabling stops further ticks; the handler stays attached to the dropped
                        // timer.
                        _progressTimer.IsEnabled = false;
                        _progressTimer = null;
                    }
                }
            }
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            var progressValue = InstallProgressValue;

            // After ProgressDone, the bar keeps stepping by 1. Once it would pass 100, it is
            // pinned to 100, the timer stops and completion runs.
            if (_isProgressDone)
            {
                progressValue++;
                if (progressValue > 100)
                {
                    InstallProgressValue = 100;
                    StopProgressTimer();
                    OnInstalled();
                }
                else
                {
                    InstallProgressValue = progressValue;
                }
                return;
            }

            // Before completion the value is held at 99 at most, so the bar never reads 100 while
            // actions still run.
            if (progressValue > 99)
            {
                InstallProgressValue = 99;

            }
            else
            {
                progressValue++;
                if (progressValue > 99)
                {
                    InstallProgressValue = 99;
                }
                else
                {
                    InstallProgressValue = progressValue;
                }
            }

        }

        public void ProgressDo(int seconds = 60)
        {
            InstallProgressValue = 0;
            CUI.CheckInvokeOnUI(() => StartProgressTimer(seconds));
        }

        public void ProgressDone(bool isCompleted = true)
        {
            if (isCompleted)
            {
                // The remaining distance sets the final speed, so the rest takes about half a
                // second. At 40, value is 60 and the interval is about 8.3 ms, and the 61 ticks to
                // pass 100 take about 0.5 s. At 99 or above, value is clamped to 1, which gives
                // 500 ms per tick.
                var value = 100 - InstallProgressValue;
                if (value < 1)
                {
                    value = 1;
                }
                else if (value > 100)
                {
                    value = 100;
                }

                var interval = 500f / value;
                // The timer must already exist, so ProgressDo has to run first. Disabling around
                // the change restarts the period with the new interval.
                _progressTimer.IsEnabled = false;
                _progressTimer.Interval = TimeSpan.FromMilliseconds(interval);
                _isProgressDone = true;
                _progressTimer.IsEnabled = true;
            }
            else
            {
                // On failure the timer is stopped on the UI thread. The bar stays where it is, and
                // OnInstalled never runs.
                CUI.CheckInvokeOnUI(StopProgressTimer);
            }

        }

        #endregion //进度属性

        #region 动作

        #region 安装完成后

        /// <summary>
        /// Runs from the final timer tick on the UI thread.
        /// </summary>
        private void OnInstalled()
        {
            State = UninstallState.Uninstalled;
            // With App's registration, the completed page follows the progress page, so the move
            // succeeds. Exit happens only when the progress page is last.
            if (!NextPageCore())
            {
                Exit();
            }
        }

        #endregion //安装完成

        #region 触发安装的动作

        readonly List<UninstallAction> _uninstallActions = new List<UninstallAction>();
        /// <summary>
        /// Follows the same replace-and-filter rules as RegisterPage; the kept order is the run
        /// order.
        /// </summary>
        public void RegisterUninstallActions(params UninstallAction[] actions)
        {
            _uninstallActions.Clear();

            if (actions != null && actions.Count() > 0)
            {
                foreach (var item in actions)
                {
                    if (item != null)
                    {
                        _uninstallActions.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Code before the await runs on the UI thread; the actions then run on a pool thread.
        /// ProgressDone continues on the captured UI context, where the timer lives.
        /// </summary>
        public async void Uninstall()
        {
            State = UninstallState.Uninstalling;
            // If no page is flagged as the progress page, the current item becomes null and the
            // shown page clears.
            CurrentPageItem = _pages.FirstOrDefault(p => p.IsUninstallProgressPage);
            ProgressDo(60);
            await Task.Run(() =>
            {
                // Product info is read once, and every action receives the same context in
                // registration order.
                var productInfo = RegistryHelper.GetProductInfo(AppInfo.Instance.ProductCode, RegistryHive.LocalMachine, RegistryView.Registry64);
                var context = new UninstallContext() { ProductInfo = productInfo };

                foreach (var uninstallAction in _uninstallActions)
                {
                    uninstallAction.Invoke(context);
                }
            });
            ProgressDone();
        }

        public void Exit()
        {
            // Shutdown raises App.OnExit, which passes the running folder to deletion.
            Application.Current.Shutdown();
        }

        #endregion //结束退出

        #endregion //步骤动作

        #region 字段

        bool _isRoleB;
        DispatcherTimer _progressTimer;
        bool _isProgressDone;

        UninstallState _state;

        float _installProgressValue;
        #endregion //字段

    }

    /// <summary>
    /// One instance is shared by all actions in a run, so a change one action makes to ProductInfo
    /// is seen by the actions after it.
    /// </summary>
    public class UninstallContext
    {
        public Models.ProductInfo ProductInfo { get; set; }
    }

    /// <summary>
    /// Pairs a page instance with two flags: whether it is the page shown during the uninstall, and
    /// whether it is a top page, exposed through TopPage.
    /// </summary>
    public class UninstallPageItem
    {
        /// <summary>
        /// Positional order matters: the first bool is the progress flag and the second is top, so
        /// Create&lt;UninstallPage&gt;(true) marks the progress page. Each call builds a new
        /// control through its parameterless constructor.
        /// </summary>
        public static UninstallPageItem Create<T>(bool isUninstallProgressPage = false, bool top = false) where T : Control, new()
        {
            var item = new UninstallPageItem();
            item.Page = new T();
            item.IsUninstallProgressPage = isUninstallProgressPage;
            item.Top = top;
            return item;
        }

        public Control Page { get; private set; }

        public bool IsUninstallProgressPage { get; private set; }

        public bool Top { get; private set; }
    }
 
}
