/*
 * Code-behind for the progress page. It binds to the shared UninstallProgressVm.Instance, so
 * progress set elsewhere shows here.
 */
using CamoryUI;
using Uninstall.ViewModels;

namespace Uninstall.Pages
{
    public partial class UninstallPage : UIControl
    {
        public UninstallPage()
        {
            InitializeComponent();
            DataContext = UninstallProgressVm.Instance;
        }
    }
}
