using System;

namespace Mathematics
{

  /// <summary>
  /// Angle measure applied in trigonometric functions.
  /// </summary>
  public enum AngleMeasure
  {
    /// <summary>
    /// Radian.
    /// </summary>
    Radian,
    /// <summary>
    /// Degree.
    /// </summary>
    Degree,
    /// <summary>
    /// Gradian.
    /// </summary>
    Gradian
  }



  /// <summary>
  /// Kinds of errors reported for an expression.
  /// </summary>
  public enum ErrorType
  {
    SyntaxWarning,
    SyntaxError,
    MathError
  }



  /// <summary>
  /// Text sizes available for drawing; the drawing code does not map them to pixel sizes.
  /// </summary>
  public enum FontSize
  {
    Large,
    Medium,
    Small
  }



  /// <summary>
  /// Output type.
  /// </summary>
  public enum OutputType
  {
    /// <summary>
    /// Ascii string output.
    /// </summary>
    String,
    /// <summary>
    /// Output 2D like at common math classes.
    /// </summary>
    String2D,
    /// <summary>
    /// Output 2D like at common math classes, with variables.
    /// </summary>
    String2DWithVariables,
    /// <summary>
    /// Output format for Mathematica frontend.
    /// </summary>
    Mathematica
  }
}
