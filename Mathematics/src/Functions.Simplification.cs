/*
 * The s function evaluates its argument, rewrites it with Simplify, evaluates again and finally
 * runs Optimize. Simplify flattens each chain of + and − into one list of signed terms, or each
 * chain of * and / into one list of factors and reciprocals. It simplifies each item recursively,
 * merges like items by summing coefficients or exponents, sorts them and folds the list back into
 * a left-nested binary tree. Two layout rules tie the helpers together: a numeric coefficient or
 * exponent is the second child of its * or ^ node, and numbers are sorted to the end. A node whose
 * SimplificationEnabled is false is left untouched, children included.
 */
namespace Mathematics
{
  using System;
  using System.Collections.Generic;

  internal partial class Functions
  {
    #region Simplification

    public class Simplification : Function
    {
      public Simplification(Calculator calculator)
        : base(calculator, "s", 1)
      {
      }

      /// <summary>
      /// The first Calculate gives Simplify an evaluated tree, and the second evaluates the
      /// rewritten tree. Optimize then only reorders and renames nodes in place.
      /// </summary>
      public override Tree Calculate(Tree tree)
      {
        Tree function = tree[0];

        function = this.Calculator.Calculate(function);
        function = this.Simplify(function);
        function = this.Calculator.Calculate(function);
        Optimize(function);
        return function;
      }

      internal Tree Simplify(Tree tree)
      {
        if (!tree.Term.SimplificationEnabled)
        {
          return tree;
        }

        // A dummy "+" root holds the whole chain, so AdditionSubtractionEven can append every
        // flattened term to one node. For a − (b − c) the root ends with the children a, −b and c.
        if (Base.XEquals(tree.Term.Name, "+") || Base.XEquals(tree.Term.Name, "-"))
        {
          Tree optTop = new Tree(TermType.Operation, "+", 0);
          optTop.Add(tree);
          tree = optTop;
          AdditionSubtractionEven(tree, null, 1);

          int count = tree.Count;
          // Each term is simplified in place, inside its unary minus when it has one. A term that
          // simplifies into a new +/− chain is flattened into the root and removed. Its parts are
          // appended past count, so they are not visited again.
          for (int i = 0; i < count; i++)
          {
            if (Base.XEquals(tree[i].Term.Name, "-") && tree[i].Count == 1)
            {
              tree[i][0] = this.Simplify(tree[i][0]);
            }
            else
            {
              tree[i] = this.Simplify(tree[i]);
            }

            if (Base.XEquals(tree[i].Term.Name, "+") || Base.XEquals(tree[i].Term.Name, "-"))
            {
              if (tree[i].Term.SimplificationEnabled)
              {
                AdditionSubtractionEven(tree[i], tree, 1);
                tree.RemoveAt(i);
                i--;
                count--;
              }
            }
          }

          // Merges like terms, sorts, then folds back into one left-nested tree. After folding,
          // the root must hold exactly one child, which replaces it.
          AdditionSubtractionSimplify(tree);
          Sort(tree);
          AdditionSubtractionUneven(tree);

          if (tree.Count == 1)
          {
            tree = tree[0];
          }
          else if (tree.Count > 1)
          {
            throw new UnexpectedCalculatorException("Tree has more than one child.");
          }

          return tree;
        }
        else if (Base.XEquals(tree.Term.Name, "*") || Base.XEquals(tree.Term.Name, "/"))
        {
          // Here the dummy "*" root starts with the factor 1 as root[0], which collects every sign
          // that MultiplicationDivisionEven pulls out of the factors.
          Tree optTop = new Tree(TermType.Operation, "*", 0);
          optTop.Add(new Tree(1, 0));
          optTop.Add(tree);
          tree = optTop;
          MultiplicationDivisionEven(tree, null, 1);

          int count = tree.Count;
          for (int i = 0; i < count; i++)
          {
            // For a "/" item only the denominator is simplified.
            if (Base.XEquals(tree[i].Term.Name, "/"))
            {
              tree[i][1] = this.Simplify(tree[i][1]);
            }
            else
            {
              tree[i] = this.Simplify(tree[i]);
            }

            if (Base.XEquals(tree[i].Term.Name, "*") || Base.XEquals(tree[i].Term.Name, "/"))
            {
              if (tree[i].Term.SimplificationEnabled)
              {
                MultiplicationDivisionEven(tree[i], tree, 1);
                tree.RemoveAt(i);
                i--;
                count--;
              }
            }
          }

          MultiplicationDivisionSimplify(tree);
          Sort(tree);
          MultiplicationDivisionUneven(tree);

          if (tree.Count == 1)
          {
            tree = tree[0];
          }
          else if (tree.Count > 1)
          {
            throw new UnexpectedCalculatorException("Tree has more than one child.");
          }

          // A negative number left in slot 1 is pulled out as a leading minus, and a factor of
          // exactly −1 disappears. So x·(−1) becomes −x and x·(−3) becomes −(x·3).
          if (Base.XEquals(tree.Term.Name, "*") || Base.XEquals(tree.Term.Name, "/"))
          {
            if (tree[1].Term.Type == TermType.Value && tree[1].Term.Value < 0)
            {
              tree[1].Term.Value *= -1;
              Tree opt = new Tree(TermType.Operation, "-", 0);
              opt.Add(tree[1].Term.Value == 1 ? tree[0] : tree);
              tree = opt;
            }
          }

          return tree;
        }
        else
        {
          // Any other node: simplify each child, then apply the power identities.
          for (int i = 0; i < tree.Count; i++)
          {
            tree[i] = this.Simplify(tree[i]);
          }

          // Applies 1^y = 1, y^0 = 1, y^1 = y and y^−1 = 1/y. A negative exponent −k becomes
          // 1/(y^k), so x^−2 → 1/(x^2). The new nodes are built at position 0.
          if (Base.XEquals(tree.Term.Name, "^"))
          {
            if (tree[0].Term.Type == TermType.Value && tree[0].Term.Value == 1)
            {
              tree = new Tree(1, 0);
            }
            else if (tree[1].Term.Type == TermType.Value)
            {
              if (tree[1].Term.Value == 0)
              {
                tree = new Tree(1, 0);
              }
              else if (tree[1].Term.Value == 1)
              {
                tree = tree[0];
              }
              else if (tree[1].Term.Value == -1)
              {
                Tree divOp = new Tree(TermType.Operation, "/", 0);
                divOp.Add(new Tree(1, 0));
                divOp.Add(tree[0]);
                tree = divOp;
              }
              else if (tree[1].Term.Value < 0)
              {
                tree[1].Term.Value = tree[1].Term.Value * -1;
                Tree optTop = new Tree(TermType.Operation, "/", 0);
                optTop.Add(new Tree(1, 0));
                optTop.Add(tree);
                tree = optTop;
              }
            }
          }

          return tree;
        }
      }

      /// <summary>
      /// Appends every term of a +/− chain to root with its effective sign. Inside a "−" node the
      /// first child keeps rootSign and each later child gets rootSign·(−1). A one-child "−" starts
      /// with first false, so its operand is negated. In a − (b − c), b gets −1 and c gets (−1)(−1)
      /// = +1. Negative numbers are negated in place, and other negative terms get a one-child "−"
      /// wrapper. Nested chains recurse and are removed from their parent. When tree is root, its
      /// direct non-chain terms stay where they are.
      /// </summary>
      private static void AdditionSubtractionEven(Tree tree, Tree root, int rootSign)
      {
        int sign = Base.XEquals(tree.Term.Name, "+") ? 1 : -1;

        if (root == null)
        {
          root = tree;
        }

        int count = tree.Count;
        bool first = count > 1;
        for (int i = 0; i < count; i++)
        {
          if (Base.XEquals(tree[i].Term.Name, "+") || Base.XEquals(tree[i].Term.Name, "-"))
          {
            if (tree[i].Term.SimplificationEnabled)
            {
              AdditionSubtractionEven(tree[i], root, first ? rootSign : rootSign * sign);
              tree.RemoveAt(i);
              i--;
              count--;
              first = false;
              continue;
            }
          }

          if (root != tree)
          {
            int nodeSign = first ? rootSign : rootSign * sign;

            if (nodeSign == 1)
            {
              root.Add(tree[i]);
            }
            else
            {
              if (tree[i].Term.Type == TermType.Value)
              {
                tree[i].Term.Value *= -1;
                root.Add(tree[i]);
              }
              else
              {
                Tree resultOp = new Tree(TermType.Operation, "-", 0);
                resultOp.Add(tree[i]);
                root.Add(resultOp);
              }
            }
          }

          first = false;
        }
      }

      /// <summary>
      /// Collects the terms into list, merging each new term into the first compatible entry.
      /// Numbers add up. A term e·k, with k a number in slot 1, or a bare e combines with another
      /// whose e part is TreesEqual, and their signed counts are summed into one coefficient. A
      /// unary minus is unwrapped and counts as sign −1. For example, x, x·2 and −x merge into x·2,
      /// since 1 + 2 − 1 = 2.
      /// </summary>
      private static void AdditionSubtractionSimplify(Tree tree)
      {
        var list = new List<Tree>();
        for (int t0 = 0; t0 < tree.Count; t0++)
        {
          bool added = false;

          Tree xItem = tree[t0];
          int xSign = 1;
          if (Base.XEquals(xItem.Term.Name, "-") && xItem.Count == 1)
          {
            xSign = -1;
            xItem = xItem[0];
          }

          for (int t1 = 0; t1 < list.Count; t1++)
          {
            Tree yItem = list[t1];
            if (xItem.Term.Type == TermType.Value && yItem.Term.Type == TermType.Value)
            {
              yItem.Term.Value = yItem.Term.Value + xItem.Term.Value;
              added = true;
              break;
            }

            int ySign = 1;
            if (Base.XEquals(yItem.Term.Name, "-") && yItem.Count == 1)
            {
              ySign = -1;
              yItem = yItem[0];
            }

            if (Base.XEquals(xItem.Term.Name, "*") && xItem[1].Term.Type == TermType.Value && Base.XEquals(yItem.Term.Name, "*") && yItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem[0], yItem[0]))
              {
                yItem[1].Term.Value = (xSign * xItem[1].Term.Value) + (ySign * yItem[1].Term.Value);
                added = true;
                break;
              }
            }
            else if (Base.XEquals(xItem.Term.Name, "*") && xItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem[0], yItem))
              {
                list[t1] = xItem;
                list[t1][1].Term.Value = (xSign * xItem[1].Term.Value) + (ySign * 1);
                added = true;
                break;
              }
            }
            else if (Base.XEquals(yItem.Term.Name, "*") && yItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem, yItem[0]))
              {
                yItem[1].Term.Value = (xSign * 1) + (ySign * yItem[1].Term.Value);
                added = true;
                break;
              }
            }
            else
            {
              if (TreesEqual(xItem, yItem))
              {
                list[t1] = new Tree(TermType.Operation, "*", 0);
                list[t1].Add(yItem);
                list[t1].Add(new Tree((xSign * 1) + (ySign * 1), 0));
                added = true;
                break;
              }
            }
          }

          if (!added)
          {
            if (Base.XEquals(xItem.Term.Name, "*") && xItem[1].Term.Type == TermType.Value)
            {
              xItem[1].Term.Value = xItem[1].Term.Value * xSign;
              list.Add(xItem);
            }
            else
            {
              list.Add(tree[t0]);
            }
          }
        }

        // Rebuilds the children. Zero numbers and zero coefficients drop out. A coefficient of 1
        // leaves the bare term, −1 leaves a unary minus, and any other negative leaves a unary
        // minus around the term with a positive coefficient. If everything cancels, as in x − x, a
        // single 0 remains.
        tree.Clear();
        for (int i = 0; i < list.Count; i++)
        {
          if (list[i].Term.Type != TermType.Value || list[i].Term.Value != 0)
          {
            if (list[i].Term.Name == "*" && list[i][1].Term.Type == TermType.Value)
            {
              if (list[i][1].Term.Value != 0)
              {
                if (list[i][1].Term.Value == 1)
                {
                  tree.Add(list[i][0]);
                }
                else if (list[i][1].Term.Value == -1)
                {
                  Tree op = new Tree(TermType.Operation, "-", 0);
                  op.Add(list[i][0]);
                  tree.Add(op);
                }
                else if (list[i][1].Term.Value < 0)
                {
                  list[i][1].Term.Value *= -1;

                  Tree op = new Tree(TermType.Operation, "-", 0);
                  op.Add(list[i]);
                  tree.Add(op);
                }
                else
                {
                  tree.Add(list[i]);
                }
              }
            }
            else
            {
              tree.Add(list[i]);
            }
          }
        }

        if (tree.Count == 0)
        {
          tree.Add(new Tree(0d, 0));
        }
      }

      /// <summary>
      /// Folds the list left into binary nodes and turns a unary-minus item into subtraction, so
      /// [a, −b, c] becomes (a − b) + c as the only child.
      /// </summary>
      private static void AdditionSubtractionUneven(Tree tree)
      {
        while (tree.Count > 1)
        {
          Tree exprssion;

          if (Base.XEquals(tree[1].Term.Name, "-") && tree[1].Count == 1)
          {
            exprssion = new Tree(TermType.Operation, "-", 0);
            exprssion.Add(tree[0]);
            exprssion.Add(tree[1][0]);
          }
          else
          {
            exprssion = new Tree(TermType.Operation, "+", 0);
            exprssion.Add(tree[0]);
            exprssion.Add(tree[1]);
          }

          tree.RemoveAt(0);
          tree.RemoveAt(0);
          tree.Insert(0, exprssion);
        }
      }

      /// <summary>
      /// Works like AdditionSubtractionEven for * and /: later children of "/" get the opposite
      /// sign and go to root as reciprocals, a number v as 1/v and anything else as "/"(1, e).
      /// Negative numbers and unary-minus factors are made positive, and their sign is multiplied
      /// into root[0]. For example, 1·(6/(−2·x)) leaves root holding −1, 6, 0.5 and 1/x.
      /// </summary>
      private static void MultiplicationDivisionEven(Tree tree, Tree root, int rootSign)
      {
        int sign = Base.XEquals(tree.Term.Name, "*") ? 1 : -1;

        if (root == null)
        {
          root = tree;
        }

        int count = tree.Count;
        bool first = count > 1;
        for (int i = 0; i < count; i++)
        {
          if (Base.XEquals(tree[i].Term.Name, "*") || Base.XEquals(tree[i].Term.Name, "/"))
          {
            if (tree[i].Term.SimplificationEnabled)
            {
              MultiplicationDivisionEven(tree[i], root, first ? rootSign : rootSign * sign);
              tree.RemoveAt(i);
              i--;
              count--;
              first = false;
              continue;
            }
          }

          if (tree[i].Count == 1 && Base.XEquals(tree[i].Term.Name, "-"))
          {
            tree[i] = tree[i][0];
            root[0].Term.Value = root[0].Term.Value * -1;
          }
          else if (tree[i].Term.Type == TermType.Value && tree[i].Term.Value < 0)
          {
            tree[i].Term.Value = tree[i].Term.Value * -1;
            root[0].Term.Value = root[0].Term.Value * -1;
          }

          if (root != tree)
          {
            int nodeSign = first ? rootSign : rootSign * sign;

            if (nodeSign == 1)
            {
              root.Add(tree[i]);
            }
            else
            {
              if (tree[i].Term.Type == TermType.Value)
              {
                tree[i].Term.Value = 1 / tree[i].Term.Value;
                root.Add(tree[i]);
              }
              else
              {
                Tree one = new Tree(TermType.Operation, "/", 0);
                one.Add(new Tree(1, 0));
                one.Add(tree[i]);
                root.Add(one);
              }
            }
          }

          first = false;
        }
      }

      /// <summary>
      /// Uses the same merging scheme for products. Numbers multiply. Factors e^k or bare e with
      /// TreesEqual bases add their signed exponents, and a "/" item counts with sign −1. For
      /// example, x, x and 1/x give x^2 and then the exponent −1 + 2 = 1.
      /// </summary>
      private static void MultiplicationDivisionSimplify(Tree tree)
      {
        var list = new List<Tree>();
        for (int t0 = 0; t0 < tree.Count; t0++)
        {
          bool added = false;
          Tree xItem = tree[t0];
          int xSign = 1;

          if (Base.XEquals(xItem.Term.Name, "/"))
          {
            xSign = -1;
            xItem = xItem[1];
          }

          for (int t1 = 0; t1 < list.Count; t1++)
          {
            Tree yItem = list[t1];
            if (xItem.Term.Type == TermType.Value && yItem.Term.Type == TermType.Value)
            {
              yItem.Term.Value = yItem.Term.Value * xItem.Term.Value;
              added = true;
              break;
            }

            int ySign = 1;
            if (Base.XEquals(yItem.Term.Name, "/"))
            {
              ySign = -1;
              yItem = yItem[1];
            }

            if (Base.XEquals(xItem.Term.Name, "^") && xItem[1].Term.Type == TermType.Value && Base.XEquals(yItem.Term.Name, "^") && yItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem[0], yItem[0]))
              {
                yItem[1].Term.Value = (xSign * xItem[1].Term.Value) + (ySign * yItem[1].Term.Value);
                added = true;
                break;
              }
            }
            else if (Base.XEquals(xItem.Term.Name, "^") && xItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem[0], yItem))
              {
                list[t1] = xItem;
                list[t1][1].Term.Value = (xSign * xItem[1].Term.Value) + (ySign * 1);
                added = true;
                break;
              }
            }
            else if (Base.XEquals(yItem.Term.Name, "^") && yItem[1].Term.Type == TermType.Value)
            {
              if (TreesEqual(xItem, yItem[0]))
              {
                yItem[1].Term.Value = (xSign * 1) + (ySign * yItem[1].Term.Value);
                added = true;
                break;
              }
            }
            else
            {
              if (TreesEqual(xItem, yItem))
              {
                list[t1] = new Tree(TermType.Operation, "^", 0);
                list[t1].Add(yItem);
                list[t1].Add(new Tree((xSign * 1) + (ySign * 1), 0));
                added = true;
                break;
              }
            }
          }

          if (!added)
          {
            if (Base.XEquals(xItem.Term.Name, "^") && xItem[1].Term.Type == TermType.Value)
            {
              xItem[1].Term.Value = xItem[1].Term.Value * xSign;
              list.Add(xItem);
            }
            else
            {
              list.Add(tree[t0]);
            }
          }
        }

        // Rebuilds the children. A zero number makes the whole product 0 at once. Factors of 1 and
        // exponents of 0 drop out. An exponent of 1 leaves the base, and negative exponents become
        // 1/base or 1/(base^k). An empty list becomes 1.
        tree.Clear();
        for (int i = 0; i < list.Count; i++)
        {
          if (list[i].Term.Type == TermType.Value && list[i].Term.Value == 0)
          {
            tree.Clear();
            tree.Add(new Tree(0d, 0));
            return;
          }

          if (list[i].Term.Type != TermType.Value || list[i].Term.Value != 1)
          {
            if (list[i].Term.Name == "^" && list[i][1].Term.Type == TermType.Value)
            {
              if (list[i][1].Term.Value != 0)
              {
                if (list[i][1].Term.Value == 1)
                {
                  tree.Add(list[i][0]);
                }
                else if (list[i][1].Term.Value == -1)
                {
                  Tree node = new Tree(TermType.Operation, "/", 0);
                  node.Add(new Tree(1, 0));
                  node.Add(list[i][0]);
                  tree.Add(node);
                }
                else if (list[i][1].Term.Value < 0)
                {
                  list[i][1].Term.Value *= -1;
                  Tree node = new Tree(TermType.Operation, "/", 0);
                  node.Add(new Tree(1, 0));
                  node.Add(list[i]);
                  tree.Add(node);
                }
                else
                {
                  tree.Add(list[i]);
                }
              }
            }
            else
            {
              tree.Add(list[i]);
            }
          }
        }

        if (tree.Count == 0)
        {
          tree.Add(new Tree(1, 0));
        }
      }

      /// <summary>
      /// Splits the children into numerators, denominators (the right side of each "/") and a
      /// numeric factor, which is the last number seen. Numerators and denominators are each folded
      /// left into * chains and collapsed when single. The result is (top/bottom)·k, top·k,
      /// (1/bottom)·k or just k, with the number last, so the parent Simplify finds it in slot 1.
      /// Without a number, the expression goes straight into tree.
      /// </summary>
      private static void MultiplicationDivisionUneven(Tree tree)
      {
        Tree topExpression = new Tree(TermType.Operation, "*", 0);
        Tree bottomExpression = new Tree(TermType.Operation, "*", 0);
        Tree first = null;

        int i;
        for (i = 0; i < tree.Count; i++)
        {
          if (Base.XEquals(tree[i].Term.Name, "/"))
          {
            bottomExpression.Add(tree[i][1]);
          }
          else if (tree[i].Term.Type == TermType.Value)
          {
            first = tree[i];
          }
          else
          {
            topExpression.Add(tree[i]);
          }
        }

        while (topExpression.Count > 2)
        {
          Tree a = new Tree(TermType.Operation, "*", 0);
          a.Add(topExpression[0]);
          a.Add(topExpression[1]);

          topExpression.RemoveAt(0);
          topExpression.RemoveAt(0);
          topExpression.Insert(0, a);
        }

        while (bottomExpression.Count > 2)
        {
          Tree a = new Tree(TermType.Operation, "*", 0);
          a.Add(bottomExpression[0]);
          a.Add(bottomExpression[1]);

          bottomExpression.RemoveAt(0);
          bottomExpression.RemoveAt(0);
          bottomExpression.Insert(0, a);
        }

        if (topExpression.Count == 1)
        {
          topExpression = topExpression[0];
        }

        if (bottomExpression.Count == 1)
        {
          bottomExpression = bottomExpression[0];
        }

        // After collapsing, a "*" with no children means that side had no factors.
        bool exisTop = topExpression.Count > 0 || !Base.XEquals(topExpression.Term.Name, "*");
        bool exisBottom = bottomExpression.Count > 0 || !Base.XEquals(bottomExpression.Term.Name, "*");

        tree.Clear();

        if (first != null && !exisTop && !exisBottom)
        {
          tree.Add(first);
          return;
        }

        Tree res = tree;

        if (first != null)
        {
          res = new Tree(TermType.Operation, "*", 0);
          tree.Add(res);
        }

        if (exisTop && exisBottom)
        {
          Tree one = new Tree(TermType.Operation, "/", 0);
          one.Add(topExpression);
          one.Add(bottomExpression);
          res.Add(one);
        }
        else if (exisTop)
        {
          res.Add(topExpression);
        }
        else if (exisBottom)
        {
          Tree one = new Tree(TermType.Operation, "/", 0);
          one.Add(new Tree(1, 0));
          one.Add(bottomExpression);
          res.Add(one);
        }

        if (first != null)
        {
          res.Add(first);
        }
      }

      /// <summary>
      /// Exchange sort. A number at position c is swapped with each later item, so numbers drift to
      /// the end. Other items are ordered with string.Compare on GenerateComparsionString, looking
      /// through a "/"(1, e) wrapper so that e and 1/e sort next to each other.
      /// </summary>
      private static void Sort(Tree tree)
      {
        for (int c = 0; c < tree.Count; c++)
        {
          for (int z = c + 1; z < tree.Count; z++)
          {
            if (tree[c].Term.Type == TermType.Value)
            {
              tree.Swap(c, z);
              continue;
            }

            if (tree[z].Term.Type == TermType.Value)
            {
              continue;
            }

            Tree previous = tree[c];
            Tree current = tree[z];

            if (previous.Term.Type == TermType.Operation && Base.XEquals(previous.Term.Name, "/") && previous[0].Term.Type == TermType.Value && previous[0].Term.Value == 1)
            {
              previous = previous[1];
            }

            if (current.Term.Type == TermType.Operation && Base.XEquals(current.Term.Name, "/") && current[0].Term.Type == TermType.Value && current[0].Term.Value == 1)
            {
              current = current[1];
            }

            string ss0 = Functions.Simplification.GenerateComparsionString(previous);
            string ss1 = Functions.Simplification.GenerateComparsionString(current);
            if (string.Compare(ss0, ss1) > 0)
            {
              tree.Swap(c, z);
            }
          }
        }
      }

      /// <summary>
      /// Concatenates the term strings of non-operation nodes depth-first. Operator names add
      /// nothing, so x·y and x+y give the same key.
      /// </summary>
      private static string GenerateComparsionString(Tree tree)
      {
        string value = tree.Term.Type == TermType.Operation ? string.Empty : tree.Term.ToTermString();
        for (int i = 0; i < tree.Count; i++)
        {
          value += GenerateComparsionString(tree[i]);
        }

        return value;
      }

      /// <summary>
      /// Structural equality: the same term string at each node, the same child count and equal
      /// children in order. x·y and y·x therefore differ.
      /// </summary>
      private static bool TreesEqual(Tree tree1, Tree tree2)
      {
        if (!Base.XEquals(tree1.Term.ToTermString(), tree2.Term.ToTermString()))
        {
          return false;
        }

        if (tree1.Count != tree2.Count)
        {
          return false;
        }

        for (int i = 0; i < tree1.Count; i++)
        {
          bool equals = TreesEqual(tree1[i], tree2[i]);
          if (!equals)
          {
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// A cosmetic pass done in place. A product whose second child is a number either folds that
      /// number into a numeric numerator, (1/x)·3 → 3/x, or swaps it to the front, x·3 → 3·x. A
      /// two-child sum whose second child is negative becomes subtraction, x + (−2) → x − 2. Then
      /// the pass recurses into the children.
      /// </summary>
      private static void Optimize(Tree tree)
      {
        if (!tree.Term.SimplificationEnabled)
        {
          return;
        }

        if (Base.XEquals(tree.Term.Name, "*") && tree[1].Term.Type == TermType.Value)
        {
          if (Base.XEquals(tree[0].Term.Name, "/") && tree[0][0].Term.Type == TermType.Value)
          {
            tree[0][0].Term.Value = tree[0][0].Term.Value * tree[1].Term.Value;
            Tree tmp = tree[0];
            tree.Term.Name = "/";
            tree.Clear();
            for (int i = 0; i < tmp.Count; i++)
            {
              tree.Add(tmp[i]);
            }
          }
          else
          {
            tree.Swap(0, 1);
          }
        }

        if (tree.Count == 2 && tree[1].Term.Type == TermType.Value && tree[1].Term.Value < 0 && Base.XEquals(tree.Term.Name, "+"))
        {
          tree[1].Term.Value = tree[1].Term.Value * -1;
          tree.Term.Name = "-";
        }

        for (int i = 0; i < tree.Count; i++)
        {
          Optimize(tree[i]);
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
