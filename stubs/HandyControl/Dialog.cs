// Stand-in for the HandyControl WPF library (not served by any registry here): only the dialog members
// that the code calls. A dialog is shown as a window owned by the window registered under its token
// (Dialog.Token), or by the main window; GetResultAsync completes when the content's view model calls
// its CloseAction.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Tools.Extension;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private static readonly Dictionary<object, Window> Shown = new Dictionary<object, Window>();

        /// <summary> Registers a window as the host of the dialogs shown under a token. </summary>
        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null));

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        public static Dialog Show(object content, string token = "")
        {
            var dialog = new Dialog { Content = content };
            var window = new Window
            {
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = FindHost(token),
            };
            Shown[dialog] = window;
            Shown[content] = window;
            window.Closed += (s, e) => { Shown.Remove(dialog); Shown.Remove(content); };
            window.Show();
            return dialog;
        }

        public static T Show<T>(string token = "") where T : new()
        {
            var content = new T();
            Show(content, token);
            return content;
        }

        internal static void Close(object element)
        {
            if (Shown.TryGetValue(element, out Window window))
            {
                window.Close();
            }
        }

        private static Window FindHost(string token)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (GetToken(window) == token)
                {
                    return window;
                }
            }
            return Application.Current.MainWindow;
        }
    }
}

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        /// <summary> Configures the content's view model when it is a <typeparamref name="TViewModel"/>. </summary>
        public static FrameworkElement Initialize<TViewModel>(this FrameworkElement element, Action<TViewModel> configure)
        {
            if (ViewModelOf(element) is TViewModel viewModel)
            {
                configure?.Invoke(viewModel);
            }
            return element;
        }

        /// <summary> Completes with the view model's result when it closes the dialog. </summary>
        public static Task<T> GetResultAsync<T>(this FrameworkElement element)
        {
            var completion = new TaskCompletionSource<T>();
            if (ViewModelOf(element) is IDialogResultable<T> viewModel)
            {
                viewModel.CloseAction = () =>
                {
                    Controls.Dialog.Close(element);
                    completion.TrySetResult(viewModel.Result);
                };
            }
            else
            {
                completion.SetException(new InvalidOperationException("The dialog's content has no IDialogResultable<" + typeof(T).Name + "> view model."));
            }
            return completion.Task;
        }

        private static object ViewModelOf(FrameworkElement element)
        {
            return element is Controls.Dialog dialog && dialog.Content is FrameworkElement content ? content.DataContext : element.DataContext;
        }
    }
}
