/*
 * Natural logarithm and logarithm to a chosen base. Both evaluate their arguments and return a
 * Math.Log result when the arguments are numbers, and otherwise a node over the evaluated
 * arguments. log also draws its base as a lowered subscript.
 */
namespace Mathematics
{
  using System;

  internal partial class Functions
  {
    #region Logarithm natural

    public class LogarithmNatural : Function
    {
      public LogarithmNatural(Calculator calculator)
        : base(calculator, "ln", 1)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function = this.Calculator.Calculate(tree[0]);

        if (function.Term.Type == TermType.Value)
        {
          // Follows Math.Log: 0 gives negative infinity and a negative value gives NaN, with no
          // error recorded.
          return new Tree(Math.Log(function.Term.Value), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "ln", tree.Term.Position);
          res.Add(function);
          return res;
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, fontSize);
      }
    }

    #endregion

    #region Logarithm

    public class Logarithm : Function
    {
      public Logarithm(Calculator calculator)
        : base(calculator, "log", 2)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);
        Tree function1 = this.Calculator.Calculate(tree[1]);

        if (function0.Term.Type == TermType.Value && function1.Term.Type == TermType.Value)
        {
          // The first argument is the number and the second the base, so log(8, 2) = 3.
          return new Tree(Math.Log(function0.Term.Value, function1.Term.Value), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "log", tree.Term.Position);
          res.Add(function0);
          res.Add(function1);
          return res;
        }
      }

      /// <summary>
      /// Draws "log", then the base in a font shrunk twice with its top on the argument's centre
      /// line, then the bracketed argument right-aligned. The height below that line is the larger
      /// of the argument's lower half and the whole base.
      /// </summary>
      public override void Draw(Tree tree, FontSize fontSize)
      {
        this.Calculator.Draw(tree[0], fontSize);
        DrawHelper.DrawBrackets(tree[0]);
        this.Calculator.Draw(tree[1], DrawHelper.ShrinkFontTwice(fontSize));

        Drawing drawing0 = tree[0].Drawing;
        Drawing drawing1 = tree[1].Drawing;
        TextSize textSize = this.Calculator.MeasureText("log", fontSize);

        double width, heightTop, height;

        width = textSize.Width + 2 + drawing0.Width + 2 + drawing1.Width;
        heightTop = drawing0.VerticalCenter;
        height = drawing0.Height - drawing0.VerticalCenter;
        if (drawing1.Height > height)
        {
          height = drawing1.Height;
        }

        drawing0.X = width - drawing0.Width;
        drawing0.Y = 0;
        drawing1.X = textSize.Width + 2;
        drawing1.Y = heightTop;

        tree.Drawing = new Drawing(width, heightTop + height, 0, heightTop);
        tree.Drawing.Texts.Add(0, heightTop - textSize.Height / 2, "log", fontSize);
      }
    }

    #endregion
  }
}
