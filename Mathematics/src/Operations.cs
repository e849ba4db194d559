/*
 * Holds the arithmetic and postfix operators as nested Operation subclasses. Each Calculate first
 * asks the shared Calculator to evaluate its operands. It then folds two numeric Values into one
 * Value, applies an identity such as x*1 = x, records a math error and returns an Error node, or
 * rebuilds an operator node around the evaluated operands. New nodes carry the original node's
 * position. Each Draw lays out the children's Drawing objects, through DrawHelper.DrawOperation or
 * with explicit geometry for fractions, powers and roots. Priorities run from 0 for + and - up to
 * 3 for the postfix !, ° and %.
 */
using System;

namespace Mathematics
{
    internal class Operations
    {
        # region Class Addition

        /// <summary>
        /// Plus operator, used both unary (+x, one child) and binary (two children).
        /// </summary>
        public class Addition : Operation
        {
            public Addition(Calculator calculator)
                : base(calculator, Resources.OPlus, 0, OperationType.OneSidedRightAndTwoSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                // A single child means unary plus, which evaluates to its operand alone with no +
                // node left.
                if (tree.Count == 1)
                {
                    return Calculator.Calculate(tree[0]);
                }
                else
                {
                    Tree result;
                    Tree left = Calculator.Calculate(tree[0]);
                    Tree right = Calculator.Calculate(tree[1]);

                    // The branch order matters. Numeric folding is tried before the zero
                    // identities, so 2 + 3 becomes the Value 5, while 0 + x returns the evaluated
                    // right tree itself and x + 0 returns the left.
                    if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                    {
                        return new Tree(left.Term.Value + right.Term.Value, tree.Term.Position);
                    }
                    else if (left.Term.Type == TermType.Value && left.Term.Value == 0)
                    {
                        return right;
                    }
                    else if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                    {
                        return left;
                    }
                    else if (Base.XEquals(right.Term.Name, Resources.OMinus) && right.Count == 1)
                    {
                        // Adding a unary negation is rewritten as subtraction: x + (-y) becomes x
                        // - y, with the negation's child used directly as the right operand.
                        result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                        result.Add(left);
                        result.Add(right[0]);
                        return result;
                    }
                    else
                    {
                        // No simplification applied, so a new + node holds both evaluated operands
                        // in their original order.
                        result = new Tree(TermType.Operation, Resources.OPlus, tree.Term.Position);
                        result.Add(left);
                        result.Add(right);
                        return result;
                    }
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion

        # region Class Subtraction

        /// <summary>
        /// Minus operator: negation with one child, subtraction with two.
        /// </summary>
        public class Subtraction : Operation
        {
            public Subtraction(Calculator calculator)
                : base(calculator, Resources.OMinus, 0, OperationType.OneSidedRightAndTwoSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree result;

                if (tree.Count == 1)
                {
                    Tree child = Calculator.Calculate(tree[0]);

                    // Unary case: a numeric operand is negated at once, so -(5) gives -5, and a
                    // double negation -(-x) collapses to x by returning the inner child.
                    if (child.Term.Type == TermType.Value)
                    {
                        return new Tree(-child.Term.Value, tree.Term.Position);
                    }
                    else if (Base.XEquals(child.Term.Name, Resources.OMinus) && child.Count == 1)
                    {
                        return child[0];
                    }
                    else
                    {
                        result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                        result.Add(child);
                        return result;
                    }
                }
                else
                {
                    Tree left = Calculator.Calculate(tree[0]);
                    Tree right = Calculator.Calculate(tree[1]);

                    // Binary folding, e.g. 7 - 2 becomes the Value 5.
                    if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                    {
                        return new Tree(left.Term.Value - right.Term.Value, tree.Term.Position);
                    }
                    else if (left.Term.Type == TermType.Function && right.Term.Type == TermType.Function && Base.XEquals(left.Term.Name, right.Term.Name))
                    {
                        // Subtracts two calls of the same function name. If the lookup yields null
                        // or ArgumentCount is 0, f - f becomes the Value 0. Otherwise nothing
                        // returns here, and control skips the remaining identities and falls to
                        // the generic - node.
                        Function function = Calculator.Functions[left.Term.Name];

                        if (function == null || function.ArgumentCount == 0)
                        {
                            return new Tree(0d, tree.Term.Position);
                        }
                    }
                    else if (left.Term.Type == TermType.Value && left.Term.Value == 0)
                    {
                        // 0 - x becomes the negation -(x) rather than the right operand alone.
                        result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                        result.Add(right);
                        return result;
                    }
                    else if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                    {
                        return left;
                    }
                    else if (Base.XEquals(right.Term.Name, Resources.OMinus) && right.Count == 1)
                    {
                        // x - (-y) is rewritten as x + y using the negation's child.
                        result = new Tree(TermType.Operation, Resources.OPlus, tree.Term.Position);
                        result.Add(left);
                        result.Add(right[0]);
                        return result;
                    }

                    // Reached both when no identity matched and by the fall-through from the
                    // same-function case above.
                    result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                    result.Add(left);
                    result.Add(right);
                    return result;
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion

        # region Class Multiplication

        /// <summary>
        /// Times operator, priority 1, reading exactly two children.
        /// </summary>
        public class Multiplication : Operation
        {
            public Multiplication(Calculator calculator)
                : base(calculator, Resources.OTimes, 1, OperationType.TwoSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree left = Calculator.Calculate(tree[0]);
                Tree right = Calculator.Calculate(tree[1]);

                // Folding is checked first, so 0 * 5 gives Value 0 from the product. The zero and
                // one checks below only run when the other side is symbolic, and they return the
                // existing child tree.
                if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                {
                    return new Tree(left.Term.Value * right.Term.Value, tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Value && left.Term.Value == 0)
                {
                    return left;
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                {
                    return right;
                }
                else if (left.Term.Type == TermType.Value && left.Term.Value == 1)
                {
                    return right;
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 1)
                {
                    return left;
                }
                else if (left.Term.Type == TermType.Value && left.Term.Value == -1)
                {
                    // Multiplying by -1 on either side becomes a negation, e.g. -1 * x gives -(x).
                    // Since 0 and 1 were tested earlier, these branches only see symbolic
                    // partners.
                    Tree result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                    result.Add(right);
                    return result;
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == -1)
                {
                    Tree result = new Tree(TermType.Operation, Resources.OMinus, tree.Term.Position);
                    result.Add(left);
                    return result;
                }
                else
                {
                    // No identity matched, so a new * node holds both evaluated operands.
                    Tree result = new Tree(TermType.Operation, Resources.OTimes, tree.Term.Position);
                    result.Add(left);
                    result.Add(right);
                    return result;
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion

        # region Class Division

        /// <summary>
        /// Divide operator, priority 1. tree[0] is the dividend and tree[1] the divisor.
        /// </summary>
        public class Division : Operation
        {
            public Division(Calculator calculator)
                : base(calculator, Resources.ODivide, 1, OperationType.TwoSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree left = Calculator.Calculate(tree[0]);
                Tree right = Calculator.Calculate(tree[1]);

                // The zero-divisor check comes before folding, so both 5 / 0 and x / 0 add a math
                // error with this node's name and position and return an Error node.
                if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                {
                    Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDevideByZero);
                    return new Tree(TermType.Error, tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                {
                    return new Tree(left.Term.Value / right.Term.Value, tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Function && right.Term.Type == TermType.Function && Base.XEquals(left.Term.Name, right.Term.Name))
                {
                    // Two calls of the same function name divide to 1 when the lookup yields null
                    // or takes no arguments. Otherwise control falls through to the generic / node
                    // without testing the x / 1 identity.
                    Function function = Calculator.Functions[left.Term.Name];

                    if (function == null || function.ArgumentCount == 0)
                    {
                        return new Tree(1, tree.Term.Position);
                    }
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 1)
                {
                    // x / 1 returns the dividend. 0 / x has no identity here and stays a / node.
                    return left;
                }

                Tree result = new Tree(TermType.Operation, Resources.ODivide, tree.Term.Position);
                result.Add(left);
                result.Add(right);
                return result;
            }

            /// <summary>
            /// Lays out a stacked fraction. Both operands are drawn one font step smaller and each
            /// is centred over a width 8 more than the wider operand. A 4-unit gap between them
            /// holds the fraction line.
            /// </summary>
            public override void Draw(Tree tree, FontSize fontSize)
            {
                Calculator.Draw(tree[0], DrawHelper.ShrinkFont(fontSize));
                Calculator.Draw(tree[1], DrawHelper.ShrinkFont(fontSize));

                Drawing leftDrawing = tree[0].Drawing;
                Drawing rightDrawing = tree[1].Drawing;

                // Example: a numerator 20 wide and 10 high over a denominator 12 wide and 10 high
                // gives width 28 and height 24. The numerator sits at X 4, the denominator at X 8
                // and Y 14, and the line at Y 12.
                double width = Math.Max(leftDrawing.Width, rightDrawing.Width) + 8;
                double height = leftDrawing.Height + rightDrawing.Height + 4;

                leftDrawing.X = width / 2 - leftDrawing.Width / 2;
                leftDrawing.Y = 0;
                rightDrawing.X = width / 2 - rightDrawing.Width / 2;
                rightDrawing.Y = leftDrawing.Height + 4;

                // The fraction line's Y, leftDrawing.Height + 2, is also the last constructor
                // argument, and the line spans the full width.
                tree.Drawing = new Drawing(width, height, 0, leftDrawing.Height + 2);
                tree.Drawing.Lines.Add(0, leftDrawing.Height + 2, width, leftDrawing.Height + 2);
            }
        }

        # endregion

        # region Class Power

        /// <summary>
        /// Exponent operator, priority 2. tree[0] is the base and tree[1] the exponent.
        /// </summary>
        public class Power : Operation
        {
            public Power(Calculator calculator)
                : base(calculator, Resources.OPower, 2, OperationType.TwoSidedRightAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree left = Calculator.Calculate(tree[0]);
                Tree right = Calculator.Calculate(tree[1]);

                // Two values fold through Math.Pow, e.g. 2 ^ 10 gives 1024. 0 ^ 0 also lands here
                // and gives 1.
                if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                {
                    return new Tree(Math.Pow(left.Term.Value, right.Term.Value), tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Value && left.Term.Value == 1)
                {
                    // 1 ^ x and x ^ 0 both become the Value 1 without looking at the other side,
                    // and x ^ 1 returns the base.
                    return new Tree(1, tree.Term.Position);
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                {
                    return new Tree(1, tree.Term.Position);
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 1)
                {
                    return left;
                }
                else
                {
                    Tree result = new Tree(TermType.Operation, Resources.OPower, tree.Term.Position);
                    result.Add(left);
                    result.Add(right);
                    return result;
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                Calculator.Draw(tree[0], fontSize);

                // A placeholder base gets brackets unless it holds exactly one free-argument
                // placeholder. Any other base gets them when Calculator.NeedLeftBrackets says so,
                // except that fraction and root bases never do.
                if (tree[0].Term.Type == TermType.Placeholder)
                {
                    if (tree[0].Count != 1 || tree[0][0].Term.Type != TermType.PlaceholderFreeArgument)
                    {
                        DrawHelper.DrawBrackets(tree[0]);
                    }
                }
                else if (!Base.XEquals(tree[0].Term.Name, Resources.ODivide) && !Base.XEquals(tree[0].Term.Name, Resources.ORoot) && Calculator.NeedLeftBrackets(tree))
                {
                    DrawHelper.DrawBrackets(tree[0]);
                }

                // The exponent is drawn two font steps smaller than the base.
                Calculator.Draw(tree[1], DrawHelper.ShrinkFontTwice(fontSize));

                Drawing leftDrawing = tree[0].Drawing;
                Drawing rightDrawing = tree[1].Drawing;

                // The width is the base plus the exponent plus 2, plus 4 more when the base is a
                // fraction.
                double width = leftDrawing.Width + rightDrawing.Width + 2;

                if (Base.XEquals(tree[0].Term.Name, Resources.ODivide))
                {
                    width += 4;
                }

                // The exponent overlaps the base by 6 units vertically. A base 20 high with an
                // exponent 12 high gives height 26, with the base at Y 6 and the exponent at the
                // top right.
                double height = leftDrawing.Height + rightDrawing.Height - 6;

                leftDrawing.X = 0;
                leftDrawing.Y = rightDrawing.Height - 6;
                rightDrawing.X = width - rightDrawing.Width;
                rightDrawing.Y = 0;

                // The last constructor argument is the base's VerticalCenter shifted by the base's
                // Y offset, so the exponent does not shift it.
                tree.Drawing = new Drawing(width, height, 0, leftDrawing.Y + leftDrawing.VerticalCenter);
            }
        }

        # endregion

        # region Class Root

        /// <summary>
        /// Root operator, priority 2. tree[0] is the radicand and tree[1] the degree, evaluated as
        /// tree[0] raised to 1 / tree[1].
        /// </summary>
        public class Root : Operation
        {
            public Root(Calculator calculator)
                : base(calculator, Resources.ORoot, 2, OperationType.TwoSidedRightAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree left = Calculator.Calculate(tree[0]);
                Tree right = Calculator.Calculate(tree[1]);

                // A zero degree would mean computing 1 / 0, so it records the division-by-zero
                // error and returns an Error node.
                if (right.Term.Type == TermType.Value && right.Term.Value == 0)
                {
                    Calculator.Errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorDevideByZero);
                    return new Tree(TermType.Error, tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Value && right.Term.Type == TermType.Value)
                {
                    // Example: radicand 27 and degree 3 gives Math.Pow(27, 1/3), about 3.
                    return new Tree(Math.Pow(left.Term.Value, 1 / right.Term.Value), tree.Term.Position);
                }
                else if (left.Term.Type == TermType.Value && left.Term.Value == 1)
                {
                    // A radicand of 1 gives 1 for any degree, and degree 1 returns the radicand.
                    return new Tree(1, tree.Term.Position);
                }
                else if (right.Term.Type == TermType.Value && right.Term.Value == 1)
                {
                    return left;
                }
                else
                {
                    Tree result = new Tree(TermType.Operation, Resources.ORoot, tree.Term.Position);
                    result.Add(left);
                    result.Add(right);
                    return result;
                }
            }

            /// <summary>
            /// Draws the degree small on the left and the radicand at normal size on the right,
            /// under a radical sign. The local names are swapped: leftDrawing is the degree from
            /// tree[1] and rightDrawing is the radicand from tree[0].
            /// </summary>
            public override void Draw(Tree tree, FontSize fontSize)
            {
                Calculator.Draw(tree[0], fontSize);
                Calculator.Draw(tree[1], DrawHelper.ShrinkFontTwice(fontSize));

                Drawing leftDrawing = tree[1].Drawing;
                Drawing rightDrawing = tree[0].Drawing;

                double space = 3;

                // center is half the radicand height. The degree's bottom sits center + 2 above
                // the bottom edge. The height is the larger of degree height + center + 2 and
                // radicand height + 4.
                double center = rightDrawing.Height / 2;
                // The extra 8 leaves 6 units between degree and radicand for the sign's strokes
                // and 2 units right of the radicand.
                double width = leftDrawing.Width + rightDrawing.Width + 6 + 2;
                double height = leftDrawing.Height + center + 2;

                if (rightDrawing.Height + 4 > height)
                {
                    height = rightDrawing.Height + 4;
                }

                leftDrawing.X = 0;
                leftDrawing.Y = height - leftDrawing.Height - center - 2;
                rightDrawing.X = width - rightDrawing.Width - 2;
                rightDrawing.Y = height - rightDrawing.Height - 2;

                tree.Drawing = new Drawing(width, height, 0, rightDrawing.Y + rightDrawing.VerticalCenter);

                // The five points draw the sign as one polyline. A horizontal stroke runs from X 1
                // at height - center, a down-stroke goes to the bottom edge, an up-stroke rises to
                // 2 above the radicand, and an overbar reaches the right edge. Example: radicand
                // 20×20 and degree 8×8 give width 36, height 24 and points (1,14), (6,14), (9,24),
                // (12,0), (36,0).
                tree.Drawing.Lines.Add
                    (
                        new Drawing.Point[5]
                        {
                            new Drawing.Point(1, height - center),
                            new Drawing.Point(width - rightDrawing.Width - 2 - 2 - space * 2, height - center),
                            new Drawing.Point(width - rightDrawing.Width - 2 - 2 - space, height),
                            new Drawing.Point(width - rightDrawing.Width - 2 - 2, rightDrawing.Y - 2),
                            new Drawing.Point(width, rightDrawing.Y - 2)
                        }
                    );
            }
        }

        # endregion

        # region Class Factorial

        /// <summary>
        /// Postfix factorial, priority 3, with one child.
        /// </summary>
        public class Factorial : Operation
        {
            public Factorial(Calculator calculator)
                : base(calculator, Resources.OFactorial, 3, OperationType.OneSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree child = Calculator.Calculate(tree[0]);

                // Only whole values from 0 to 14 are computed. Anything else, such as 15, -1, 2.5
                // or a symbolic operand, stays a ! node around the evaluated child.
                if (child.Term.Type == TermType.Value && child.Term.Value >= 0 && child.Term.Value < 15 && child.Term.Value % 1 == 0)
                {
                    if (child.Term.Value == 0)
                    {
                        return new Tree(1, tree.Term.Position);
                    }

                    // Example: 5 multiplies 1·2·3·4·5 to give 120.
                    double result = 1;

                    for (int i = 1; i <= child.Term.Value; i++)
                    {
                        result *= i;
                    }

                    return new Tree(result, tree.Term.Position);
                }

                Tree item = new Tree(TermType.Operation, Resources.OFactorial, tree.Term.Position);
                item.Add(child);
                return item;
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion

        # region Class Degree

        /// <summary>
        /// Postfix degree sign, priority 3, converting degrees to radians.
        /// </summary>
        public class Degree : Operation
        {
            public Degree(Calculator calculator)
                : base(calculator, Resources.ODegree, 3, OperationType.OneSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree child = Calculator.Calculate(tree[0]);

                if (child.Term.Type == TermType.Value)
                {
                    // Example: 180 becomes Math.PI and 90 about 1.5708. A symbolic operand is
                    // wrapped in a new ° node instead.
                    return new Tree(child.Term.Value * Math.PI / 180, tree.Term.Position);
                }
                else
                {
                    Tree item = new Tree(TermType.Operation, Resources.ODegree, tree.Term.Position);
                    item.Add(child);
                    return item;
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion

        # region Class Percent

        /// <summary>
        /// Postfix percent sign, priority 3.
        /// </summary>
        public class Percent : Operation
        {
            public Percent(Calculator calculator)
                : base(calculator, Resources.OPercent, 3, OperationType.OneSidedLeftAssociative)
            {
            }

            public override Tree Calculate(Tree tree)
            {
                Tree child = Calculator.Calculate(tree[0]);

                if (child.Term.Type == TermType.Value)
                {
                    // Example: 50 becomes 0.5. A symbolic operand is wrapped in a new % node
                    // instead.
                    return new Tree(child.Term.Value / 100, tree.Term.Position);
                }
                else
                {
                    Tree item = new Tree(TermType.Operation, Resources.OPercent, tree.Term.Position);
                    item.Add(child);
                    return item;
                }
            }

            public override void Draw(Tree tree, FontSize fontSize)
            {
                DrawHelper.DrawOperation(Calculator, tree, fontSize);
            }
        }

        # endregion
    }
}
