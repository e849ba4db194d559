using System;
#if WINDOWS_PHONE
using System.Linq;
#endif

namespace Mathematics
{
    public static class DrawHelper
    {
        #region DrawTree

        public static FontSize ShrinkFont(FontSize fontSize)
        {
            // Convert one size smaller
            return fontSize == FontSize.Large ? FontSize.Medium : FontSize.Small;
        }

        public static FontSize ShrinkFontTwice(FontSize fontSize)
        {
            // Convert two sizes smaller
            return FontSize.Small;
        }

        public static void DrawInputTerm(
            Calculator calculator,
            Tree tree,
            FontSize fontSize)
        {
            if (tree.Term.Type == TermType.Function || tree.Term.Type == TermType.Value)
            {
                // Value base symbol '#'
                string[] termNameParts = tree.Term.Name.Split('#');
                string termNameMain = termNameParts[0];
                // Size of term name
                TextSize termNameMainSize = calculator.MeasureText(
                    termNameMain, fontSize);
                // Size of value base symbol
                TextSize valueBaseSymbolSize = termNameParts.Length > 1 ?
                    calculator.MeasureText(
                    Resources.GetValueBaseSymbol(termNameParts[1]),
                    ShrinkFontTwice(fontSize)) : new TextSize(0.0, 0.0);
                double width, heightTop, heightBottom;
                // Total sizes
                width = termNameMainSize.Width + valueBaseSymbolSize.Width;
                heightTop = termNameMainSize.Height / 2;
                heightBottom = heightTop;
                if (heightBottom < valueBaseSymbolSize.Height)
                {
                    heightBottom = valueBaseSymbolSize.Height;
                }
                tree.Drawing = new Drawing(
                    width,
                    heightTop + heightBottom,
                    0.0,
                    heightTop,
                    fontSize);
                tree.Drawing.Texts.Add(0.0, 0.0, termNameMain, fontSize);
                if (termNameParts.Length > 1)
                {
                    // Place value base symbol on drawing bottom
                    tree.Drawing.Texts.Add(
                        width - valueBaseSymbolSize.Width,
                        heightTop,
                        Resources.GetValueBaseSymbol(termNameParts[1]),
                        ShrinkFontTwice(fontSize));
                }
            }
            else
            {
                // Symbols [complex]
                string termName = tree.Term.ToTermString();
                if (tree.Term.Type == TermType.Placeholder &&
                    calculator.CursorIndex == tree.Term.Position)
                {
                    // Placeholder on cursor index
                    termName = "■";
                }
                else if (tree.Term.Type == TermType.PlaceholderHidden)
                {
                    // Placeholder hidden
                    termName = "";
                }
                else if (tree.Term.Type == TermType.PlaceholderFreeArgument)
                {
                    // Placeholder free argument
                    termName = "";
                }
                else if (Base.XEquals(termName, "*"))
                {
                    // Multiplication
                    termName = "×";
                }
                else if (Base.XEquals(termName, "/"))
                {
                    // Division
                    termName = "÷";
                }
                TextSize termNameSize = calculator.MeasureText(termName, fontSize);
                tree.Drawing = new Drawing(
                    termNameSize.Width,
                    termNameSize.Height,
                    0.0,
                    termNameSize.Height / 2,
                    fontSize);
                tree.Drawing.Texts.Add(0.0, 0.0, termName, fontSize);
            }
            DrawCursor(calculator, tree, fontSize);
        }

        public static void DrawCursor(
            Calculator calculator,
            Tree tree,
            FontSize fontSize)
        {
            if (!calculator.CursorDrawed)
            {
                // Symbols [complex]
                string firstSymbols = tree.Term.Type == TermType.Value ?
                    tree.Term.Name : tree.Term.ToTermString();
                int maxOffset = tree.Term.Type == TermType.Placeholder ?
                    0 : firstSymbols.Length;
                if (calculator.CursorIndex >= tree.Term.Position &&
                    calculator.CursorIndex <= tree.Term.Position + maxOffset)
                {
                    calculator.CursorDrawed = true; // Cursor drawed
                    // Offset of cursor from first symbols
                    int cursorOffset = calculator.CursorIndex - tree.Term.Position;
                    // Cursor horizontal position
                    double x = tree.Term.Type == TermType.Bracket1Right &&
                        cursorOffset > 0 ? 4 : // Insert TermType.Value offset
                        calculator.MeasureText(
                        firstSymbols.Substring(0, cursorOffset),
                        fontSize).Width;
                    // Cursor size
                    TextSize cursorSize = calculator.MeasureText("|", fontSize);
                    // Add element to drawing
                    tree.Drawing.Texts.Add(
                        x - cursorSize.Width / 2,
                        tree.Drawing.VerticalCenter - cursorSize.Height / 2,
                        "|",
                        fontSize);
                }
            }
        }

        public static void DrawOperation(
            Calculator calculator,
            Tree tree,
            FontSize fontSize)
        {
            if (tree.Count == 1)
            {
                // Left operand
                calculator.Draw(tree[0], fontSize);
                // Operator
                TextSize operatorSize = calculator.MeasureText(
                    tree.Term.Name, fontSize);
                if (calculator.Operations[tree.Term.Name].Type ==
                    OperationType.OneSidedRightAndTwoSidedLeftAssociative)
                {
                    // One-sided right unary, two-sided left associative operation, e.g. unary minus
                    if (calculator.NeedRightBrackets(tree))
                    {
                        DrawBrackets(tree[0]);
                    }
                    // Left operand drawing
                    Drawing operand0Drawing = tree[0].Drawing;
                    // Set position
                    operand0Drawing.X = operatorSize.Width + 4;
                    operand0Drawing.Y = 0;
                    // Total size
                    tree.Drawing = new Drawing(
                        operatorSize.Width + 4 + operand0Drawing.Width,
                        operand0Drawing.Height,
                        0,
                        operand0Drawing.VerticalCenter);
                    // Add element to drawing
                    tree.Drawing.Texts.Add(
                        0,
                        operand0Drawing.VerticalCenter - operatorSize.Height / 2,
                        tree.Term.Name,
                        fontSize);
                }
                else if (calculator.Operations[tree.Term.Name].Type ==
                    OperationType.OneSidedLeftAssociative)
                {
                    // One-sided left unary operation, e.g. factorial
                    if (!Base.XEquals(tree[0].Term.Name, "/") &&
                        !Base.XEquals(tree[0].Term.Name, "^") &&
                        !Base.XEquals(tree[0].Term.Name, "√") &&
                        calculator.NeedLeftBrackets(tree))
                    {
                        DrawBrackets(tree[0]);
                    }
                    // Left operand drawing
                    Drawing operand0Drawing = tree[0].Drawing;
                    // Set position
                    operand0Drawing.X = 0;
                    operand0Drawing.Y = 0;
                    // Total size
                    tree.Drawing = new Drawing(
                        operand0Drawing.Width + 2 + operatorSize.Width,
                        operand0Drawing.Height,
                        0,
                        operand0Drawing.VerticalCenter);
                    // Add elements to drawing
                    tree.Drawing.Texts.Add(
                        operand0Drawing.Width + 2,
                        operand0Drawing.VerticalCenter - operatorSize.Height / 2,
                        tree.Term.Name,
                        fontSize);
                }
            }
            else
            {
                // Left operand
                calculator.Draw(tree[0], fontSize);
                // Right operand
                calculator.Draw(tree[1], fontSize);
                if (calculator.NeedLeftBrackets(tree))
                {
                    DrawBrackets(tree[0]);
                }
                if (calculator.NeedRightBrackets(tree))
                {
                    DrawBrackets(tree[1]);
                }
                // Left operand drawing
                Drawing operand0Drawing = tree[0].Drawing;
                // Right operand drawing
                Drawing operand1Drawing = tree[1].Drawing;
                // Symbol
                string operatorSymbol = tree.Term.Name;
                if (Base.XEquals(operatorSymbol, "*"))
                {
                    // Multiplication
                    // Change symbol
                    operatorSymbol = "×";
                    // "Invisible" multiplication: "3x" instead of "3×x"
                    if ((tree[0].Term.Type == TermType.Function &&
                        tree[1].Term.Type == TermType.Value && tree[1].Term.Value >= 0) ||
                        (tree[0].Term.Type == TermType.Value &&
                        tree[1].Term.Type == TermType.Function))
                    {
                        operatorSymbol = "";
                    }
                }
                else if (Base.XEquals(operatorSymbol, "/"))
                {
                    // Division
                    // Change symbol
                    operatorSymbol = "÷";
                }
                // Symbol size
                TextSize operatorSize = calculator.MeasureText(
                    operatorSymbol, fontSize);
                // Calculate vertical center and height
                double verticalCenter = operand0Drawing.VerticalCenter,
                    heightBottom = operand0Drawing.Height - operand0Drawing.VerticalCenter;
                if (verticalCenter < operand1Drawing.VerticalCenter)
                {
                    verticalCenter = operand1Drawing.VerticalCenter;
                }
                if (heightBottom < operand1Drawing.Height - operand1Drawing.VerticalCenter)
                {
                    heightBottom = operand1Drawing.Height - operand1Drawing.VerticalCenter;
                }
                // Total size
                // Left operand
                operand0Drawing.X = 0;
                operand0Drawing.Y = verticalCenter - operand0Drawing.VerticalCenter;
                // Right operand
                operand1Drawing.X = operand0Drawing.Width + 4 +
                    (Base.XEquals(operatorSymbol, "") ? 0 : operatorSize.Width + 4);
                operand1Drawing.Y = verticalCenter - operand1Drawing.VerticalCenter;
                tree.Drawing = new Drawing(
                    operand0Drawing.Width + 4 + operatorSize.Width + 4 + operand1Drawing.Width,
                    verticalCenter + heightBottom,
                    0,
                    verticalCenter);
                tree.Drawing.Texts.Add(
                    operand0Drawing.Width + 4,
                    verticalCenter - operatorSize.Height / 2,
                    operatorSymbol,
                    fontSize);
            }
        }

        public static void DrawFunction(
            Calculator calculator,
            Tree tree,
            FontSize fontSize)
        {
            DrawFunction(calculator, tree, tree.Term.Name, fontSize);
        }

        public static void DrawFunction(
            Calculator calculator,
            Tree tree,
            string functionName,
            FontSize fontSize)
        {
            if (tree.Count == 0)
            {
                // Function [no arguments]
                TextSize size = calculator.MeasureText(functionName, fontSize);
                // Total size
                tree.Drawing = new Drawing(size.Width, size.Height, 0.0, size.Height / 2);
                // Add element to drawing
                tree.Drawing.Texts.Add(
                    0.0,
                    0.0,
                    functionName,
                    fontSize);
            }
            else
            {
                // Name size
                TextSize nameSize = calculator.MeasureText(functionName, fontSize);
                // Arguments
                double width, height, verticalCenter;
                TextSize separatorSize;
                DrawArguments1(calculator, tree, fontSize, 0, out width, out height, out verticalCenter, out separatorSize);
                // Total size
                tree.Drawing = new Drawing(width, height, 0, verticalCenter);
                DrawArguments2(tree, fontSize, 0, 0, 0, verticalCenter, separatorSize);
                // Innerwrap elements in brackets
                DrawBrackets(tree);
                // Add name (prepend)
                for (int index = 0; index < tree.Count; index++)
                {
                    tree[index].Drawing.X += nameSize.Width + 2;
                }
                tree.Drawing.MoveElements(nameSize.Width + 2, 0);
                // Total size
                tree.Drawing.Width += nameSize.Width + 2;
                // Add element to drawing
                tree.Drawing.Texts.Add(
                    0.0,
                    tree.Drawing.VerticalCenter - nameSize.Height / 2,
                    functionName,
                    fontSize);
            }
        }

        public static void DrawValue(
            Calculator calculator,
            Tree tree,
            FontSize fontSize)
        {
            // Value base
            int valueBase = calculator.OutputValueBase;
            // Number of decimal digits
            int digitBaseten;
            // Value text
            string valueString = Base.DoubleToBase(
                tree.Term.Value, valueBase, calculator.OutputDigitsCalculation,
                out digitBaseten);
            // Size of value
            TextSize valueSize = calculator.MeasureText(valueString, fontSize);
            // Value base symbol '#'
            TextSize valueBaseSymbolSize = valueBase != 10 ? calculator.MeasureText(
                Resources.GetValueBaseSymbol(Base.XToString(valueBase)),
                ShrinkFontTwice(fontSize)) : new TextSize(0.0, 0.0);
            // Total sizes
            double width = valueSize.Width + valueBaseSymbolSize.Width,
                heightTop = valueSize.Height / 2,
                heightBottom = heightTop,
                height;
            if (heightBottom < valueBaseSymbolSize.Height)
            {
                heightBottom = valueBaseSymbolSize.Height;
            }
            double verticalCenter = 0.0;
            TextSize multiplicationSignSize = null, valueBaseSize = null, digitBasetenSize = null;
            if (digitBaseten != 0)
            {
                multiplicationSignSize = calculator.MeasureText("×", fontSize);
                valueBaseSize = calculator.MeasureText(Base.XToString(valueBase), fontSize);
                digitBasetenSize = calculator.MeasureText(
                    Base.XToString(digitBaseten), ShrinkFontTwice(fontSize));
                width = width + multiplicationSignSize.Width + valueBaseSize.Width +
                    digitBasetenSize.Width;
                verticalCenter = digitBasetenSize.Height - 6.0;
                heightTop = heightTop + digitBasetenSize.Height - 6.0;
            }
            height = heightTop + heightBottom;
            // General drawing
            tree.Drawing = new Drawing(width, height, 0, heightTop);
            // Add value text
            tree.Drawing.Texts.Add(0.0, verticalCenter, valueString, fontSize);
            if (valueBase != 10)
            {
                // Add value base symbol '#'x on bottom
                tree.Drawing.Texts.Add(
                    valueSize.Width,
                    heightTop,
                    Resources.GetValueBaseSymbol(Base.XToString(valueBase)),
                    ShrinkFontTwice(fontSize));
            }
            if (digitBaseten != 0)
            {
                tree.Drawing.Texts.Add(
                    valueSize.Width + valueBaseSymbolSize.Width,
                    verticalCenter + valueBaseSize.Height / 2 - multiplicationSignSize.Height / 2,
                    "×",
                    fontSize);
                tree.Drawing.Texts.Add(
                    valueSize.Width + valueBaseSymbolSize.Width + multiplicationSignSize.Width,
                    verticalCenter,
                    Base.XToString(valueBase),
                    fontSize);
                tree.Drawing.Texts.Add(
                    valueSize.Width + valueBaseSymbolSize.Width + multiplicationSignSize.Width + valueBaseSize.Width,
                    0,
                    Base.XToString(digitBaseten),
                    ShrinkFontTwice(fontSize));
            }
        }

        public static void DrawArguments1(
            Calculator calculator,
            Tree tree,
            FontSize fontSize,
            int startIndex,
            out double width,
            out double height,
            out double verticalCenter,
            out TextSize separatorSize)
        {
            // Separator size
            separatorSize = calculator.MeasureText(";", fontSize);
            // Total size (heightTop = heightBottom = 0)
            width = (separatorSize.Width + 4) * (tree.Count - startIndex - 1);
            double heightTop = 0,
                heightBottom = 0;
            // First draw all arguments and calculate total sizes
            for (int index = startIndex; index < tree.Count; index++)
            {
                calculator.Draw(tree[index], fontSize);
                // Total size
                width = width + tree[index].Drawing.Width;
                if (tree[index].Drawing.VerticalCenter > heightTop)
                {
                    heightTop = tree[index].Drawing.VerticalCenter;
                }
                if (tree[index].Drawing.Height - tree[index].Drawing.VerticalCenter > heightBottom)
                {
                    heightBottom = tree[index].Drawing.Height - tree[index].Drawing.VerticalCenter;
                }
            }
            height = heightTop + heightBottom;
            verticalCenter = heightTop;
        }

        public static void DrawArguments2(
            Tree tree,
            FontSize fontSize,
            int startIndex,
            double x, double y,
            double verticalCenter,
            TextSize separatorSize)
        {
            // Draw first term
            tree[startIndex].Drawing.X = x;
            tree[startIndex].Drawing.Y = y + verticalCenter - tree[startIndex].Drawing.VerticalCenter;
            x += tree[startIndex].Drawing.Width + 2;
            // Draw other terms
            for (int index = startIndex + 1; index < tree.Count; index++)
            {
                // Separator
                tree.Drawing.Texts.Add(
                    x,
                    y + verticalCenter - separatorSize.Height / 2,
                    ";",
                    fontSize);
                x += separatorSize.Width + 2;
                // Next term
                tree[index].Drawing.X = x;
                tree[index].Drawing.Y = y + verticalCenter - tree[index].Drawing.VerticalCenter;
                x += tree[index].Drawing.Width + 2;
            }
        }

        public static void DrawBrackets(Tree tree)
        {
            // Add brackets horisontal and vertical offsets
            for (int index = 0; index < tree.Count; index++)
            {
                tree[index].Drawing.X += 4;
                tree[index].Drawing.Y += 2;
            }
            tree.Drawing.MoveElements(4, 2);
            tree.Drawing.Width += 8;
            tree.Drawing.Height += 4;
            tree.Drawing.VerticalCenter += 2;

            // Draw brackets
            DrawBracketLeft(tree);
            DrawBracketRight(tree);
        }

        #region DrawBracket

        public static void DrawBracketLeft(Tree tree)
        {
            DrawBracketLeft(tree, 1, 0, tree.Drawing.Height);
        }

        public static void DrawBracketRight(Tree tree)
        {
            DrawBracketRight(tree, tree.Drawing.Width - 1, 0, tree.Drawing.Height);
        }

        public static void DrawBracketLeft(Tree tree, double x, double y, double height)
        {
            //     3x1(2 - upper)
            //   1x5(1 - upper)
            //  3x5(0 - upper)
            // 2x10
            // 3x5(0 - lower)
            //  3x5(1 - lower)
            //   1x5(2 - lower)
            //     3x1(3 - lower)
            tree.Drawing.Lines.Add(
                new Drawing.Point(x + 3, y + 0),
                new Drawing.Point(x + 1, y + 1),
                new Drawing.Point(x + 0, y + 3),
                new Drawing.Point(x + 0, y + 5));
            tree.Drawing.Lines.Add(
                new Drawing.Point(x + 0, y + 5),
                new Drawing.Point(x + 0, y + height - 5));
            tree.Drawing.Lines.Add(
                new Drawing.Point(x + 3, y + height - 0),
                new Drawing.Point(x + 1, y + height - 1),
                new Drawing.Point(x + 0, y + height - 3),
                new Drawing.Point(x + 0, y + height - 5));
        }

        public static void DrawBracketRight(Tree tree, double x, double y, double height)
        {
            //     3x1(2 - upper)
            //   1x5(1 - upper)
            //  3x5(0 - upper)
            //  2x10
            //  3x5(0 - lower)
            //   1x5(1 - lower)
            //     3x1(2 - lower)
            tree.Drawing.Lines.Add(
                new Drawing.Point(x - 3, y + 0),
                new Drawing.Point(x - 1, y + 1),
                new Drawing.Point(x - 0, y + 3),
                new Drawing.Point(x - 0, y + 5));
            tree.Drawing.Lines.Add(
                new Drawing.Point(x - 0, y + 5),
                new Drawing.Point(x - 0, y + height - 5));
            tree.Drawing.Lines.Add(
                new Drawing.Point(x - 3, y + height - 0),
                new Drawing.Point(x - 1, y + height - 1),
                new Drawing.Point(x - 0, y + height - 3),
                new Drawing.Point(x - 0, y + height - 5));
        }

        #endregion

        public static void DrawTree(
            Tree tree,
            MeasureTextMethod measureText)
        {
            // Vertical shift
            double verticalShift = tree.Count * 10 + 10;
            // Prepare all child trees
            for (int index = 0; index < tree.Count; index++)
            {
                DrawTree(tree[index], measureText);
            }
            // Size of the term name (big font -> medium font)
            TextSize termNameSize = measureText(tree.Term.ToTermString(), FontSize.Medium);
            // Total size
            double width = 0.0, heightBottom = 0.0;
            for (int index = 0; index < tree.Count; index++)
            {
                width += tree[index].Drawing.Width + 10;
                if (tree[index].Drawing.Height > heightBottom)
                {
                    heightBottom = tree[index].Drawing.Height;
                }
            }
            if (width < termNameSize.Width)
            {
                width = termNameSize.Width;
            }
            heightBottom += termNameSize.Height + verticalShift;
            if (tree.Count == 0)
            {
                heightBottom = termNameSize.Height;
            }
            // Total size
            tree.Drawing = new Drawing(width, heightBottom, 0.0, 0.0);
            // Add element to drawing
            tree.Drawing.Texts.Add(
                width / 2 - termNameSize.Width / 2,
                0.0,
                tree.Term.ToTermString(),
                FontSize.Medium);
            // Draw and place all child drawings
            double horisontalShift = 0.0;
            for (int index = 0; index < tree.Count; index++)
            {
                // Line from parent tree to child tree
                tree.Drawing.Lines.Add(
                    width / 2, termNameSize.Height,
                    horisontalShift + tree[index].Drawing.Width / 2 + 5, termNameSize.Height + verticalShift);
                // Place child
                tree[index].Drawing.X = horisontalShift + 5;
                tree[index].Drawing.Y = termNameSize.Height + verticalShift;
                horisontalShift += tree[index].Drawing.Width + 10;
            }
        }

        public static void CleanDrawings(Tree tree)
        {
            tree.Drawing = null;
            for (int index = 0; index < tree.Count; index++)
            {
                CleanDrawings(tree[index]);
            }
        }

        #endregion
    }
}
