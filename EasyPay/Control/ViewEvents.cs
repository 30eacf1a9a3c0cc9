/*
 * Attached property Loaded that takes an ICommand and executes it, with a null parameter, when the
 * element raises its Loaded event, so XAML can tie a view-model command to view loading.
 */
using System.Windows;
using System.Windows.Input;

namespace EasyPay.Control
{
    /// <summary> 视图加载时执行视图模型的命令（Loaded 附加属性） </summary>
    public static class ViewEvents
    {
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached(
            "Loaded", typeof(ICommand), typeof(ViewEvents), new PropertyMetadata(null, OnLoadedChanged));

        public static void SetLoaded(DependencyObject element, ICommand value) => element.SetValue(LoadedProperty, value);

        public static ICommand GetLoaded(DependencyObject element) => (ICommand)element.GetValue(LoadedProperty);

        private static void OnLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is added only when the value first goes from null to set, so later
            // command changes add no second handler. The handler reads the current value each
            // time, so the newest command runs. Targets that are not FrameworkElements are
            // ignored.
            if (d is FrameworkElement element && e.OldValue == null)
            {
                element.Loaded += (s, args) => GetLoaded(element)?.Execute(null);
            }
        }
    }
}
