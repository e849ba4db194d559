/*
 * Evaluates sin, cos, tan, cot, sec, csc and their inverses for numeric arguments, following
 * Calculator.AngleMeasure. The direct functions convert their input to radians, and the inverses
 * convert their output from radians. A name outside the handled set returns an Error tree without
 * recording an error. Non-numeric arguments yield the same function node over the evaluated
 * argument.
 */
namespace Mathematics
{
  using System;

  internal partial class Functions
  {
    #region Trigonometric

    public class Trigonometric : Function
    {
      public Trigonometric(Calculator calculator, string name)
        : base(calculator, name, 1)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);

        if (function0.Term.Type == TermType.Value)
        {
          double value;
          double radian;

          radian = function0.Term.Value;
          // Degrees use π/180 and gradians π/200; any other setting leaves the value as radians.
          if (this.Calculator.AngleMeasure == AngleMeasure.Degree)
          {
            radian = radian * Math.PI / 180;
          }
          else if (this.Calculator.AngleMeasure == AngleMeasure.Gradian)
          {
            radian = radian * Math.PI / 200;
          }

          // Rounding to 15 decimals clears floating-point residue, so sin(180°) gives 0 rather
          // than about 1.2e−16.
          if (Base.XEquals(tree.Term.Name, "sin"))
          {
            value = Math.Round(Math.Sin(radian), 15);
          }
          else if (Base.XEquals(tree.Term.Name, "cos"))
          {
            value = Math.Round(Math.Cos(radian), 15);
          }
          else if (Base.XEquals(tree.Term.Name, "tan"))
          {
            value = Math.Round(Math.Tan(radian), 15);
          }
          else if (Base.XEquals(tree.Term.Name, "cot"))
          {
            // The reciprocals round first, so an exact zero divides to infinity, e.g. cot(0°); cot
            // rounds its result too, so cot(90°) shows 0.
            value = Math.Round(1 / Math.Round(Math.Tan(radian), 15), 15);
          }
          else if (Base.XEquals(tree.Term.Name, "sec"))
          {
            // sec and csc divide by the rounded value, so cos(90°) rounding to 0 makes sec(90°)
            // infinite. Unlike cot, their quotient is not rounded.
            value = 1 / Math.Round(Math.Cos(radian), 15);
          }
          else if (Base.XEquals(tree.Term.Name, "csc"))
          {
            value = 1 / Math.Round(Math.Sin(radian), 15);
          }
          else
          {
            return new Tree(TermType.Error, tree.Term.Position);
          }

          return new Tree(value, tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, tree.Term.Name, tree.Term.Position);
          res.Add(function0);
          return res;
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, tree.Term.Name, fontSize);
      }
    }

    #endregion

    #region InverseTrigonometric

    public class InverseTrigonometric : Function
    {
      public InverseTrigonometric(Calculator calculator, string name)
        : base(calculator, name, 1)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);

        if (function0.Term.Type == TermType.Value)
        {
          double value;
          double radian;

          // The argument is a plain ratio; only the result is an angle. Math.Asin and Math.Acos
          // return NaN outside [−1, 1].
          radian = function0.Term.Value;

          if (Base.XEquals(tree.Term.Name, "asin"))
          {
            value = Math.Asin(radian);
          }
          else if (Base.XEquals(tree.Term.Name, "acos"))
          {
            value = Math.Acos(radian);
          }
          else if (Base.XEquals(tree.Term.Name, "atan"))
          {
            value = Math.Atan(radian);
          }
          else if (Base.XEquals(tree.Term.Name, "acot"))
          {
            // Uses the reciprocal identities acot x = atan(1/x), asec x = acos(1/x) and acsc x =
            // asin(1/x). At x = 0, 1/x is infinity and acot gives π/2. acot of a negative number
            // is negative.
            value = Math.Atan(1 / radian);
          }
          else if (Base.XEquals(tree.Term.Name, "asec"))
          {
            value = Math.Acos(1 / radian);
          }
          else if (Base.XEquals(tree.Term.Name, "acsc"))
          {
            value = Math.Asin(1 / radian);
          }
          else
          {
            return new Tree(TermType.Error, tree.Term.Position);
          }

          // Converts the radian result back, so asin(1) is 90 in degrees and 100 in gradians.
          if (this.Calculator.AngleMeasure == AngleMeasure.Degree)
          {
            value = value * 180 / Math.PI;
          }
          else if (this.Calculator.AngleMeasure == AngleMeasure.Gradian)
          {
            value = value * 200 / Math.PI;
          }

          return new Tree(value, tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, tree.Term.Name, tree.Term.Position);
          res.Add(function0);
          return res;
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, tree.Term.Name, fontSize);
      }
    }

    #endregion
  }
}
