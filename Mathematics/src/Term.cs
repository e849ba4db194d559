using System;

namespace Mathematics
{
  public delegate TextSize MeasureTextMethod(string text, FontSize fontSize);
  /// <summary>
  /// Type of the term.
  /// </summary>
  public enum TermType
  {
    /// <summary>
    /// Term has no type.
    /// </summary>
    None,
    /// <summary>
    /// Evaluation error.
    /// </summary>
    Error,
    /// <summary>
    /// Placeholder is hidden.
    /// </summary>
    PlaceholderHidden,
    /// <summary>
    /// Placeholder.
    /// </summary>
    Placeholder,
    /// <summary>
    /// Free argument placeholder.
    /// </summary>
    PlaceholderFreeArgument,
    /// <summary>
    /// Left bracket (..).
    /// </summary>
    Bracket1Left,
    /// <summary>
    /// Right bracket (..).
    /// </summary>
    Bracket1Right,
    /// <summary>
    /// Left bracket [..].
    /// </summary>
    Bracket2Left,
    /// <summary>
    /// Right bracket [..].
    /// </summary>
    Bracket2Right,
    /// <summary>
    /// Left bracket {..}.
    /// </summary>
    Bracket3Left,
    /// <summary>
    /// Right bracket {..}.
    /// </summary>
    Bracket3Right,
    /// <summary>
    /// Level-1 separator (;).
    /// </summary>
    Separator1,
    /// <summary>
    /// Level-2 separator (¦).
    /// </summary>
    Separator2,
    /// <summary>
    /// Operation.
    /// </summary>
    Operation,
    /// <summary>
    /// Function.
    /// </summary>
    Function,
    /// <summary>
    /// Value.
    /// </summary>
    Value
  }



  /// <summary>
  /// Term is a part of the expression.
  /// </summary>
  public class Term
  {

    private TermType _type;
    private string _name;
    private double _value;
    private int _position;
    private bool _simplificationEnabled;

    
    
    /// <summary>
    /// Type of the term.
    /// </summary>
    public TermType Type
    {
      get
      {
        return _type;
      }
    }

    /// <summary>
    /// Checks if the term is a left bracket.
    /// </summary>
    public bool IsBracketLeft
    {
      get
      {
        // True for any of the three left bracket kinds.
        return _type == TermType.Bracket1Left || _type == TermType.Bracket2Left || _type == TermType.Bracket3Left;
      }
    }

    /// <summary>
    /// Checks if the term is a right bracket.
    /// </summary>
    public bool IsBracketRight
    {
      get
      {
        // True for any of the three right bracket kinds.
        return _type == TermType.Bracket1Right || _type == TermType.Bracket2Right || _type == TermType.Bracket3Right;
      }
    }

    /// <summary>
    /// Checks if the term is a separator.
    /// </summary>
    public bool IsSeparator
    {
      get
      {
        // True for either separator level.
        return _type == TermType.Separator1 || _type == TermType.Separator2;
      }
    }

    /// <summary>
    /// Name of the element.
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    /// <summary>
    /// Value of the element.
    /// </summary>
    public double Value
    {
      get
      {
        return _value;
      }
      set
      {
        _value = value;
      }
    }

    /// <summary>
    /// Position of the element within the expression string.
    /// </summary>
    public int Position
    {
      get
      {
        return _position;
      }
    }

    /// <summary>
    /// Indicates if the term can be simplified.
    /// </summary>
    public bool SimplificationEnabled
    {
      get
      {
        return _simplificationEnabled;
      }
      set
      {
        _simplificationEnabled = value;
      }
    }



    /// <summary>
    /// Initializes an empty term.
    /// </summary>
    private Term()
    {
      _type = TermType.None;
    }

    /// <summary>
    /// Initializes a term without a name or value.
    /// </summary>
    /// <param name="type">Type of the term.</param>
    /// <param name="position">Position of the element within the expression string.</param>
    public Term(TermType type, int position)
    {
      _type = type;
      _value = 0;
      _name = null;
      _position = position;
      // Every public constructor enables simplification; only the setter turns it off.
      _simplificationEnabled = true;
    } 

    /// <summary>
    /// Initializes a value term without a name.
    /// </summary>
    /// <param name="value">Value of the term.</param>
    /// <param name="position">Position of the element within the expression string.</param>
    public Term(double value, int position)
    {
      // A value term always has the Value type and no name.
      _type = TermType.Value;
      _value = value;
      _name = null;
      _position = position;
      _simplificationEnabled = true;
    }   

    /// <summary>
    /// Initializes a term without a value.
    /// </summary>
    /// <param name="type">Type of the term.</param>
    /// <param name="name">Name of the term.</param>
    /// <param name="position">Position of the element within the expression string.</param>
    public Term(TermType type, string name, int position)
    {
      _type = type;
      _value = 0;
      _name = name;
      _position = position;
      _simplificationEnabled = true;
    }



    #region Check Methods

    /// <summary>
    /// Tests if the bracket matches to another right bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if bracket matches, otherwise false.</returns>
    public bool IsBracketRightEqual(TermType bracketLeft)
    {
      // Only a bracket of the same kind closes it, so "(" matches ")" but not "]" or "}".
      if (bracketLeft == TermType.Bracket1Left && _type == TermType.Bracket1Right)
        return true;
      if (bracketLeft == TermType.Bracket2Left && _type == TermType.Bracket2Right)
        return true;
      if (bracketLeft == TermType.Bracket3Left && _type == TermType.Bracket3Right)
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the bracket matches to another right bracket or a higher level bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if bracket matches, otherwise false.</returns>
    public bool IsBracketRightEqualOrHigher(TermType bracketLeft)
    {
      // Brackets rank from ( up through [ to {. A right bracket of the same or a higher rank
      // closes the left bracket, so ")" closes only "(", while "}" closes all three kinds.
      if (bracketLeft == TermType.Bracket1Left)
      {
        if (_type == TermType.Bracket1Right
          || _type == TermType.Bracket2Right
          || _type == TermType.Bracket3Right)
          return true;
      }
      if (bracketLeft == TermType.Bracket2Left)
      {
        if (_type == TermType.Bracket2Right
          || _type == TermType.Bracket3Right)
          return true;
      }
      if (bracketLeft == TermType.Bracket3Left
        && _type == TermType.Bracket3Right)
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the bracket matches to a higher level bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if bracket matches, otherwise false.</returns>
    public bool IsBracketRightHigher(TermType bracketLeft)
    {
      // Strictly higher rank only, for example "]" or "}" against "(". A left bracket of another
      // type than a bracket always gives false.
      if (
        bracketLeft == TermType.Bracket1Left
        && (
          _type == TermType.Bracket2Right
          || _type == TermType.Bracket3Right
        )
      )
        return true;
      if (
        bracketLeft == TermType.Bracket2Left
        && _type == TermType.Bracket3Right
      )
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the bracket matches to a lower level bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if bracket matches, otherwise false.</returns>
    public bool IsBracketRightLower(TermType bracketLeft)
    {
      // Strictly lower rank only, for example ")" against "[" or "{".
      if (
        bracketLeft == TermType.Bracket2Left
        && _type == TermType.Bracket1Right
      )
        return true;
      if (
        bracketLeft == TermType.Bracket3Left
        && (
          _type == TermType.Bracket1Right
          || _type == TermType.Bracket2Right
        )
      )
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the separator matches to a separator or a higher level bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if separator matches, otherwise false.</returns>
    public bool IsSeparatorEqualOrHigher(TermType bracketLeft)
    {
      // Inside "(" both separators apply; inside "[" only the level-2 separator does; inside "{"
      // neither does.
      if (bracketLeft == TermType.Bracket1Left)
      {
        if (_type == TermType.Separator1 || _type == TermType.Separator2)
          return true;
      }
      if (bracketLeft == TermType.Bracket2Left && _type == TermType.Separator2)
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the separator matches to a separator within the bracket.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if separator matches, otherwise false.</returns>
    public bool IsSeparatorEqual(TermType bracketLeft)
    {
      // Pairs each separator with one bracket kind: ";" with "(" and "¦" with "[".
      if (bracketLeft == TermType.Bracket1Left && _type == TermType.Separator1)
        return true;
      if (bracketLeft == TermType.Bracket2Left && _type == TermType.Separator2)
        return true;
      return false;
    }

    /// <summary>
    /// Tests if the separator matches to a higher level separator.
    /// </summary>
    /// <param name="bracketLeft">Left bracket.</param>
    /// <returns>True if separator matches, otherwise false.</returns>
    public bool IsSeparatorHigher(TermType bracketLeft)
    {
      // Only "¦" inside "(" counts as higher.
      if (bracketLeft == TermType.Bracket1Left && _type == TermType.Separator2)
        return true;
      return false;
    }
    #endregion



    /// <summary>
    /// Creates a string representing the type of the term.
    /// </summary>
    /// <returns>The object's type.</returns>
    public string ToTermString()
    {
      // Operations and functions print their name, which may be null. Values print through
      // Base.XToString; any other type prints a fixed symbol.
      if (_type == TermType.None)
        return "None";
      else if (_type == TermType.Error)
        return "Error";
      else if (_type == TermType.PlaceholderHidden)
        return "¤";
      else if (_type == TermType.Placeholder)
        return "□";
      else if (_type == TermType.PlaceholderFreeArgument)
        return "_";
      else if (_type == TermType.Bracket1Left)
        return "(";
      else if (_type == TermType.Bracket1Right)
        return ")";
      else if (_type == TermType.Bracket2Left)
        return "[";
      else if (_type == TermType.Bracket2Right)
        return "]";
      else if (_type == TermType.Bracket3Left)
        return "{";
      else if (_type == TermType.Bracket3Right)
        return "}";
      else if (_type == TermType.Separator1)
        return ";";
      else if (_type == TermType.Separator2)
        return "¦";
      else if (_type == TermType.Operation)
        return _name;
      else if (_type == TermType.Function)
        return _name;
      else if (_type == TermType.Value)
        return Base.XToString(_value);
      else
        return "NULL";
    }



    /// <summary>
    /// Returns the object's string representation. This can be the value of the element or the name.
    /// </summary>
    /// <returns>The object's string representation.</returns>
    public override string ToString()
    {
      return ToTermString();
    }
  }
}
