/*
 * Window that asks the shared ExpertServicesWindowVm instance to load each time Loaded fires, so
 * the loaded data outlives any single window.
 */
using System.Windows;
using DLLErrorRepairCommon.ViewModels;

namespace DLLErrorRepairCommon.Windows
{
    /// <summary> 专家服务预约窗口：打开时加载可预约时段与预约记录 </summary>
    public partial class ExpertServicesWindow : Window
    {
        public ExpertServicesWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => ExpertServicesWindowVm.Instance.Load();
        }
    }
}
