/*
 * A plain text button whose Text dependency property is copied into its TextBlock by a change
 * callback, and whose background switches to a lighter highlight from
 * CalculatorButton.GetHighlightBrush while it is pressed. It starts on a dark gray (24, 24, 24)
 * background; setting TextBackground replaces both the normal and the highlight brush. Releasing
 * the button or leaving it restores the normal brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Project
{
    public partial class CalculatorSimpleButton : UserControl
    {
        #region Fields
        /// <summary>
        /// The empty-string default does not invoke the callback, so the TextBlock keeps its XAML
        /// content until Text is actually set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CalculatorSimpleButton), new PropertyMetadata("", OnTextPropertyChanged));
        SolidColorBrush _brush;
        SolidColorBrush _brushSelected;
        #endregion

        #region Properties
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Brush TextForeground
        {
            get {  return TextBlock.Foreground; }
            set { TextBlock.Foreground = value; }
        }

        public SolidColorBrush TextBackground
        {
            get { return _brush; }
            set{
                _brush = value;
                // The highlight is recomputed from the new brush, so the pressed color keeps
                // following the background.
                _brushSelected = CalculatorButton.GetHighlightBrush(_brush);
                LayoutRoot.Background = _brush;
            }
        }
        #endregion

        public CalculatorSimpleButton()
        {
            InitializeComponent();
            _brush = new SolidColorBrush(Color.FromArgb(255, 24, 24, 24));
            _brushSelected = CalculatorButton.GetHighlightBrush(_brush);
            LayoutRoot.Background = _brush;
            LayoutRoot.MouseLeftButtonDown += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonDown);
            LayoutRoot.MouseLeftButtonUp += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonUp);
            LayoutRoot.MouseLeave += new MouseEventHandler(LayoutRoot_MouseLeave);
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LayoutRoot.Background = _brushSelected;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LayoutRoot.Background = _brush;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            LayoutRoot.Background = _brush;
        }

        #region Events
        private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CalculatorSimpleButton me = source as CalculatorSimpleButton;
            // The callback is where the new value reaches the TextBlock, whether Text was set in
            // code or in XAML.
            me.TextBlock.Text = (string)e.NewValue;
        }
        #endregion
    }
} 
