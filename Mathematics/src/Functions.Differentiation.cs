/*
 * Implements the symbolic derivative function "d", whose first argument is an expression and whose
 * later arguments each name a variable to differentiate by, in order. Calculate checks each
 * variable name, then alternates Calculator.Calculate and the recursive Differentiate, so every
 * pass starts from an evaluated tree and its raw result is evaluated again. Differentiate
 * dispatches on the term type and on the operator or function name to one rule method per case.
 * Each rule builds a new tree from evaluated operands and from recursive derivatives of them,
 * which is the chain rule. Several rules rewrite their input into another form and reuse the
 * product or quotient rule. Draw lays out the call as ∂, the bracketed expression and the
 * variables in a smaller font.
 */
namespace Mathematics
{
  using System;

  internal partial class Functions
  {
    #region Differential

    public class Differential : Function
    {
      public Differential(Calculator calculator)
        : base(calculator, "d", 2)
      {
      }

      /// <summary>
      /// Each variable argument repeats the whole differentiation on the previous result, so d(f,
      /// x, y) differentiates by x and then by y. An argument that is not a function term, that has
      /// more than one child, or whose name is already registered in Calculator.Functions records
      /// ErrorDifferentialInvalidVariable. The loop still goes on to differentiate by that name.
      /// </summary>
      public override Tree Calculate(Tree tree)
      {
        Tree function = tree[0];

        for (int i = 1; i < tree.Count; i++)
        {
          if (tree[i].Term.Type != TermType.Function || tree[i].Count > 1)
          {
            this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDifferentialInvalidVariable);
          }
          else
          {
            Function diffVariable = this.Calculator.Functions[tree[i].Term.Name];

            if (diffVariable != null)
            {
              this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDifferentialInvalidVariable);
            }
          }

          // The inner Calculate hands the rules an evaluated tree. The outer one evaluates the raw
          // rule output before the next variable is applied or the result is returned.
          function = this.Calculator.Calculate(Differentiate(this.Calculator.Calculate(function), tree[i].Term.Name));
        }

        return function;
      }

      /// <summary>
      /// Returns the derivative of tree by variable as a new, unevaluated tree. At the leaves, the
      /// variable itself gives 1 and a numeric value gives 0. A function term whose name is not
      /// registered is another free symbol and also gives 0, as does a registered one with IsValue
      /// set. An unsupported operator or function records an error and returns an Error tree. An
      /// Error input passes through unchanged, and any other term type yields null.
      /// </summary>
      private Tree Differentiate(Tree tree, string variable)
      {
        if (Base.XEquals(tree.Term.Name, variable))
        {
          return new Tree(1, tree.Term.Position);
        }
        else if (tree.Term.Type == TermType.Value)
        {
          return new Tree(0d, tree.Term.Position);
        }
        else if (tree.Term.Type == TermType.Operation)
        {
          if (Base.XEquals(tree.Term.Name, "+"))
          {
            return this.DAddition(tree, variable);
          }
          else if (Base.XEquals(tree.Term.Name, "-"))
          {
            return this.DSubtraction(tree, variable);
          }
          else if (Base.XEquals(tree.Term.Name, "*"))
          {
            return this.DMultiplication(tree, variable);
          }
          else if (Base.XEquals(tree.Term.Name, "/"))
          {
            return this.DDivision(tree, variable);
          }
          else if (Base.XEquals(tree.Term.Name, "^"))
          {
            return this.DPower(tree, variable);
          }
          else if (Base.XEquals(tree.Term.Name, "√"))
          {
            return this.DRoot(tree, variable);
          }
          else
          {
            this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDifferentialNotSupportedOperation);
            return new Tree(TermType.Error, tree.Term.Position);
          }
        }
        else if (tree.Term.Type == TermType.Function)
        {
          Function function = this.Calculator.Functions[tree.Term.Name];

          if (function != null)
          {
            if (function.IsValue)
            {
              return new Tree(0d, tree.Term.Position);
            }
            else if (Base.XEquals(tree.Term.Name, "d"))
            {
              return this.Calculate(tree);
            }
            else if (Base.XEquals(tree.Term.Name, "log"))
            {
              return this.DLogarithm(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "ln"))
            {
              return this.DLogarithmNatural(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "sin"))
            {
              return this.DSine(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "cos"))
            {
              return this.DCosine(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "tan"))
            {
              return this.DTangent(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "cot"))
            {
              return this.DCotangent(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "sec"))
            {
              return this.DSecant(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "csc"))
            {
              return this.DCosecant(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "asin"))
            {
              return this.DArcSine(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "acos"))
            {
              return this.DArcCosine(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "atan"))
            {
              return this.DArcTangent(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "acot"))
            {
              return this.DArcCotangent(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "asec"))
            {
              return this.DArcSecant(tree, variable);
            }
            else if (Base.XEquals(tree.Term.Name, "acsc"))
            {
              return this.DArcCosecant(tree, variable);
            }
            else
            {
              this.Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDifferentialNotSupportedFunction);
              return new Tree(TermType.Error, tree.Term.Position);
            }
          }
          else
          {
            return new Tree(0d, tree.Term.Position);
          }
        }
        else if (tree.Term.Type == TermType.Error)
        {
          return tree;
        }
        else
        {
          return null;
        }
      }

      /// <summary>
      /// Sum rule: (f + g)' = f' + g'. A one-child plus yields a one-child sum holding the single
      /// derivative.
      /// </summary>
      private Tree DAddition(Tree tree, string variable)
      {
        Tree resultTree = new Tree(TermType.Operation, "+", tree.Term.Position);
        resultTree.Add(this.Differentiate(tree[0], variable));

        if (tree.Count > 1)
        {
          resultTree.Add(this.Differentiate(tree[1], variable));
        }

        return resultTree;
      }

      /// <summary>
      /// (f − g)' = f' − g'. A one-child minus, such as DCosine builds, gives −(f').
      /// </summary>
      private Tree DSubtraction(Tree tree, string variable)
      {
        Tree resultTree = new Tree(TermType.Operation, "-", tree.Term.Position);
        resultTree.Add(this.Differentiate(tree[0], variable));

        if (tree.Count > 1)
        {
          resultTree.Add(this.Differentiate(tree[1], variable));
        }

        return resultTree;
      }

      /// <summary>
      /// Product rule: (f·g)' = f'·g + f·g'. It reads exactly the operands tree[0] and tree[1].
      /// DLogarithmNatural also calls it on a product that it builds itself.
      /// </summary>
      private Tree DMultiplication(Tree tree, string variable)
      {
        Tree resultLeft = new Tree(TermType.Operation, "*", tree.Term.Position);
        resultLeft.Add(this.Differentiate(tree[0], variable));
        resultLeft.Add(this.Calculator.Calculate(tree[1]));

        Tree resultRight = new Tree(TermType.Operation, "*", tree.Term.Position);
        resultRight.Add(this.Calculator.Calculate(tree[0]));
        resultRight.Add(this.Differentiate(tree[1], variable));

        Tree res = new Tree(TermType.Operation, "+", tree.Term.Position);
        res.Add(resultLeft);
        res.Add(resultRight);

        return res;
      }

      /// <summary>
      /// Quotient rule: (f/g)' = (f'·g − f·g') / g^2. For x/(x+1) it builds (1·(x+1) − x·(1+0)) /
      /// (x+1)^2 and leaves the evaluation to the caller's Calculate.
      /// </summary>
      private Tree DDivision(Tree tree, string variable)
      {
        Tree resultLeft = new Tree(TermType.Operation, "*", tree.Term.Position);
        resultLeft.Add(this.Differentiate(tree[0], variable));
        resultLeft.Add(this.Calculator.Calculate(tree[1]));

        Tree resultRight = new Tree(TermType.Operation, "*", tree.Term.Position);
        resultRight.Add(this.Calculator.Calculate(tree[0]));
        resultRight.Add(this.Differentiate(tree[1], variable));

        Tree resultTop = new Tree(TermType.Operation, "-", tree.Term.Position);
        resultTop.Add(resultLeft);
        resultTop.Add(resultRight);

        Tree resultBottom = new Tree(TermType.Operation, "^", tree.Term.Position);
        resultBottom.Add(this.Calculator.Calculate(tree[1]));
        resultBottom.Add(new Tree(2, 0));

        Tree res = new Tree(TermType.Operation, "/", tree.Term.Position);
        res.Add(resultTop);
        res.Add(resultBottom);

        return res;
      }

      /// <summary>
      /// Chooses one of three cases by operand shape. A literal numeric exponent uses the power
      /// rule. A base named e uses (e^g)' = e^g·g'. Everything else goes through logarithmic
      /// differentiation, (f^g)' = f^g·(ln(f^g))'.
      /// </summary>
      private Tree DPower(Tree tree, string variable)
      {
        if (tree[1].Term.Type == TermType.Value)
        {
          Tree themChlid0 = new Tree(TermType.Operation, "^", tree.Term.Position);
          themChlid0.Add(this.Calculator.Calculate(tree[0]));
          // The exponent is lowered by one: f^3 becomes f'·(3·f^2).
          themChlid0.Add(new Tree(tree[1].Term.Value - 1, 0));

          Tree themChlid1 = new Tree(TermType.Operation, "*", tree.Term.Position);
          themChlid1.Add(this.Calculator.Calculate(tree[1]));
          themChlid1.Add(themChlid0);

          Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
          res.Add(this.Differentiate(tree[0], variable));
          res.Add(themChlid1);

          return res;
        }

        // Only a base whose term name matches "e" takes this shortcut, and the evaluated power
        // itself serves as e^g in the result.
        if (Base.XEquals(tree[0].Term.Name, "e"))
        {
          Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
          res.Add(this.Calculator.Calculate(tree));
          res.Add(this.Differentiate(tree[1], variable));

          return res;
        }
        else
        {
          // ln(f^g) is passed to Differentiate, which dispatches to DLogarithmNatural. When the
          // evaluated power is still a "^" node, that method differentiates ln f·g with the
          // product rule.
          Tree themChlid0 = new Tree(TermType.Function, "ln", tree.Term.Position);
          themChlid0.Add(this.Calculator.Calculate(tree));

          Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
          res.Add(this.Calculator.Calculate(tree));
          res.Add(this.Differentiate(themChlid0, variable));

          return res;
        }
      }

      /// <summary>
      /// Takes the root of tree[0] with degree tree[1] and rewrites it as tree[0]^(1/tree[1]), then
      /// uses logarithmic differentiation: √(f, n)·(ln(f^(1/n)))'. The power built here is not
      /// evaluated first, so DLogarithmNatural always sees its "^" and differentiates ln f·(1/n).
      /// For √(x, 2) that is (ln x·1/2)'.
      /// </summary>
      private Tree DRoot(Tree tree, string variable)
      {
        Tree themTopLeft = new Tree(TermType.Operation, "√", tree.Term.Position);
        themTopLeft.Add(this.Calculator.Calculate(tree[0]));
        themTopLeft.Add(this.Calculator.Calculate(tree[1]));

        Tree themTopRigth = new Tree(TermType.Operation, "/", tree.Term.Position);
        themTopRigth.Add(new Tree(1, 0));
        themTopRigth.Add(this.Calculator.Calculate(tree[1]));

        Tree themLeft = new Tree(TermType.Operation, "^", tree.Term.Position);
        themLeft.Add(this.Calculator.Calculate(tree[0]));
        themLeft.Add(themTopRigth);

        Tree themTop = new Tree(TermType.Function, "ln", tree.Term.Position);
        themTop.Add(themLeft);

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(themTopLeft);
        res.Add(this.Differentiate(themTop, variable));

        return res;
      }

      /// <summary>
      /// Logarithm.Calculate passes log's first argument to Math.Log as the number and its second
      /// as the base. So log(f, b) becomes ln f / ln b and goes through the quotient rule, which
      /// also covers a base that depends on the variable.
      /// </summary>
      private Tree DLogarithm(Tree tree, string variable)
      {
        Tree themTop = new Tree(TermType.Function, "ln", tree.Term.Position);
        themTop.Add(this.Calculator.Calculate(tree[0]));

        Tree themBottom = new Tree(TermType.Function, "ln", tree.Term.Position);
        themBottom.Add(this.Calculator.Calculate(tree[1]));

        Tree res = new Tree(TermType.Operation, "/", tree.Term.Position);
        res.Add(themTop);
        res.Add(themBottom);

        return this.DDivision(res, variable);
      }

      /// <summary>
      /// Since ln(f^g) = g·ln f, a power argument is differentiated as the product ln f·g. Any
      /// other argument gives f'/f by the chain rule, so ln(x) gives 1/x before evaluation.
      /// </summary>
      private Tree DLogarithmNatural(Tree tree, string variable)
      {
        Tree themLeft;
        Tree themRigth;

        if (Base.XEquals(tree[0].Term.Name, "^"))
        {
          themLeft = new Tree(TermType.Function, "ln", tree.Term.Position);
          themLeft.Add(this.Calculator.Calculate(tree[0][0]));

          themRigth = new Tree(TermType.Operation, "*", tree.Term.Position);
          themRigth.Add(themLeft);
          themRigth.Add(this.Calculator.Calculate(tree[0][1]));

          return this.DMultiplication(themRigth, variable);
        }
        else
        {
          Tree res = new Tree(TermType.Operation, "/", tree.Term.Position);
          res.Add(this.Differentiate(tree[0], variable));
          res.Add(this.Calculator.Calculate(tree[0]));

          return res;
        }
      }

      /// <summary>
      /// (sin f)' = f'·cos f, with the chain-rule factor f' first, as in the other trigonometric
      /// rules.
      /// </summary>
      private Tree DSine(Tree tree, string variable)
      {
        Tree themCos = new Tree(TermType.Function, "cos", tree.Term.Position);
        themCos.Add(this.Calculator.Calculate(tree[0]));

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themCos);

        return res;
      }

      /// <summary>
      /// (cos f)' = f'·(−sin f). The minus is a one-child "-" node.
      /// </summary>
      private Tree DCosine(Tree tree, string variable)
      {
        Tree themSin = new Tree(TermType.Function, "sin", tree.Term.Position);
        themSin.Add(this.Calculator.Calculate(tree[0]));

        Tree themMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinus.Add(themSin);

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themMinus);

        return res;
      }

      /// <summary>
      /// (tan f)' = f'·sec(f)^2.
      /// </summary>
      private Tree DTangent(Tree tree, string variable)
      {
        Tree themSec = new Tree(TermType.Function, "sec", tree.Term.Position);
        themSec.Add(this.Calculator.Calculate(tree[0]));

        Tree themPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themPow.Add(themSec);
        themPow.Add(new Tree(2, tree.Term.Position));

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themPow);

        return res;
      }

      /// <summary>
      /// (cot f)' = f'·(−csc(f)^2).
      /// </summary>
      private Tree DCotangent(Tree tree, string variable)
      {
        Tree themCsc = new Tree(TermType.Function, "csc", tree.Term.Position);
        themCsc.Add(this.Calculator.Calculate(tree[0]));

        Tree themPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themPow.Add(themCsc);
        themPow.Add(new Tree(2, tree.Term.Position));

        Tree themMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinus.Add(themPow);

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themMinus);

        return res;
      }

      /// <summary>
      /// (sec f)' = f'·(sec f·tan f).
      /// </summary>
      private Tree DSecant(Tree tree, string variable)
      {
        Tree themSec = new Tree(TermType.Function, "sec", tree.Term.Position);
        themSec.Add(this.Calculator.Calculate(tree[0]));

        Tree themTan = new Tree(TermType.Function, "tan", tree.Term.Position);
        themTan.Add(this.Calculator.Calculate(tree[0]));

        Tree themCommon = new Tree(TermType.Operation, "*", tree.Term.Position);
        themCommon.Add(themSec);
        themCommon.Add(themTan);

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themCommon);

        return res;
      }

      /// <summary>
      /// (csc f)' = f'·(−(csc f·cot f)).
      /// </summary>
      private Tree DCosecant(Tree tree, string variable)
      {
        Tree themCsc = new Tree(TermType.Function, "csc", tree.Term.Position);
        themCsc.Add(this.Calculator.Calculate(tree[0]));

        Tree themCot = new Tree(TermType.Function, "cot", tree.Term.Position);
        themCot.Add(this.Calculator.Calculate(tree[0]));

        Tree themCommon = new Tree(TermType.Operation, "*", tree.Term.Position);
        themCommon.Add(themCsc);
        themCommon.Add(themCot);

        Tree themMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinus.Add(themCommon);

        Tree res = new Tree(TermType.Operation, "*", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themMinus);

        return res;
      }

      /// <summary>
      /// (asin f)' = f' / √(1 − f^2, 2). It uses the two-argument root with degree 2, as DRoot
      /// expects.
      /// </summary>
      private Tree DArcSine(Tree tree, string variable)
      {
        Tree themRootPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themRootPow.Add(this.Calculator.Calculate(tree[0]));
        themRootPow.Add(new Tree(2, tree.Term.Position));

        Tree themRootMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themRootMinus.Add(new Tree(1, tree.Term.Position));
        themRootMinus.Add(themRootPow);

        Tree themRootSqrt = new Tree(TermType.Operation, "√", tree.Term.Position);
        themRootSqrt.Add(themRootMinus);
        themRootSqrt.Add(new Tree(2, tree.Term.Position));

        Tree res = new Tree(TermType.Operation, "/", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themRootSqrt);

        return res;
      }

      /// <summary>
      /// Builds the same tree as DArcSine wrapped in a one-child minus: −(f' / √(1 − f^2, 2)).
      /// </summary>
      private Tree DArcCosine(Tree tree, string variable)
      {
        Tree themRootPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themRootPow.Add(this.Calculator.Calculate(tree[0]));
        themRootPow.Add(new Tree(2, tree.Term.Position));

        Tree themRootMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themRootMinus.Add(new Tree(1, tree.Term.Position));
        themRootMinus.Add(themRootPow);

        Tree themRootSqrt = new Tree(TermType.Operation, "√", tree.Term.Position);
        themRootSqrt.Add(themRootMinus);
        themRootSqrt.Add(new Tree(2, tree.Term.Position));

        Tree themMinusDeri = new Tree(TermType.Operation, "/", tree.Term.Position);
        themMinusDeri.Add(this.Differentiate(tree[0], variable));
        themMinusDeri.Add(themRootSqrt);

        Tree themMinusFinal = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinusFinal.Add(themMinusDeri);

        return themMinusFinal;
      }

      /// <summary>
      /// (atan f)' = f' / (1 + f^2). The node held in themRootMinus is a sum.
      /// </summary>
      private Tree DArcTangent(Tree tree, string variable)
      {
        Tree themPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themPow.Add(this.Calculator.Calculate(tree[0]));
        themPow.Add(new Tree(2, tree.Term.Position));

        Tree themRootMinus = new Tree(TermType.Operation, "+", tree.Term.Position);
        themRootMinus.Add(new Tree(1, tree.Term.Position));
        themRootMinus.Add(themPow);

        Tree res = new Tree(TermType.Operation, "/", tree.Term.Position);
        res.Add(this.Differentiate(tree[0], variable));
        res.Add(themRootMinus);

        return res;
      }

      /// <summary>
      /// Negated atan form: −(f' / (1 + f^2)).
      /// </summary>
      private Tree DArcCotangent(Tree tree, string variable)
      {
        Tree themPow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themPow.Add(this.Calculator.Calculate(tree[0]));
        themPow.Add(new Tree(2, tree.Term.Position));

        Tree themRootMinus = new Tree(TermType.Operation, "+", tree.Term.Position);
        themRootMinus.Add(new Tree(1, tree.Term.Position));
        themRootMinus.Add(themPow);

        Tree themMinusDeri = new Tree(TermType.Operation, "/", tree.Term.Position);
        themMinusDeri.Add(this.Differentiate(tree[0], variable));
        themMinusDeri.Add(themRootMinus);

        Tree themMinusFinal = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinusFinal.Add(themMinusDeri);

        return themMinusFinal;
      }

      /// <summary>
      /// (asec f)' = f' / (f^2·√(1 − 1/f^2, 2)). For f ≠ 0 this equals f' / (|f|·√(f^2 − 1)). f^2
      /// is built twice, as two separate subtrees.
      /// </summary>
      private Tree DArcSecant(Tree tree, string variable)
      {
        Tree themX0Pow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themX0Pow.Add(this.Calculator.Calculate(tree[0]));
        themX0Pow.Add(new Tree(2, tree.Term.Position));

        Tree themRootSecondDev = new Tree(TermType.Operation, "/", tree.Term.Position);
        themRootSecondDev.Add(new Tree(1, tree.Term.Position));
        themRootSecondDev.Add(themX0Pow);

        Tree themRootSqrtMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themRootSqrtMinus.Add(new Tree(1, tree.Term.Position));
        themRootSqrtMinus.Add(themRootSecondDev);

        Tree themRootSqrt = new Tree(TermType.Operation, "√", tree.Term.Position);
        themRootSqrt.Add(themRootSqrtMinus);
        themRootSqrt.Add(new Tree(2, tree.Term.Position));

        Tree themX0PowCommon = new Tree(TermType.Operation, "^", tree.Term.Position);
        themX0PowCommon.Add(this.Calculator.Calculate(tree[0]));
        themX0PowCommon.Add(new Tree(2, tree.Term.Position));

        Tree commonTerm = new Tree(TermType.Operation, "*", tree.Term.Position);
        commonTerm.Add(themX0PowCommon);
        commonTerm.Add(themRootSqrt);

        Tree commonTermDeri = new Tree(TermType.Operation, "/", tree.Term.Position);
        commonTermDeri.Add(this.Differentiate(tree[0], variable));
        commonTermDeri.Add(commonTerm);

        return commonTermDeri;
      }

      /// <summary>
      /// Builds the DArcSecant tree wrapped in a one-child minus.
      /// </summary>
      private Tree DArcCosecant(Tree tree, string variable)
      {
        Tree themX0Pow = new Tree(TermType.Operation, "^", tree.Term.Position);
        themX0Pow.Add(this.Calculator.Calculate(tree[0]));
        themX0Pow.Add(new Tree(2, tree.Term.Position));

        Tree themRootSecondDev = new Tree(TermType.Operation, "/", tree.Term.Position);
        themRootSecondDev.Add(new Tree(1, tree.Term.Position));
        themRootSecondDev.Add(themX0Pow);

        Tree themRootSqrtMinus = new Tree(TermType.Operation, "-", tree.Term.Position);
        themRootSqrtMinus.Add(new Tree(1, tree.Term.Position));
        themRootSqrtMinus.Add(themRootSecondDev);

        Tree themRootSqrt = new Tree(TermType.Operation, "√", tree.Term.Position);
        themRootSqrt.Add(themRootSqrtMinus);
        themRootSqrt.Add(new Tree(2, tree.Term.Position));

        Tree themX0PowCommon = new Tree(TermType.Operation, "^", tree.Term.Position);
        themX0PowCommon.Add(this.Calculator.Calculate(tree[0]));
        themX0PowCommon.Add(new Tree(2, tree.Term.Position));

        Tree commonTerm = new Tree(TermType.Operation, "*", tree.Term.Position);
        commonTerm.Add(themX0PowCommon);
        commonTerm.Add(themRootSqrt);

        Tree commonTermDeri = new Tree(TermType.Operation, "/", tree.Term.Position);
        commonTermDeri.Add(this.Differentiate(tree[0], variable));
        commonTermDeri.Add(commonTerm);

        Tree themMinusFinal = new Tree(TermType.Operation, "-", tree.Term.Position);
        themMinusFinal.Add(commonTermDeri);

        return themMinusFinal;
      }

      /// <summary>
      /// Draws and brackets the expression first, so that its Drawing has a size. ∂ sits at x 0 on
      /// the expression's vertical centre, and the expression is right-aligned at width minus its
      /// own width. The variables, measured by DrawArguments1 in a font shrunk twice, fill the gap
      /// and start 2 units after ∂. The total width is ∂ + expression + w + 4, and t can raise the
      /// height below the centre line.
      /// </summary>
      public override void Draw(Tree tree, FontSize fontSize)
      {
        this.Calculator.Draw(tree[0], fontSize);
        DrawHelper.DrawBrackets(tree[0]);

        Drawing drawing = tree[0].Drawing;
        TextSize ss = this.Calculator.MeasureText("∂", fontSize);
        double width = ss.Width + drawing.Width;
        double heightTop = drawing.VerticalCenter;
        double height = drawing.Height - drawing.VerticalCenter;

        double w, t, h;
        TextSize ts;

        DrawHelper.DrawArguments1(this.Calculator, tree, DrawHelper.ShrinkFontTwice(fontSize), 1, out w, out t, out h, out ts);

        width += w + 4;
        if (t > height)
        {
          height = t;
        }

        tree.Drawing = new Drawing(width, heightTop + height, 0, heightTop);
        tree.Drawing.Texts.Add(0, heightTop - ss.Height / 2, "∂", fontSize);

        drawing.X = width - drawing.Width;
        drawing.Y = 0;

        DrawHelper.DrawArguments2(tree, DrawHelper.ShrinkFontTwice(fontSize), 1, ss.Width + 2, heightTop, h, ts);
      }
    }

    #endregion
  }
}
