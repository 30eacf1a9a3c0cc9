/*
 * Walks a WPF visual tree depth first, testing each child before its descendants and finishing one
 * child's whole subtree before moving to the next sibling.
 */
using System.Windows;
using System.Windows.Media;

namespace EasyPay.Control
{
    public static class ListBoxTool
    {
        /// <summary> 第一个类型为 T 的可视子元素（深度优先），没有时为 null </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // A direct child of type T wins at once; otherwise its subtree is searched, so a
                // deep match under the first child beats a direct match under the second.
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
