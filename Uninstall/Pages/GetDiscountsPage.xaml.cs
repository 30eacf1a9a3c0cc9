/*
 * First page of the discounts flow. Each instance gets its own new view model as data context.
 */
using CamoryUI;
using Uninstall.ViewModels;

namespace Uninstall.Pages
{
    /// <summary>
    /// GetDiscountsPage.xaml 的交互逻辑
    /// </summary>
    public partial class GetDiscountsPage : UIControl
    {
        public GetDiscountsPage()
        {
            InitializeComponent();
            DataContext = new GetDiscountsPageVm();
        }

    }
}
