/*
 * Code-behind for the completion page. Each instance gets its own new UninstallPageVm, not shared
 * with other pages.
 */
using CamoryUI;
using Uninstall.ViewModels;

namespace Uninstall.Pages
{
    public partial class UninstallCompletedPage : UIControl
    {
        public UninstallCompletedPage()
        {
            InitializeComponent();
            DataContext = new UninstallPageVm();
        }
    }
}
