/*
 * Code-behind for the confirmation page, which binds to its own newly created UninstallPageVm.
 */
using CamoryUI;
using Uninstall.ViewModels;

namespace Uninstall.Pages
{
    public partial class UninstallConfirmationPage : UIControl
    {
        public UninstallConfirmationPage()
        {
            InitializeComponent();
            DataContext = new UninstallPageVm();
        }
    }
}
