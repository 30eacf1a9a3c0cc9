using System.Windows.Controls;

namespace CamoryUI
{
    /// <summary> 页面与控件的基类 </summary>
    public class UIControl : UserControl
    {
    }
}
