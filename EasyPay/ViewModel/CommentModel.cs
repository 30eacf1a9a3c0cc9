/*
 * Plain data holder for one comment entry, with five bitmap images and three strings as settable
 * properties, and no validation or logic.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyPay.ViewModel
{
    public class CommentModel
    {
        public BitmapImage HeadImg { get; set; }
        public BitmapImage AvatorHeader { get; set; }
        public BitmapImage AvatorAsk { get; set; }
        public BitmapImage AvatorHeader1 { get; set; }
        public BitmapImage AvatorAnswer { get; set; }
        public string AnswerName { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
    }
}
