/*
 * bmi divides its second argument by the square of its first, so bmi(1.8, 81) = 81 / 3.24 = 25.
 * Non-numeric arguments give an unevaluated bmi node.
 */
namespace Mathematics
{
  using System;

  internal partial class Functions
  {
    #region BodyMassIndex

    public class BodyMassIndex : Function
    {
      public BodyMassIndex(Calculator calculator)
        : base(calculator, "bmi", 2)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);
        Tree function1 = this.Calculator.Calculate(tree[1]);

        if (function0.Term.Type == TermType.Value && function1.Term.Type == TermType.Value)
        {
          // A first argument of 0 divides by zero and gives an infinite or NaN double.
          return new Tree(function1.Term.Value / (function0.Term.Value * function0.Term.Value), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "bmi", tree.Term.Position);
          res.Add(function0);
          res.Add(function1);
          return res;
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
