/*
 * Four integer-oriented functions, each of which evaluates its arguments through
 * Calculator.Calculate and computes a number only when every argument came back as a Value.
 * Otherwise each returns a new node of the same name over the evaluated arguments, so symbolic
 * input stays symbolic. gcd and lcm share one Euclidean loop on doubles once both inputs are known
 * to be whole numbers. fact splits a whole number into prime powers and returns them as a product
 * tree marked so that Simplify leaves it alone. Non-integer input to gcd, lcm or fact records
 * ErrorArgumentIntegerExpected and yields an Error tree.
 */
namespace Mathematics
{
  using System;
  using System.Collections.Generic;

  internal partial class Functions
  {
    #region AbsoluteValue

    public class AbsoluteValue : Function
    {
      public AbsoluteValue(Calculator calculator)
        : base(calculator, "abs", 1)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);

        if (function0.Term.Type == TermType.Value)
        {
          return new Tree(Math.Abs(function0.Term.Value), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "abs", tree.Term.Position);
          res.Add(function0);
          return res;
        }
      }

      /// <summary>
      /// Pads the drawn argument by 4 units on each side and puts a full-height bar 1 unit in from
      /// each edge. The vertical centre comes from the argument.
      /// </summary>
      public override void Draw(Tree tree, FontSize fontSize)
      {
        this.Calculator.Draw(tree[0], fontSize);
        Drawing drawing = tree[0].Drawing;

        double width, height;

        width = 4 + drawing.Width + 4;
        height = drawing.Height;

        drawing.X = 4;
        drawing.Y = 0;

        tree.Drawing = new Drawing(width, height, 0, drawing.VerticalCenter);

        tree.Drawing.Lines.Add(1, 0, 1, height);
        tree.Drawing.Lines.Add(width - 1, 0, width - 1, height);
      }
    }

    #endregion

    #region GreatestCommonDivisor

    public class GreatestCommonDivisor : Function
    {
      public GreatestCommonDivisor(Calculator calculator)
        : base(calculator, "gcd", 2)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);
        Tree function1 = this.Calculator.Calculate(tree[1]);

        if (function0.Term.Type == TermType.Value && function1.Term.Type == TermType.Value)
        {
          double a = function0.Term.Value;
          double b = function1.Term.Value;

          // The cast test rejects any fractional part: 2.5 fails against 2, while 6.0 passes.
          if (a != (long)a || b != (long)b)
          {
            this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorArgumentIntegerExpected);
            return new Tree(TermType.Error, tree.Term.Position);
          }

          // Euclid's algorithm with % on doubles. gcd(12, 18) runs (12,18) → (18,12) → (12,6) →
          // (6,0), leaving a = 6. Math.Abs turns gcd(−4, 6) into 2, and gcd(0, 0) is 0.
          while (b != 0)
          {
            double h = b;

            b = a % b;
            a = h;
          }

          return new Tree(Math.Abs(a), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "gcd", tree.Term.Position);
          res.Add(function0);
          res.Add(function1);
          return res;
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, "gcd", fontSize);
      }
    }

    #endregion

    #region LeastCommonMultiple

    public class LeastCommonMultiple : Function
    {
      public LeastCommonMultiple(Calculator calculator)
        : base(calculator, "lcm", 2)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);
        Tree function1 = this.Calculator.Calculate(tree[1]);

        if (function0.Term.Type == TermType.Value && function1.Term.Type == TermType.Value)
        {
          double a = function0.Term.Value;
          double b = function1.Term.Value;

          if (a != (long)a || b != (long)b)
          {
            this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorArgumentIntegerExpected);
            return new Tree(TermType.Error, tree.Term.Position);
          }

          while (b != 0)
          {
            double h = b;

            b = a % b;
            a = h;
          }

          // |a·b| / gcd uses the original inputs, so lcm(4, 6) = 24 / 2 = 12. The gcd is 0 only
          // when both inputs are 0, and that case returns 0 rather than dividing by zero.
          return new Tree(a == 0 ? 0 : Math.Abs((function0.Term.Value * function1.Term.Value) / a), tree.Term.Position);
        }
        else
        {
          Tree res = new Tree(TermType.Function, "lcm", tree.Term.Position);
          res.Add(function0);
          res.Add(function1);
          return res;
        }
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, "lcm", fontSize);
      }
    }

    #endregion

    #region FactorizationInteger

    public class FactorizationInteger : Function
    {
      /// <summary>
      /// One entry of the result: a prime and its exponent.
      /// </summary>
      private class PrimeFactor
      {
        public long Prime { get; set; }
        public long Count { get; set; }
      }

      public FactorizationInteger(Calculator calculator)
        : base(calculator, "fact", 1, true)
      {
      }

      public override Tree Calculate(Tree tree)
      {
        Tree function0 = this.Calculator.Calculate(tree[0]);

        if (function0.Term.Type == TermType.Value)
        {
          if (function0.Term.Value != (long)function0.Term.Value)
          {
            this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorArgumentIntegerExpected);
            return new Tree(TermType.Error, tree.Term.Position);
          }

          long value0 = (long)function0.Term.Value;
          // 1, 0 and −1 are returned as plain numbers without factoring.
          if (value0 == 1)
          {
            return new Tree(1, tree.Term.Position);
          }

          if (value0 == 0)
          {
            return new Tree(0d, tree.Term.Position);
          }

          if (value0 == -1)
          {
            return new Tree(-1, tree.Term.Position);
          }

          // The sign is split off, so the search runs on the magnitude; a negative input gets a
          // leading −1 factor.
          int sign = 1;

          if (value0 < 0)
          {
            sign = -1;
            value0 = value0 * -1;
          }

          var list = new List<PrimeFactor>();
          PrimeFactor currentFactor = null;
          long i = 0;
          long currentPrime = 0;
          // Each outer pass finds the smallest prime divisor i of what remains, divides it out
          // once and restarts at 2. Divisors therefore come out in ascending order, so equal
          // primes are consecutive and currentPrime only tracks the last one. For 360 the passes
          // give 2,2,2,3,3,5, which become the entries 2³, 3² and 5. CancelCalculation stops both
          // loops, keeping the factors found so far.
          while (value0 > 1 && !this.Calculator.CancelCalculation)
          {
            i = 2;
            while (!this.Calculator.CancelCalculation)
            {
              if ((value0 % i == 0) && IsPrime(i))
              {
                if (i != currentPrime)
                {
                  currentPrime = i;
                  currentFactor = new PrimeFactor() { Prime = i, Count = 0 };
                  list.Add(currentFactor);
                }

                currentFactor.Count += 1;
                value0 = value0 / i;
                break;
              }

              i++;
            }
          }

          // A single prime power is returned on its own, with −1 in front for negative input, so
          // −8 gives −1·2^3. SimplificationEnabled = false makes Simplify return this node
          // unchanged.
          if (list.Count == 1 && sign < 0)
          {
            Tree resFactor = new Tree(TermType.Operation, "*", tree.Term.Position);
            resFactor.Add(new Tree(-1, tree.Term.Position));
            resFactor.Add(CreatePower(list[0], tree.Term.Position));
            resFactor.Term.SimplificationEnabled = false;
            return resFactor;
          }
          else if (list.Count == 1)
          {
            Tree resFactor = CreatePower(list[0], tree.Term.Position);
            resFactor.Term.SimplificationEnabled = false;
            return resFactor;
          }
          else
          {
            // Several factors form a right-nested chain, in which each "*" holds one factor and
            // the next "*" until the last two share a node. 360 gives 2^3·(3^2·5), and −360 puts
            // −1·(…) on top. Only the top node is marked.
            Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
            Tree current = res;

            if (sign < 0)
            {
              current.Add(new Tree(-1, tree.Term.Position));
              Tree next = new Tree(TermType.Operation, "*", tree.Term.Position);
              current.Add(next);
              current = next;
            }

            for (int cnt = 0; cnt < list.Count; cnt++)
            {
              current.Add(CreatePower(list[cnt], tree.Term.Position));

              if (cnt < list.Count - 2)
              {
                Tree next = new Tree(TermType.Operation, "*", tree.Term.Position);
                current.Add(next);
                current = next;
              }
            }

            res.Term.SimplificationEnabled = false;
            return res;
          }
        }

        Tree tot = new Tree(TermType.Function, "fact", tree.Term.Position);
        tot.Add(function0);

        return tot;
      }

      /// <summary>
      /// An exponent of 1 gives the bare prime; any other count gives prime ^ count.
      /// </summary>
      private static Tree CreatePower(PrimeFactor factor, int position)
      {
        if (factor.Count == 1)
        {
          return new Tree(factor.Prime, position);
        }
        else
        {
          Tree power = new Tree(TermType.Operation, "^", position);
          power.Add(new Tree(factor.Prime, position));
          power.Add(new Tree(factor.Count, position));
          return power;
        }
      }

      /// <summary>
      /// Trial division by 2 through value/2. IsPrime(2) and IsPrime(3) run no iteration and return
      /// true, and IsPrime(9) returns false at 3. Cancelling ends the loop and returns true.
      /// </summary>
      private bool IsPrime(long value)
      {
        for (long i = 2; i <= value / 2 && !this.Calculator.CancelCalculation; i++)
        {
          if (value % i == 0)
          {
            return false;
          }
        }

        return true;
      }

      public override void Draw(Tree tree, FontSize fontSize)
      {
        DrawHelper.DrawFunction(this.Calculator, tree, "fact", fontSize);
      }
    }

    #endregion
  }
}
