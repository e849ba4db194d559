/*
 * Evaluates a stored named value. It becomes its number only while a value is set and
 * Calculator.CalculateVariables is on; otherwise it stays a symbol node carrying its name. When
 * IsValue is false the result is an Error tree.
 */
namespace Mathematics
{
  internal partial class Functions
  {
    #region Variable

    public class Variable : Function
    {
      public Variable(Calculator calculator, string name, double value)
        : base(name, value, calculator)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        if (this.IsValue)
        {
          if (this.Value != null && this.Calculator.CalculateVariables)
          {
            return new Tree(this.Value.Value, tree.Term.Position);
          }
          else
          {
            return new Tree(TermType.Function, this.Name, tree.Term.Position);
          }
        }
        else
        {
          return new Tree(TermType.Error, tree.Term.Position);
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, fontSize);
      }
    }

    #endregion
  }
}
