/*
 * Holds a drawing made of text labels and lines, together with its size, its center and an
 * optional font size. Texts and lines are added through two nested collections, which wrap private
 * lists and expose only Add, Count and an indexer. A Line stores either a list of points or four
 * Bezier points. MoveElements translates every text and every point in place and leaves the
 * drawing's own X, Y, size and center unchanged.
 */
using System;
using System.Collections.Generic;

namespace Mathematics
{
  public class Drawing
  {

    /// <summary>
    /// Neither constructor sets the position, so it stays 0 until it is assigned.
    /// </summary>
    private double _x;
    private double _y;
    private double _width;
    private double _height;
    private double _horizontalCenter;
    private double _verticalCenter;
    /// <summary>
    /// This is null when the drawing was built by the four-argument constructor.
    /// </summary>
    private FontSize? _fontSize;

    private TextCollection _texts;
    private LineCollection _lines;



    public double X
    {
      get
      {
        return _x;
      }
      set
      {
        _x = value;
      }
    }

    public double Y
    {
      get
      {
        return _y;
      }
      set
      {
        _y = value;
      }
    }

    public double Width
    {
      get
      {
        return _width;
      }
      set
      {
        _width = value;
      }
    }

    public double Height
    {
      get
      {
        return _height;
      }
      set
      {
        _height = value;
      }
    }

    public double HorizontalCenter
    {
      get
      {
        return _horizontalCenter;
      }
      set
      {
        _horizontalCenter = value;
      }
    }

    public double VerticalCenter
    {
      get
      {
        return _verticalCenter;
      }
      set
      {
        _verticalCenter = value;
      }
    }

    public FontSize? FontSize
    {
      get
      {
        return _fontSize;
      }
      set
      {
        _fontSize = value;
      }
    }

    public TextCollection Texts
    {
      get
      {
        return _texts;
      }
    }

    public LineCollection Lines
    {
      get
      {
        return _lines;
      }
    }



    public Drawing(double width, double height, double horizontalCenter, double verticalCenter)
      : this(width, height, horizontalCenter, verticalCenter, null)
    {
    }

    public Drawing(double width, double height, double horizontalCenter, double verticalCenter, FontSize? fontSize)
    {
      _width = width;
      _height = height;
      _horizontalCenter = horizontalCenter;
      _verticalCenter = verticalCenter;
      _fontSize = fontSize;

      _texts = new TextCollection();
      _lines = new LineCollection();
    }



    /// <summary>
    /// Shifts each text position and each point of each line by the deltas, in place. Bezier
    /// control points move too, so curves translate without changing shape. Example: with deltaX 5
    /// and deltaY -2, a point at (1, 2) moves to (6, 0).
    /// </summary>
    public void MoveElements(double deltaX, double deltaY)
    {
      for(int i = 0; i < _texts.Count; i++)
      {
        _texts[i].X += deltaX;
        _texts[i].Y += deltaY;
      }

      for(int i = 0; i < _lines.Count; i++)
      {
        for(int j = 0; j < _lines[i].Count; j++)
        {
          _lines[i][j].X += deltaX;
          _lines[i][j].Y += deltaY;
        }
      }
    }



    /// <summary>
    /// Callers can only append texts and read them back by index. An index outside 0..Count-1
    /// throws from the underlying list.
    /// </summary>
    public class TextCollection
    {
      private List<Text> _list;

      public Text this[int index]
      {
        get
        {
          return _list[index];
        }
      }

      public int Count
      {
        get
        {
          return _list.Count;
        }
      }

      public TextCollection()
      {
        _list = new List<Text>();
      }

      public void Add(double x, double y, string value, FontSize fontSize)
      {
        _list.Add(new Text(x, y, value, fontSize));
      }
    }



    public class LineCollection
    {
      private List<Line> _list;

      public Line this[int index]
      {
        get
        {
          return _list[index];
        }
      }

      public int Count
      {
        get
        {
          return _list.Count;
        }
      }

      public LineCollection()
      {
        _list = new List<Line>();
      }

      /// <summary>
      /// Builds fresh Point objects, so the new line shares no points with the caller.
      /// </summary>
      public void Add(double x1, double y1, double x2, double y2)
      {
        _list.Add(new Line(new Point[] { new Point(x1, y1), new Point(x2, y2) }));
      }

      /// <summary>
      /// Stores the caller's array itself, not a copy, so MoveElements also shifts those Point
      /// objects as the caller sees them. A call with no arguments adds a line whose Count is 0.
      /// </summary>
      public void Add(params Point[] points)
      {
        _list.Add(new Line(points));
      }

      /// <summary>
      /// Marks the line as Bezier, with its points in the order start, first control, second
      /// control, end. For exactly four Points, C# picks this overload over the params one, because
      /// the normal form wins over the expanded form.
      /// </summary>
      public void Add(Point p1, Point c1, Point c2, Point p2)
      {
        _list.Add(new Line(p1, c1, c2, p2));
      }
    }
    


    /// <summary>
    /// X and Y are settable so MoveElements can shift the label, while content and font size are
    /// fixed at construction.
    /// </summary>
    public class Text
    {

      private double _x;
      private double _y;
      private string _content;
      private FontSize _fontSize;



      public double X
      {
        get
        {
          return _x;
        }
        set
        {
          _x = value;
        }
      }

      public double Y
      {
        get
        {
          return _y;
        }
        set
        {
          _y = value;
        }
      }

      public string Content
      {
        get
        {
          return _content;
        }
      }

      public FontSize FontSize
      {
        get
        {
          return _fontSize;
        }
      }



      public Text(double x, double y, string value, FontSize fontSize)
      {
        _x = x;
        _y = y;
        _content = value;
        _fontSize = fontSize;
      }
    }



    /// <summary>
    /// Type is Line for the array constructor and Bezier for the four-point constructor. Count is
    /// the number of stored points.
    /// </summary>
    public class Line
    {

      private Point[] _points;
      private LineType _type;



      public Point this[int index]
      {
        get
        {
          return _points[index];
        }
      }

      public int Count
      {
        get
        {
          return _points.Length;
        }
      }

      public LineType Type
      {
        get
        {
          return _type;
        }
      }



      public Line(Point[] points)
      {
        _points = points;
        _type = LineType.Line;
      }

      public Line(Point p1, Point c1, Point c2, Point p2)
      {
        _points = new Point[] { p1, c1, c2, p2 };
        _type = LineType.Bezier;
      }
    }

    /// <summary>
    /// Point is a reference type, so one Point object can appear in several lines. In that case
    /// MoveElements adds the deltas to it once per appearance, so a point shared by two lines moves
    /// by twice the deltas.
    /// </summary>
    public class Point
    {

      private double _x;
      private double _y;
      


      public double X
      {
        get
        {
          return _x;
        }
        set
        {
          _x = value;
        }
      }

      public double Y
      {
        get
        {
          return _y;
        }
        set
        {
          _y = value;
        }
      }



      public Point(double x, double y)
      {
        _x = x;
        _y = y;
      }
    }

    public enum LineType
    {
      Line,
      Bezier
    }
  }
}
