/*
 * Shared UI helpers. CheckInvokeOnUI runs a delegate on the WPF dispatcher thread, and the
 * message-box and active-window helpers all go through it, so they can be called from worker
 * threads. Captions come from GetLang, which looks a key up in the running application's resources
 * first. Failing that, it looks in this library's own zh-CN dictionary, which is loaded once into
 * _lang and kept. Methods that return a value set a captured local inside the delegate; this works
 * because Dispatcher.Invoke blocks until the delegate has run.
 */
using System;
using System.Linq;
using System.Windows;

namespace CamoryUI
{
    public enum CUIMessageBoxResult
    {
        Cancel,
        Confirmation,
    }

    /// <summary> 界面公共方法：UI 线程调用、消息框与语言字符串 </summary>
    public static class CUI
    {
        /// <summary>
        /// Library dictionary: null until the first GetLang miss, then loaded and reused for every
        /// later lookup.
        /// </summary>
        private static ResourceDictionary _lang;

        /// <summary> 在 UI 线程上执行；已在 UI 线程或没有 Application 时直接执行 </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // With no Application there is no dispatcher, so the action runs directly on the
            // caller's thread.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke is synchronous, so any variable the action assigns is already set when
                // CheckInvokeOnUI returns.
                dispatcher.Invoke(action);
            }
        }

        public static void ShowWarningMessageBox(string message)
        {
            CheckInvokeOnUI(() => MessageBox.Show(message, GetLang("L_Caption_Warning"), MessageBoxButton.OK, MessageBoxImage.Warning));
        }

        public static void ShowNoticeMessageBox(string message)
        {
            CheckInvokeOnUI(() => MessageBox.Show(message, GetLang("L_Caption_Notice"), MessageBoxButton.OK, MessageBoxImage.Information));
        }

        public static void ShowErrorMessageBox(string message)
        {
            CheckInvokeOnUI(() => MessageBox.Show(message, GetLang("L_Caption_Error"), MessageBoxButton.OK, MessageBoxImage.Error));
        }

        /// <summary> 当前激活的窗口，没有时为主窗口 </summary>
        public static Window GetAcitveWindow()
        {
            Window active = null;
            // Prefers the window whose IsActive is true, falls back to MainWindow, and yields null
            // when there is no Application.
            CheckInvokeOnUI(() => active = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow);
            return active;
        }

        public static void ShowMessageBox(string message)
        {
            CheckInvokeOnUI(() => MessageBox.Show(message, GetLang("L_Caption_Notice"), MessageBoxButton.OK, MessageBoxImage.Information));
        }

        /// <summary> 确认框：确定为 Confirmation，否则为 Cancel </summary>
        public static CUIMessageBoxResult ShowConfirmationMessageBox(string message)
        {
            // Starts as Cancel, so anything other than an explicit OK maps to Cancel, including
            // closing an OKCancel box with its close button.
            MessageBoxResult result = MessageBoxResult.Cancel;
            CheckInvokeOnUI(() => result = MessageBox.Show(message, GetLang("L_Caption_Notice"), MessageBoxButton.OKCancel, MessageBoxImage.Question));
            return result == MessageBoxResult.OK ? CUIMessageBoxResult.Confirmation : CUIMessageBoxResult.Cancel;
        }

        /// <summary> 语言字符串：先找应用的资源，再找本库的 Lang/zh-CN.xaml；都没有时返回键本身 </summary>
        public static string GetLang(string key)
        {
            // Only string resources count; a resource of another type under the same key falls
            // through to the library dictionary.
            if (Application.Current?.TryFindResource(key) is string text)
            {
                return text;
            }
            if (_lang == null)
            {
                _lang = new ResourceDictionary { Source = new Uri("pack://application:,,,/CamoryUI;component/Lang/zh-CN.xaml") };
            }
            // The ResourceDictionary indexer gives null for a missing key, so the key itself is
            // returned; for example, GetLang("L_X") gives "L_X" when neither source has it.
            return _lang[key] as string ?? key;
        }
    }
}
