/*
 * Main window code-behind. Its only logic refuses to close while the progress view model reports
 * an uninstall in progress.
 */
using System.ComponentModel;
using System.Windows;
using Uninstall.Configs;
using Uninstall.Pages;
using Uninstall.Utils;
using Uninstall.ViewModels;

namespace Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (UninstallProgressVm.Instance.State == UninstallState.Uninstalling)
            {
                // In every other state the window closes normally.
                e.Cancel = true;
            }
        }
    }
}
