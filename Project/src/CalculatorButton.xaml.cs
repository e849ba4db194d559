/*
 * A user control that shows one calculator key as plain text, a circled inverted label, a formula
 * rendered through a shared Calculator and Drawer, or a three-position switcher (digits 1 to 3 for
 * "shift", Rad/Deg/Gra for "angleMeasure"). Assigning Key rebuilds the display in SetFunction and,
 * for switcher keys, subscribes to the key's SwitchNumberChanged so that SetSwitcher re-highlights
 * the selected position. Pressing tints the background with a lighter variant of the key color;
 * releasing restores it and, when switching is enabled, calls Switch on the key. Brushes,
 * calculator and drawer are static and are created once, by the first instance constructed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mathematics;

namespace Project
{  
    public partial class CalculatorButton : UserControl
    { 
        #region Fields
        private Data.Key _key;
        private int _keyboardIndex;
        private int _keyboardPosition;
        /// <summary>
        /// Set true by the constructor, then rewritten by SetFunction, which leaves it true only
        /// for the shift and angleMeasure keys.
        /// </summary>
        private bool _enableSwitcher;

        /// <summary>
        /// Shared by every button; a null value means Initialize has not yet built the static
        /// calculator, drawer and brushes.
        /// </summary>
        private static Calculator _calculator;
        private static Drawer _drawer;
        private static SolidColorBrush _foregroundBrush;
        private static SolidColorBrush _foregroundBrushSelected;
        private static SolidColorBrush _blueBrush;
        private static SolidColorBrush _blueBrushSelected;
        private static SolidColorBrush _redBrush;
        private static SolidColorBrush _redBrushSelected;
        private static SolidColorBrush _darkGrayBrush;
        private static SolidColorBrush _darkGrayBrushSelected;
        private static SolidColorBrush _grayBrush;
        private static SolidColorBrush _grayBrushSelected;
        #endregion

        #region Properties
        public Data.Key Key
        {
            get{ return _key; }
            // The previous key's handler is removed before the new key is stored, so a reused
            // button stops reacting to its old key; SetFunction then rebuilds the display and
            // subscribes again where needed.
            set{ if (_key != null)
                   _key.SwitchNumberChanged -= new Data.Key.SwitchNumberEventHandeler(Key_SwitchNumberChanged);
                 _key = value; SetFunction(); }
        }

        public int KeyboardIndex
        {
            get { return _keyboardIndex; }
            set { _keyboardIndex = value;}
        }

        public int KeyboardPosition
        {
            get { return _keyboardPosition; }
            set { _keyboardPosition = value; }
        }

        public bool EnableSwitcher
        {
            get { return _enableSwitcher; }
            set { _enableSwitcher = value; }
        }
        #endregion

        public CalculatorButton()
        {
            // Initialize must come before the Foreground assignment below, which reads the static
            // _blueBrush it creates.
            Initialize();
            InitializeComponent();
            LayoutRoot.MouseLeftButtonDown   += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonDown);
            LayoutRoot.MouseLeftButtonUp     += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonUp);
            LayoutRoot.MouseLeave            += new MouseEventHandler(LayoutRoot_MouseLeave);
            TextBlockInverted.Foreground = _blueBrush;
            _enableSwitcher = true;
        }

        #region Events
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetBackgroundColor(true);
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetBackgroundColor(false);
            // Switching happens on release, not on press, and only while _enableSwitcher is true.
            if (_enableSwitcher)
            {
                _key.Switch();
            }
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(false);
        }

        private void Key_SwitchNumberChanged(Data.Key key)
        {
            SetSwitcher();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Clears every text block, the unit names, the ellipse and the drawing first, so a reused
        /// button keeps nothing from its previous key.
        /// </summary>
        private void SetFunction()
        {
            TextBlock.Text = "";
            TextBlockInverted.Text = "";
            TextBlockA.Text = "";
            TextBlockB.Text = "";
            TextBlockC.Text = "";
            TextBlock1.Text = "";
            TextBlock2.Text = "";
            TextBlock3.Text = "";
            DrawingBox.Children.Clear();
            TextBlock1.Tag = null;
            Ellipse.Visibility = System.Windows.Visibility.Collapsed;
            _enableSwitcher = false;
            // Shift uses the digit blocks A to C; TextBlock1.Tag stays null, so SetSwitcher leaves
            // the unit blocks empty.
            if (Key.Name == "shift")
            {
                TextBlockA.Text = "1";
                TextBlockB.Text = "2";
                TextBlockC.Text = "3";
                _key.SwitchNumberChanged += new Data.Key.SwitchNumberEventHandeler(Key_SwitchNumberChanged);
                _enableSwitcher = true;
                SetSwitcher();
            }
            else if(Key.Name == "angleMeasure")
            {
                // The unit names live in the Tags and SetSwitcher writes them to Text, the
                // selected one in full and the others as their first letter; with Deg selected the
                // blocks read R, Deg, G.
                TextBlock1.Tag = "Rad";
                TextBlock2.Tag = "Deg";
                TextBlock3.Tag = "Gra";
                _key.SwitchNumberChanged += new Data.Key.SwitchNumberEventHandeler(Key_SwitchNumberChanged);
                _enableSwitcher = true;
                SetSwitcher();
            }
            else if (Key.IsKeyTermDrawing)
            {
                // Keys flagged IsKeyTermDrawing render KeyTerm as a formula on the canvas instead
                // of as text.
                Draw(DrawingBox, Key.KeyTerm);
            }
            else if (Key.Name == "help" || Key.Name == "review" || Key.Name == "donation")
            {
                // These three keys show their text in the inverted block, with the ellipse made
                // visible behind it.
                TextBlockInverted.Text = Key.KeyTerm;
                Ellipse.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TextBlock.Text = Key.KeyTerm;
                Ellipse.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Every key starts in its unpressed color.
            SetBackgroundColor(false);
        }

        /// <summary>
        /// Picks the brush matching the key's Color, using the lighter variant when selected; a
        /// Color outside the four handled values leaves the background unchanged.
        /// </summary>
        private void SetBackgroundColor(bool selected)
        {
            if(selected)
            {
                if (_key.Color == Data.KeyColor.Blue)
                {
                    LayoutRoot.Background = _blueBrushSelected;
                    return;
                }
                if (_key.Color == Data.KeyColor.Red)
                {
                    LayoutRoot.Background = _redBrushSelected;
                    return;
                }
                if (_key.Color == Data.KeyColor.DarkGray)
                {
                    LayoutRoot.Background = _darkGrayBrushSelected;
                    return;
                }
                if (_key.Color == Data.KeyColor.Gray)
                {
                    LayoutRoot.Background = _grayBrushSelected;
                    return;
                }
            }
            else
            {
                if (_key.Color == Data.KeyColor.Blue)
                {
                    LayoutRoot.Background = _blueBrush;
                    return;
                }
                if (_key.Color == Data.KeyColor.Red)
                {
                    LayoutRoot.Background = _redBrush;
                    return;
                }
                if (_key.Color == Data.KeyColor.DarkGray)
                {
                    LayoutRoot.Background = _darkGrayBrush;
                    return;
                }
                if (_key.Color == Data.KeyColor.Gray)
                {
                    LayoutRoot.Background = _grayBrush;
                    return;
                }
            }
        }

        /// <summary>
        /// Highlights the position given by SwitchNumber, treating any value other than 0 or 1 as
        /// the third position: the selected digit block gets size 35 and the others 21, and when
        /// unit Tags are present the selected unit gets size 25 and its full name while the others
        /// get size 14.
        /// </summary>
        private void SetSwitcher()
        {
            if (_key.SwitchNumber == 0)
            {
                TextBlockA.Foreground = _foregroundBrushSelected;
                TextBlockB.Foreground = _foregroundBrush;
                TextBlockC.Foreground = _foregroundBrush;
                TextBlockA.FontSize = 35;
                TextBlockB.FontSize = 21;
                TextBlockC.FontSize = 21;              
                if (TextBlock1.Tag != null)
                {
                    TextBlock1.Foreground = _foregroundBrushSelected;
                    TextBlock2.Foreground = _foregroundBrush;
                    TextBlock3.Foreground = _foregroundBrush;                
                    TextBlock1.FontSize = 25;
                    TextBlock2.FontSize = 14;
                    TextBlock3.FontSize = 14;
                    TextBlock1.Text = TextBlock1.Tag as string;
                    TextBlock2.Text = (TextBlock2.Tag as string)[0].ToString();
                    TextBlock3.Text = (TextBlock3.Tag as string)[0].ToString();
                }                             
            }
            else if (_key.SwitchNumber == 1)
            {
                TextBlockA.Foreground = _foregroundBrush;
                TextBlockB.Foreground = _foregroundBrushSelected;
                TextBlockC.Foreground = _foregroundBrush;
                TextBlockA.FontSize = 21;
                TextBlockB.FontSize = 35;
                TextBlockC.FontSize = 21;
                if (TextBlock1.Tag != null)
                {
                    TextBlock1.Foreground = _foregroundBrush;
                    TextBlock2.Foreground = _foregroundBrushSelected;
                    TextBlock3.Foreground = _foregroundBrush;
                    TextBlock1.FontSize = 14;
                    TextBlock2.FontSize = 25;
                    TextBlock3.FontSize = 14;
                    TextBlock1.Text = (TextBlock1.Tag as string)[0].ToString(); 
                    TextBlock2.Text = TextBlock2.Tag as string;
                    TextBlock3.Text = (TextBlock3.Tag as string)[0].ToString();
                }
            }
            else
            {
                TextBlockA.Foreground = _foregroundBrush;
                TextBlockB.Foreground = _foregroundBrush;
                TextBlockC.Foreground = _foregroundBrushSelected;
                TextBlockA.FontSize = 21;
                TextBlockB.FontSize = 21;
                TextBlockC.FontSize = 35;                 
                if (TextBlock1.Tag != null)
                {
                    TextBlock1.Foreground = _foregroundBrush;
                    TextBlock2.Foreground = _foregroundBrush;
                    TextBlock3.Foreground = _foregroundBrushSelected;
                    TextBlock1.FontSize = 14;
                    TextBlock2.FontSize = 14;
                    TextBlock3.FontSize = 25;                    
                    TextBlock1.Text = (TextBlock1.Tag as string)[0].ToString();
                    TextBlock2.Text = (TextBlock2.Tag as string)[0].ToString();
                    TextBlock3.Text = TextBlock3.Tag as string;
                }
            }           
        }

        private void Initialize()
        {
            if (_calculator == null)
            {
                // Runs once, for the first button; the calculator is given the drawer's
                // MeasureText so its layout uses the same text metrics the drawer paints with.
                _drawer = new Drawer(false, 1.4, false);
                _drawer.PlaceholderZoom = 0.8;
                _calculator = new Calculator();
                _calculator.MeasureText = _drawer.MeasureText;
                // Unselected labels are white at alpha 80, so they look dimmed next to the opaque
                // white of the selected one.
                _foregroundBrush        = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255));
                _foregroundBrushSelected = new SolidColorBrush(Colors.White);
                _blueBrush              = new SolidColorBrush(Color.FromArgb(255, 24, 24, 80));
                _redBrush               = new SolidColorBrush(Color.FromArgb(255, 80, 24, 24));
                _darkGrayBrush          = new SolidColorBrush(Color.FromArgb(255, 24, 24, 24));
                _grayBrush              = new SolidColorBrush(Color.FromArgb(255, 48, 48, 48));
                _blueBrushSelected      = GetHighlightBrush(_blueBrush);
                _redBrushSelected       = GetHighlightBrush(_redBrush);
                _darkGrayBrushSelected  = GetHighlightBrush(_darkGrayBrush);
                _grayBrushSelected      = GetHighlightBrush(_grayBrush);
            }
        }

        private static void Draw(Canvas control, string s)
        {
            // A "|" in the term marks a cursor position; it is removed from the string and its
            // index passed to Calculator.Draw, or -1 when the term has none.
            int cursor = s.IndexOf("|");
            if (cursor > -1)
            {
                s = s.Remove(cursor, 1);
            }
            Tree tree = _calculator.CreateDrawingTree(s);
            _calculator.Draw(tree, Mathematics.FontSize.Medium, cursor);
            // The canvas is sized to the drawing's dimensions multiplied by the drawer's Zoom, so
            // it matches the scaled formula.
            control.Width = tree.Drawing.Width * _drawer.Zoom;
            control.Height = tree.Drawing.Height * _drawer.Zoom;
            control.Children.Clear();
            _drawer.DrawTree(control, tree, 0, 0);
        }

        /// <summary>
        /// Moves each RGB channel 30% of the way toward 255 and keeps alpha; the blue brush (24,
        /// 24, 80) becomes (93, 93, 132), since 24 + 231 * 0.3 = 93.3 and 80 + 175 * 0.3 = 132.5,
        /// both truncated by the byte cast.
        /// </summary>
        public static SolidColorBrush GetHighlightBrush(SolidColorBrush brush)
        {
            Color color = brush.Color;
            return new SolidColorBrush(Color.FromArgb(color.A,
                                                      (byte)(brush.Color.R + (255 - brush.Color.R) * 0.3),
                                                      (byte)(brush.Color.G + (255 - brush.Color.G) * 0.3),
                                                      (byte)(brush.Color.B + (255 - brush.Color.B) * 0.3)));
        }
        #endregion
    }
}
