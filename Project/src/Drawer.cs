/*
 * Renders a Tree of positioned texts and lines onto a Canvas, scaling every coordinate, font size
 * and stroke by a zoom factor, and measures text using the same size rules. A public DrawTree call
 * stores the cursor bracket range, resets the cursor state and sets the brush to white.
 * DrawTreeRecursive then walks the tree, adding each child's Drawing.X/Y to the running offset and
 * emitting TextBlocks, straight segments and Bezier paths. When a cursor is drawn, terms whose
 * Position lies outside the bracket range are painted gray. The "|" text is given a looping
 * opacity animation.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Mathematics;

namespace Project
{
    /// <summary>
    /// Holds the render settings shared by the drawing and measuring methods, plus the state of the
    /// current draw pass, so one instance should not run overlapping draws.
    /// </summary>
    class Drawer
    {
        TextBlock _cursorTextBlock;
        bool _drawCursor;
        DoubleAnimation _cursorAnimation;
        Storyboard _cursorStoryboard;

        /// <summary>
        /// Inclusive Term.Position range drawn at full brightness; -1 on the left bracket turns the
        /// gray dimming off.
        /// </summary>
        int _cursorLeftBracket;
        int _cursorRightBracket;

        /// <summary>
        /// Current foreground for texts and strokes; it is set per node only while dimming is
        /// active, and otherwise stays white for the whole pass.
        /// </summary>
        Brush _brush;
        Brush _brushWhite;
        Brush _brushGray;

        FontFamily _font;
        FontFamily _fontLight;
        TextBlock _textBlock;

        Thickness _thickness;
        Thickness _thicknessSmall;
        bool _smallFont;
        double _zoom;
        double _placeholderZoom;

        public TextBlock CursorTextBlock { get { return _cursorTextBlock; } }
        public double Zoom { get { return _zoom; } }
        public double PlaceholderZoom { get { return _placeholderZoom; } set { _placeholderZoom = value; } }

        /// <summary>
        /// Initialize drawer object
        /// </summary>
        /// <param name="smallFont">Use small font for superscript</param>
        /// <param name="zoom">Zoom multiplicator</param>
        /// <param name="drawCursor">Draw blinking cursor</param>
        public Drawer(bool smallFont, double zoom, bool drawCursor)
        {
            _drawCursor = drawCursor;
            if (_drawCursor)
            {
                _cursorAnimation = new DoubleAnimation
                {
                    From = 0.5,
                    To = 1,
                    AutoReverse = true,
                    Duration = TimeSpan.FromMilliseconds(500),
                    RepeatBehavior = RepeatBehavior.Forever,
                };
                _cursorStoryboard = new Storyboard();
                _cursorStoryboard.Children.Add(_cursorAnimation);
            }
            _brush = null;
            _brushWhite = new SolidColorBrush(Colors.White);
            _brushGray = new SolidColorBrush(new Color { A = 255, R = 100, G = 100, B = 100 });
            _font = new FontFamily(@"Segoe UI Symbol");
            _fontLight = new FontFamily(@"Segoe WP Light");
            _textBlock = new TextBlock { FontFamily = _font };
            // Negative top margin lifts glyphs by 2 units at zoom 1; the small variant scales this
            // by 9/15, the small-to-normal font ratio, so zoom 1.5 gives -3 and -1.8.
            _thickness = new Thickness(0, -2 * zoom, 0, 0);
            _thicknessSmall = new Thickness(0, -2 * zoom * 9 / 15, 0, 0);
            _smallFont = smallFont;
            _zoom = zoom;
            _placeholderZoom = 1;
        }

        /// <summary>
        /// Draw tree structure onto canvas
        /// </summary>
        public void DrawTree(Canvas control, Tree tree, double x, double y)
        {
            // Passing -1 for both brackets draws every term white.
            DrawTree(control, tree, x, y, -1, -1);
        }

        /// <summary>
        /// 1. initialize settings
        /// 2. draw tree
        /// </summary>
        public void DrawTree(Canvas control, Tree tree, double x, double y, int cursorLeftBracket, int cursorRightBracket)
        {
            _cursorLeftBracket = cursorLeftBracket;
            _cursorRightBracket = cursorRightBracket;
            // Cleared so that a tree without a "|" text leaves CursorTextBlock null instead of
            // pointing at a block from an earlier draw.
            _cursorTextBlock = null;
            _brush = _brushWhite;
            DrawTreeRecursive(control, tree, x, y);
        }

        public void DrawTreeRecursive(Canvas control, Tree tree, double x, double y) // recursive draw tree structure onto canvas
        {
            // With brackets 3 and 7, a term at position 2 or 8 is gray and one at 5 is white; the
            // choice persists into children until they recompute it.
            if (_drawCursor && _cursorLeftBracket != -1)
            {
                if (tree.Term.Position < _cursorLeftBracket || (_drawCursor && tree.Term.Position > _cursorRightBracket))
                    _brush = _brushGray;
                else
                    _brush = _brushWhite;
            }
            for (int i = 0; i < tree.Drawing.Texts.Count; i++)
            {
                Drawing.Text text = tree.Drawing.Texts[i];
                // The cursor glyph is skipped when no cursor is drawn, which also keeps the
                // storyboard code below from running while it is null.
                if (!(text.Content == "|" && !_drawCursor)) // don't draw blink char in non-cursive states
                {
                    // Base size is 15, or 9 for small text in small-font mode; placeholders are
                    // scaled by PlaceholderZoom and operators by 0.8 in the light font. For
                    // example, a small "+" at zoom 2 is 9 × 0.8 × 2 = 14.4.
                    double fontSize = 15;
                    Thickness thickness = _thickness;
                    if (text.FontSize == FontSize.Small && _smallFont)
                    {
                        fontSize = 9;
                        thickness = _thicknessSmall;
                    }
                    if (text.Content == "□" || text.Content == "■")
                        fontSize *= _placeholderZoom;
                    FontFamily font;
                    if (text.Content == "+" || text.Content == "-" || text.Content == "×" || text.Content == "÷")
                    {
                        fontSize *= 0.8;
                        font = _fontLight;
                    }
                    else
                        font = _font;
                    TextBlock txtBl = new TextBlock
                    {
                        Text = text.Content,
                        FontFamily = font,
                        FontSize = fontSize * _zoom,
                        Foreground = _brush,
                        Margin = thickness
                    };
                    control.Children.Add(txtBl);
                    // Text coordinates are relative to the node, so the accumulated parent offset
                    // is added before zooming.
                    Canvas.SetLeft(txtBl, (text.X + x) * _zoom);
                    Canvas.SetTop(txtBl, (text.Y + y) * _zoom);
                    if (text.Content == "|")
                    {
                        _cursorTextBlock = txtBl;
                        // Stopping before retargeting makes only the most recently drawn "|"
                        // blink.
                        _cursorStoryboard.Stop();
                        Storyboard.SetTarget(_cursorAnimation, txtBl);
                        Storyboard.SetTargetProperty(_cursorAnimation, new PropertyPath("(Opacity)"));
                        _cursorStoryboard.Begin();
                    }
                }
            }
            for (int i = 0; i < tree.Drawing.Lines.Count; i++) // create shapes from lines
            {
                Mathematics.Drawing.Line line = tree.Drawing.Lines[i];
                switch (line.Type)
                {
                    case Drawing.LineType.Line:
                        // A polyline of n points becomes n-1 round-capped segments; fewer than two
                        // points draw nothing.
                        for (int j = 0; j < line.Count - 1; j++)
                        {
                            control.Children.Add(new System.Windows.Shapes.Line
                            {
                                Stroke = _brush,
                                StrokeThickness = _zoom,
                                StrokeStartLineCap = PenLineCap.Round,
                                StrokeEndLineCap = PenLineCap.Round,
                                X1 = (line[j].X + x) * _zoom,
                                Y1 = (line[j].Y + y) * _zoom,
                                X2 = (line[j + 1].X + x) * _zoom,
                                Y2 = (line[j + 1].Y + y) * _zoom
                            });
                        }
                        break;
                    // Every non-Line type is drawn as one cubic Bezier from points 0 to 3, so such
                    // lines need at least four points.
                    default:
                        control.Children.Add(new Path
                        {
                            Stroke = _brush,
                            StrokeThickness = _zoom,
                            Data = new PathGeometry
                            {
                                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {
                                        StartPoint = new Point((line[0].X + x) * _zoom, (line[0].Y + y) * _zoom),
                                        Segments = new PathSegmentCollection
                                        {
                                            new BezierSegment
                                            {
                                                Point1 = new Point((line[1].X + x) * _zoom, (line[1].Y + y) * _zoom),
                                                Point2 = new Point((line[2].X + x) * _zoom, (line[2].Y + y) * _zoom),
                                                Point3 = new Point((line[3].X + x) * _zoom, (line[3].Y + y) * _zoom)
                                            }
                                        }
                                    }
                                }
                            }
                        });
                        break;
                }
            }
            // Children with no Drawing are skipped together with their whole subtree; the offsets
            // of drawn children accumulate down the tree.
            for (int i = 0; i < tree.Count; i++) // recursive call for all sons
                if (tree[i].Drawing != null)
                    DrawTreeRecursive(control, tree[i], x + tree[i].Drawing.X, y + tree[i].Drawing.Y);
        }

        /// <summary>
        /// Measure string size in pixels
        /// </summary>
        /// <param name="text">String</param>
        /// <param name="fontSize">Size of font</param>
        /// <returns>String's size in pixels</returns>
        public TextSize MeasureText(string text, FontSize fontSize)
        {
            // Uses the drawing's size rules without zoom, and always measures in the regular font,
            // including operators.
            double size = 15;
            if (fontSize == FontSize.Small && _smallFont)
                size = 9;
            if (text == "□" || text == "■")
                size *= _placeholderZoom;
            if (text == "+" || text == "-" || text == "×" || text == "÷")
                size *= 0.8;
            _textBlock.FontFamily = _font;
            _textBlock.FontSize = size;
            // The height comes from the one-character string "1", so every text of a given size
            // reports the same height regardless of its content.
            _textBlock.Text = "1";
            double height = _textBlock.ActualHeight;
            // above is a trick to clear TextBlock so that measuring is accurate
            _textBlock.Text = text;
            // The width comes from the real text, and the height is reduced to 90 percent.
            return new TextSize(_textBlock.ActualWidth, height * 0.9);
        }
    }
}
