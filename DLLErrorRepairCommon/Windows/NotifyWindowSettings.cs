/*
 * Holds display options for a notification window. FullContent and ShowCloseButton default to
 * true, and Delay is nullable, so unset differs from zero.
 */
using System.Windows;
using System.Windows.Media;

namespace DLLErrorRepairCommon.Windows
{
    public class NotifyWindowSettings
    {
        public string Title { get; set; }

        public string IconUri { get; set; }

        public int? Delay { get; set; }

        public bool FullContent { get; set; } = true;

        public bool ShowCloseButton { get; set; } = true;

        public Brush TitleBrush { get; set; }
    }
}
