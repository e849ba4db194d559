/*
 * A help entry that pairs an image with text: ImageSource passes straight through to the Image
 * element, and the Text dependency property is mirrored into the TextBlock by its change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Project
{
    public partial class HelpItem : UserControl
    {
        #region Fields
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HelpItem), new PropertyMetadata("", OnTextPropertyChanged));
        #endregion

        #region Properties
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public System.Windows.Media.ImageSource ImageSource
        {
            get { return Image.Source; }
            set { Image.Source = value; }
        }
        #endregion

        public HelpItem()
        {
            InitializeComponent();
        }

        #region Events
        private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when Text changes, so the empty default is never written to the TextBlock.
            HelpItem me = source as HelpItem;
            me.TextBlock.Text = (string)e.NewValue;
        }
        #endregion
    }
}
