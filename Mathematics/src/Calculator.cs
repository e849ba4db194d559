/*
 * Parses formula text into expression trees, evaluates them, lays them out for display, writes
 * them back as text and maps a pointer position to a text index, all against one registry of
 * operations and functions looked up by name. Text goes through CreateTerms into a flat token row.
 * CreateCalculationTree then folds brackets, function arguments, implicit multiplication and
 * operator priorities into one node, while CreateDrawingTree only groups brace markup into rows
 * for Draw. Calculate and CalculateSimplified hand each node to its registered object, and
 * CreateTermStringRecursive serializes it per output format using the digit and base settings.
 * Parsing, calculation and drawing all report into one error list that only the two tree-building
 * entry points clear; Draw needs MeasureText set and its cursor state reset by the public overload
 * before it recurses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mathematics
{
    /// <summary>
    /// Holds the operation and function registries, the output settings and the error list that
    /// every parse, calculation, drawing and serialization shares. Each registered operation and
    /// function receives this instance in its constructor, so they can call back into Calculate,
    /// Draw and the settings.
    /// </summary>
    public class Calculator
    {
        /// <summary>
        /// Lookup of operators by their one-character name; the code checks the indexer result
        /// against null, and CreateTerms turns a character into an Operation token exactly when
        /// this lookup finds it. Several layout and bracket routines index it without a null check,
        /// relying on that rule.
        /// </summary>
        private OperationCollection _operations;
        /// <summary>
        /// Lookup of named functions and constants. A name that is not registered comes back null
        /// and is then handled as a free variable: Calculate keeps it as a bare node, and
        /// CreateCalculationTree warns if it is given arguments.
        /// </summary>
        private FunctionCollection _functions;
        /// <summary>
        /// Collects syntax and math errors and warnings. Only CreateCalculationTree and
        /// CreateDrawingTree clear it, so errors added by CalculateSimplified or Calculate pile up
        /// on top of the parse errors of the same input.
        /// </summary>
        private ErrorCollection _errors;

        private bool _calculateVariables;
        private AngleMeasure _angleMeasure;
        /// <summary>
        /// Digit count set by the caller; CalculateSimplified copies it into
        /// _outputDigitsCalculation at the start of each call, and the constructor sets it to 12.
        /// </summary>
        private int _outputDigits;
        private int _outputDigits2;
        /// <summary>
        /// The digit count CreateTermStringRecursive passes to Base.DoubleToBase for every value,
        /// so text produced after CalculateSimplified uses _outputDigits unless something changes
        /// this in between.
        /// </summary>
        private int _outputDigitsCalculation;
        /// <summary>
        /// Base for non-Mathematica serialization of values. When it is not 10, the value text gets
        /// a "#base" suffix, the same digits#base form that CreateTerms parses back.
        /// </summary>
        private int _outputValueBase;
        /// <summary>
        /// Recomputed by each CreateCalculationTree: reset to false, then set when any function
        /// token in the input names a registered function reporting NeedNewThread.
        /// </summary>
        private bool _useNewThread;
        /// <summary>
        /// Reset to false at the start of each CalculateSimplified call; this class only stores it,
        /// and the shown code never reads it.
        /// </summary>
        private bool _cancelCalculation;
        /// <summary>
        /// Text measuring delegate; the row layout in Draw calls it at once to get the height of
        /// one line, so it must be set before any drawing.
        /// </summary>
        private MeasureTextMethod _measureText;

        /// <summary>
        /// The same collection instance for the life of the calculator; its contents are replaced
        /// by each parse, so read it after the call whose errors are wanted.
        /// </summary>
        public ErrorCollection Errors
        {
            get { return _errors; }
        }

        internal OperationCollection Operations
        {
            get { return _operations; }
        }

        internal FunctionCollection Functions
        {
            get { return _functions; }
        }

        public bool CalculateVariables
        {
            get { return _calculateVariables; }
            set { _calculateVariables = value; }
        }

        public AngleMeasure AngleMeasure
        {
            get { return _angleMeasure; }
            set { _angleMeasure = value; }
        }

        public int OutputDigits
        {
            get { return _outputDigits; }
            set { _outputDigits = value; }
        }

        public int OutputDigits2
        {
            get { return _outputDigits2; }
            set { _outputDigits2 = value; }
        }

        public int OutputDigitsCalculation
        {
            get { return _outputDigitsCalculation; }
            set { _outputDigitsCalculation = value; }
        }

        public int OutputValueBase
        {
            get { return _outputValueBase; }
            set { _outputValueBase = value; }
        }

        /// <summary>
        /// Meaningful only after CreateCalculationTree, which overwrites it; a value set earlier
        /// does not survive the next parse.
        /// </summary>
        public bool UseNewThread
        {
            get { return _useNewThread; }
            set { _useNewThread = value; }
        }

        /// <summary>
        /// Setting this before CalculateSimplified has no effect on that call, which clears the
        /// flag first.
        /// </summary>
        public bool CancelCalculation
        {
            get { return _cancelCalculation; }
            set { _cancelCalculation = value; }
        }

        public MeasureTextMethod MeasureText
        {
            get { return _measureText; }
            set { _measureText = value; }
        }



        /// <summary>
        /// Registers nine operations and the built-in functions, then sets the defaults: variables
        /// calculated, 12 output digits, 7 for the second setting, base 10. CalculateSimplified
        /// looks up a function under the name "s", so one of the functions registered here must
        /// answer to that name.
        /// </summary>
        public Calculator()
        {
            _operations = new OperationCollection();
            _operations.Add(new Operations.Addition(this));
            _operations.Add(new Operations.Subtraction(this));
            _operations.Add(new Operations.Multiplication(this));
            _operations.Add(new Operations.Division(this));
            _operations.Add(new Operations.Power(this));
            _operations.Add(new Operations.Root(this));
            _operations.Add(new Operations.Factorial(this));
            _operations.Add(new Operations.Degree(this));
            _operations.Add(new Operations.Percent(this));

            _functions = new FunctionCollection();
            _functions.Add(new Functions.Logarithm(this));
            _functions.Add(new Functions.LogarithmNatural(this));
            // Constants are registered as value-holding function entries. Both "π" and "pi" map to
            // Math.PI, so either spelling parses, and Mathematica output writes both as \[Pi].
            _functions.Add(new Functions.Variable(this, "e", Math.E));
            _functions.Add(new Functions.Variable(this, "π", Math.PI));
            _functions.Add(new Functions.Variable(this, "pi", Math.PI));
            _functions.Add(new Functions.Trigonometric(this, "sin"));
            _functions.Add(new Functions.Trigonometric(this, "cos"));
            _functions.Add(new Functions.Trigonometric(this, "tan"));
            _functions.Add(new Functions.Trigonometric(this, "cot"));
            _functions.Add(new Functions.Trigonometric(this, "sec"));
            _functions.Add(new Functions.Trigonometric(this, "csc"));
            _functions.Add(new Functions.InverseTrigonometric(this, "asin"));
            _functions.Add(new Functions.InverseTrigonometric(this, "acos"));
            _functions.Add(new Functions.InverseTrigonometric(this, "atan"));
            _functions.Add(new Functions.InverseTrigonometric(this, "acot"));
            _functions.Add(new Functions.InverseTrigonometric(this, "asec"));
            _functions.Add(new Functions.InverseTrigonometric(this, "acsc"));
            _functions.Add(new Functions.AbsoluteValue(this));
            _functions.Add(new Functions.GreatestCommonDivisor(this));
            _functions.Add(new Functions.LeastCommonMultiple(this));
            _functions.Add(new Functions.FactorizationInteger(this));
            _functions.Add(new Functions.Differential(this));
            _functions.Add(new Functions.IntegralDefinite(this));
            _functions.Add(new Functions.IntegralDefiniteSimpson(this));
            _functions.Add(new Functions.IntegralDefiniteAnalytic(this));
            _functions.Add(new Functions.BodyMassIndex(this));
            _functions.Add(new Functions.Simplification(this));

            _errors = new ErrorCollection();

            _calculateVariables = true;
            _outputDigits = 12;
            _outputDigits2 = 7;
            // Starts equal to the 12 digits above; CalculateSimplified copies it again on each
            // call.
            _outputDigitsCalculation = _outputDigits;
            _outputValueBase = 10;
        }

        /// <summary>
        /// Wraps the whole tree as the only argument of a new function node named "s" at position 0
        /// and lets that function evaluate it. The result is then scanned for infinite or NaN
        /// values, and an error is recorded for each one. The tree is returned even when errors
        /// were added, so callers must check Errors. The digit setting and the cancel flag are
        /// reset before evaluation so that each run starts from the caller's settings.
        /// </summary>
        public Tree CalculateSimplified(Tree tree)
        {
            _outputDigitsCalculation = _outputDigits;
            _cancelCalculation = false;
            Tree t = new Tree(TermType.Function, "s", 0);
            t.Add(tree);
            Function s = _functions["s"];
            tree = s.Calculate(t);
            // Runs after evaluation so that every node of the final tree is checked, including
            // nested ones that CheckValue never saw.
            FindInvalidValues(tree);
            return tree;
        }

        /// <summary>
        /// Depth-first walk over every node. It reads Term.Value whatever the node type and adds
        /// one MathError per offending node, so a result with two NaN leaves yields two errors,
        /// each at that node's own name and position.
        /// </summary>
        internal void FindInvalidValues(Tree tree)
        {
            if (double.IsInfinity(tree.Term.Value) || double.IsNaN(tree.Term.Value))
            {
                _errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorInfinityNaN);
            }
            for (int j = 0; j < tree.Count; j++)
            {
                FindInvalidValues(tree[j]);
            }
        }

        /// <summary>
        /// Used on every operation and function result in Calculate. A value result that is
        /// infinite or NaN is replaced by an Error node at the result's position, but the message
        /// carries the name and position of the input node, so it points at the operator or
        /// function that produced it. Any other result passes through unchanged.
        /// </summary>
        private Tree CheckValue(Tree tree, Tree result)
        {
            if (result.Term.Type == TermType.Value)
            {
                if (double.IsInfinity(result.Term.Value) || double.IsNaN(result.Term.Value))
                {
                    _errors.Add(ErrorType.MathError, tree.Term.Name, tree.Term.Position, Resources.ErrorInfinityNaNResult);
                    return new Tree(TermType.Error, result.Term.Position);
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates one node by its type. Nodes with simplification disabled are returned as the
        /// same instance, untouched. Values are rebuilt from value and position only. Registered
        /// operations and functions compute the node themselves, with their children, and the
        /// result goes through CheckValue. Error nodes pass through.
        /// </summary>
        public Tree Calculate(Tree tree)
        {
            if (!tree.Term.SimplificationEnabled)
            {
                return tree;
            }
            else if (tree.Term.Type == TermType.Value)
            {
                return new Tree(tree.Term.Value, tree.Term.Position);
            }
            else if (tree.Term.Type == TermType.Operation)
            {
                // When the operator name is not registered, control leaves this branch without
                // returning and reaches the final Error return at the end of the method.
                Operation operation = _operations[tree.Term.Name];
                if (operation != null)
                {
                    return CheckValue(tree, operation.Calculate(tree));
                }
            }
            else if (tree.Term.Type == TermType.Function)
            {
                Function function = _functions[tree.Term.Name];
                if (function == null)
                {
                    // An unregistered function name is treated as a variable: a new childless node
                    // with the same name and position is returned, so any arguments it had are not
                    // carried over.
                    return new Tree(TermType.Function, tree.Term.Name, tree.Term.Position);
                }
                else
                {
                    return CheckValue(tree, function.Calculate(tree));
                }
            }
            else if (tree.Term.Type == TermType.None && tree.Count == 0)
            {
                // Only an empty group is kept; a None node with children is not matched here and
                // falls through to the Error result below.
                return new Tree(TermType.None, tree.Term.Name, tree.Term.Position);
            }
            else if (tree.Term.Type == TermType.Error)
            {
                return tree;
            }
            else
            {
                // Any other kind of node, such as brackets, separators, placeholders or a
                // non-empty group, becomes an Error node carrying its name and position.
                return new Tree(TermType.Error, tree.Term.Name, tree.Term.Position);
            }
            return new Tree(TermType.Error, tree.Term.Name, tree.Term.Position);
        }

        /// <summary>
        /// The caret's text index for the current layout pass; only the public Draw overload sets
        /// it, and the bracket tracking compares token positions against it.
        /// </summary>
        internal int CursorIndex { get; private set; }

        /// <summary>
        /// Reset to false before each drawing pass; the shown code only resets it.
        /// </summary>
        internal bool CursorDrawed { get; set; }

        /// <summary>
        /// Text position of the left end of the tightest bracket pair around the caret; -1 means
        /// none found yet. Together with CursorRightBracket it can only narrow during a pass,
        /// because each update requires the new position to lie inside the current bounds.
        /// </summary>
        public int CursorLeftBracket { get; private set; }

        /// <summary>
        /// Right end of that pair; int.MaxValue means none found yet. Row-level unmatched brackets
        /// may set it to the last token's position.
        /// </summary>
        public int CursorRightBracket { get; private set; }

        /// <summary>
        /// Entry point for layout. It resets the bracket bounds to -1 and int.MaxValue before
        /// recursing; without the reset, the previous pass's narrower bounds would stop the new
        /// pass from ever updating them.
        /// </summary>
        public void Draw(Tree tree, FontSize fontSize, int cursorIndex)
        {
            CursorLeftBracket = -1;
            CursorRightBracket = int.MaxValue;
            CursorDrawed = false;
            CursorIndex = cursorIndex;
            Draw(tree, fontSize);
        }

        /// <summary>
        /// Lays out a drawing tree from CreateDrawingTree. A None node is a horizontal row: a first
        /// pass draws and measures each child and sums widths and gaps; a second fixes nodes whose
        /// size depends on what precedes them and sizes right brackets; a third sizes left
        /// brackets; a last one places the children. Any other node is drawn by its registered
        /// object or by DrawHelper.
        /// </summary>
        internal void Draw(Tree tree, FontSize fontSize)
        {
            if (tree.Term.Type == TermType.None)
            {
                // Row extents are tracked as the greatest ascent (VerticalCenter) and the greatest
                // descent (Height minus VerticalCenter) over the children, so items of different
                // heights line up on a shared center line.
                double drawingWidth = 0;
                double drawingVerticalCenter = 0;
                double drawingHeightUnderCenter = 0;
                // The height of an empty string at this font size is the row's unit: the smallest
                // height of a bracket and the reference height for nodes that borrow a preceding
                // term's height.
                double singleLetterHeight = MeasureText("", fontSize).Height;
                for (int i = 0; i < tree.Count; i++)
                {
                    // A child whose first child is a row is a structured node built by
                    // CreateDrawingTree from brace markup, such as a fraction or a superscript; it
                    // draws its own rows. Structured nodes with unregistered names fall back to
                    // plain input text.
                    if (tree[i].Count > 0 && tree[i][0].Term.Type == TermType.None)
                    {
                        if (tree[i].Term.Type == TermType.Operation)
                        {
                            Operation operation = _operations[tree[i].Term.Name];
                            if (operation != null)
                            {
                                operation.Draw(tree[i], fontSize);
                            }
                            else
                            {
                                DrawHelper.DrawInputTerm(this, tree[i], fontSize);
                            }
                        }
                        else if (tree[i].Term.Type == TermType.Function)
                        {
                            Function function = _functions[tree[i].Term.Name];
                            if (function != null)
                            {
                                function.Draw(tree[i], fontSize);
                            }
                            else
                            {
                                DrawHelper.DrawInputTerm(this, tree[i], fontSize);
                            }
                        }
                    }
                    else if (tree[i].Term.Type == TermType.Bracket1Left || tree[i].Term.Type == TermType.Bracket1Right)
                    {
                        // Brackets get a provisional size, 4 wide and one unit high with the
                        // center at half height; the second and third passes resize them once the
                        // height of their contents is known.
                        tree[i].Drawing = new Drawing(4, singleLetterHeight, 0, singleLetterHeight / 2, fontSize);
                    }
                    else
                    {
                        DrawHelper.DrawInputTerm(this, tree[i], fontSize);
                    }
                    // Gap rule between neighbors: none after a left bracket or before a right
                    // bracket; 2 before a registered operator that takes only a left argument;
                    // otherwise 4, except next to hidden placeholders, before a two-row "^" node
                    // (directly, or after a hidden placeholder when the current token is not "/"),
                    // and after a four-child "id" node. The placement pass repeats this rule
                    // exactly; if the two differ, children no longer fit the row width.
                    if (i + 1 < tree.Count &&
                        tree[i].Term.Type != TermType.Bracket1Left && tree[i + 1].Term.Type != TermType.Bracket1Right)
                    {
                        // Indexed without a null check: an Operation token in a row always names a
                        // registered operator, since CreateTerms creates one only for a registered
                        // name.
                        if (tree[i + 1].Term.Type == TermType.Operation && _operations[tree[i + 1].Term.Name].Type == OperationType.OneSidedLeftAssociative)
                        {
                            drawingWidth += 2;
                        }
                        else if (tree[i].Term.Type != TermType.PlaceholderHidden &&
                            (i + 2 != tree.Count || tree[i + 1].Term.Type != TermType.PlaceholderHidden) &&
                            (Base.XEquals(tree[i].Term.Name, "/") || tree[i + 1].Term.Type != TermType.PlaceholderHidden || i + 2 >= tree.Count || !Base.XEquals(tree[i + 2].Term.Name, "^") || tree[i + 2].Count != 2) &&
                            (!Base.XEquals(tree[i + 1].Term.Name, "^") || tree[i + 1].Count != 2) &&
                            (!Base.XEquals(tree[i].Term.Name, "id") || tree[i].Count != 4))
                        {
                            drawingWidth += 4;
                        }
                    }
                    drawingWidth += tree[i].Drawing.Width;
                    if (tree[i].Drawing.VerticalCenter > drawingVerticalCenter)
                    {
                        drawingVerticalCenter = tree[i].Drawing.VerticalCenter;
                    }
                    if (tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter > drawingHeightUnderCenter)
                    {
                        drawingHeightUnderCenter = tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter;
                    }
                }
                // Second pass. It needs the first pass's sizes, because both adjustments below
                // read the drawings of neighboring tokens.
                for (int i = 0; i < tree.Count; i++)
                {
                    // A two-child node whose first row holds only the free-argument placeholder
                    // "_" applies to the term before it, as markup like base{<_>^[exp]} produces.
                    // Its height is stretched so the part above one unit sits over that term: for
                    // node height 30 and a unit of 20, topDiff is 10; a preceding term 40 high
                    // with center 25 gives the node height 50 and center 35.
                    if (tree[i].Count == 2 && tree[i][0].Term.Type == TermType.None &&
                        tree[i][0].Count == 1 && tree[i][0][0].Term.Type == TermType.PlaceholderFreeArgument &&
                        i - 1 >= 0)
                    {
                        int idx = i - 1;
                        // One hidden placeholder between the node and its base is skipped; when
                        // that placeholder is the first token there is no base, and nothing is
                        // adjusted.
                        if (tree[idx].Term.Type != TermType.PlaceholderHidden || idx - 1 >= 0)
                        {
                            if (tree[idx].Term.Type == TermType.PlaceholderHidden)
                            {
                                idx--;
                            }
                            // Only a closing bracket, operation, function or value counts as a
                            // base; after any other token the node keeps its own size, but it
                            // still adds to the row extents below.
                            if (tree[idx].Term.Type == TermType.Bracket1Right ||
                                tree[idx].Term.Type == TermType.Operation ||
                                tree[idx].Term.Type == TermType.Function ||
                                tree[idx].Term.Type == TermType.Value)
                            {
                                double topDiff = tree[i].Drawing.Height - singleLetterHeight;
                                tree[i].Drawing.Height = topDiff + tree[idx].Drawing.Height;
                                tree[i].Drawing.VerticalCenter = tree[idx].Drawing.VerticalCenter + topDiff;
                            }
                            if (tree[i].Drawing.VerticalCenter > drawingVerticalCenter)
                            {
                                drawingVerticalCenter = tree[i].Drawing.VerticalCenter;
                            }
                            if (tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter > drawingHeightUnderCenter)
                            {
                                drawingHeightUnderCenter = tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter;
                            }
                        }
                    }
                    else if (tree[i].Term.Type == TermType.Bracket1Right)
                    {
                        // A right bracket's size comes from a backward scan to its matching left
                        // bracket, with left brackets counted +1 and right ones -1, so the match
                        // is the left bracket where the count returns to zero. Everything between
                        // it and the match adds to the maximum ascent and descent, with at least
                        // half a unit each way, except nested right brackets, whose contents are
                        // measured directly. An unmatched bracket scans back to the row start.
                        double bracketHeightTop = singleLetterHeight / 2;
                        double bracketHeightUnder = singleLetterHeight / 2;
                        int bracketCount = 0;
                        Tree treeLeft = null;
                        for (int j = i; j >= 0; j--)
                        {
                            if (tree[j].Term.Type == TermType.Bracket1Left)
                            {
                                bracketCount++;
                            }
                            if (tree[j].Term.Type == TermType.Bracket1Right)
                            {
                                bracketCount--;
                            }
                            if (tree[j].Term.Type == TermType.Bracket1Left && bracketCount == 0)
                            {
                                treeLeft = tree[j];
                                break;
                            }
                            else if (tree[j].Term.Type != TermType.Bracket1Right)
                            {
                                if (tree[j].Drawing.VerticalCenter > bracketHeightTop)
                                {
                                    bracketHeightTop = tree[j].Drawing.VerticalCenter;
                                }
                                if (tree[j].Drawing.Height - tree[j].Drawing.VerticalCenter > bracketHeightUnder)
                                {
                                    bracketHeightUnder = tree[j].Drawing.Height - tree[j].Drawing.VerticalCenter;
                                }
                            }
                        }
                        // Caret tracking: this right bracket may become the right bound if the
                        // caret is at or before it and it lies inside the current bound. For
                        // "(1+(2))" with the caret at 4, the bracket at 5, whose match is at 3,
                        // sets the right bound to 5; the bracket at 6 then fails the test. An
                        // unmatched right bracket sets both bounds, using the row start as the
                        // left one.
                        if (CursorIndex <=  tree[i].Term.Position && CursorRightBracket > tree[i].Term.Position)
                        {
                            Tree treeFirst = tree[0];
                            if (treeLeft == null && CursorIndex >= treeFirst.Term.Position && CursorLeftBracket < treeFirst.Term.Position)
                            {
                                CursorLeftBracket = treeFirst.Term.Position;
                                CursorRightBracket = tree[i].Term.Position;
                            }
                            else if (treeLeft != null && CursorIndex > treeLeft.Term.Position)
                            {
                                CursorRightBracket = tree[i].Term.Position;
                            }
                        }
                        // Two units of padding above and below the contents: an ascent of 10 and a
                        // descent of 8 give height 22 with the center at 12.
                        tree[i].Drawing.Height = bracketHeightTop + bracketHeightUnder + 4;
                        tree[i].Drawing.VerticalCenter = bracketHeightTop + 2;
                        DrawHelper.DrawBracketRight(tree[i]);
                        DrawHelper.DrawCursor(this, tree[i], fontSize);
                        if (tree[i].Drawing.VerticalCenter > drawingVerticalCenter)
                        {
                            drawingVerticalCenter = tree[i].Drawing.VerticalCenter;
                        }
                        if (tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter > drawingHeightUnderCenter)
                        {
                            drawingHeightUnderCenter = tree[i].Drawing.Height - tree[i].Drawing.VerticalCenter;
                        }
                    }
                }
                // Left brackets are sized only after the second pass, because their forward scan
                // includes the matching right bracket, already enlarged by 4, so a matched pair
                // comes out equal in height. The result is a maximum over children already counted
                // in the row extents, so those need no update here.
                for (int i = 0; i < tree.Count; i++)
                {
                    if (tree[i].Term.Type == TermType.Bracket1Left)
                    {
                        double bracketHeightTop = 0;
                        double bracketHeightUnder = 0;
                        int bracketCount = 0;
                        Tree treeRight = null;
                        for (int j = i; j < tree.Count; j++)
                        {
                            if (tree[j].Term.Type == TermType.Bracket1Left)
                            {
                                bracketCount++;
                            }
                            if (tree[j].Term.Type == TermType.Bracket1Right)
                            {
                                bracketCount--;
                            }
                            if (tree[j].Drawing.VerticalCenter > bracketHeightTop)
                            {
                                bracketHeightTop = tree[j].Drawing.VerticalCenter;
                            }
                            if (tree[j].Drawing.Height - tree[j].Drawing.VerticalCenter > bracketHeightUnder)
                            {
                                bracketHeightUnder = tree[j].Drawing.Height - tree[j].Drawing.VerticalCenter;
                            }
                            if (tree[j].Term.Type == TermType.Bracket1Right && bracketCount == 0)
                            {
                                treeRight = tree[j];
                                break;
                            }
                        }
                        // Continues the "(1+(2))" example with the caret at 4: the bracket at 0
                        // passes (4 > 0, -1 < 0) and sets the left bound to 0 since its match at 6
                        // is not before the caret; the bracket at 3 then narrows it to 3, giving
                        // bounds 3 and 5. An unmatched left bracket also sets the right bound, to
                        // the last token's position, if the caret is within that token's text.
                        if (CursorIndex > tree[i].Term.Position && CursorLeftBracket < tree[i].Term.Position)
                        {
                            Tree treeLast = tree[tree.Count - 1];
                            // Value tokens keep their source text in Name, so the length of the
                            // last token is measured from that text; other tokens use their term
                            // string.
                            string treeLastStr = (treeLast.Term.Type == TermType.Value) ? treeLast.Term.Name : treeLast.Term.ToTermString();
                            if (treeRight == null && CursorIndex <= treeLast.Term.Position + treeLastStr.Length && CursorRightBracket > treeLast.Term.Position)
                            {
                                CursorRightBracket = treeLast.Term.Position;
                                CursorLeftBracket = tree[i].Term.Position;
                            }
                            else if (treeRight != null && CursorIndex <= treeRight.Term.Position)
                            {
                                CursorLeftBracket = tree[i].Term.Position;
                            }
                        }
                        tree[i].Drawing.Height = bracketHeightTop + bracketHeightUnder;
                        tree[i].Drawing.VerticalCenter = bracketHeightTop;
                        DrawHelper.DrawBracketLeft(tree[i]);
                        DrawHelper.DrawCursor(this, tree[i], fontSize);
                    }
                }
                // Placement pass: X advances by each width plus the same gaps as the first pass,
                // and Y aligns each child's center with the row's center. A row center of 12 and a
                // child center of 5 give Y 7.
                double dif = 0;
                // The row's height is its greatest ascent plus its greatest descent, and its
                // center is that ascent, so a parent row can align it in the same way.
                tree.Drawing = new Drawing(drawingWidth, drawingVerticalCenter + drawingHeightUnderCenter, 0, drawingVerticalCenter);
                for (int i = 0; i < tree.Count; i++)
                {
                    tree[i].Drawing.X = dif;
                    tree[i].Drawing.Y = drawingVerticalCenter - tree[i].Drawing.VerticalCenter;
                    if (i + 1 < tree.Count &&
                        tree[i].Term.Type != TermType.Bracket1Left && tree[i + 1].Term.Type != TermType.Bracket1Right)
                    {
                        if (tree[i + 1].Term.Type == TermType.Operation && _operations[tree[i + 1].Term.Name].Type == OperationType.OneSidedLeftAssociative)
                        {
                            dif += 2;
                        }
                        else if (tree[i].Term.Type != TermType.PlaceholderHidden &&
                            (i + 2 != tree.Count || tree[i + 1].Term.Type != TermType.PlaceholderHidden) &&
                            (Base.XEquals(tree[i].Term.Name, "/") || tree[i + 1].Term.Type != TermType.PlaceholderHidden || i + 2 >= tree.Count || !Base.XEquals(tree[i + 2].Term.Name, "^") || tree[i + 2].Count != 2) &&
                            (!Base.XEquals(tree[i + 1].Term.Name, "^") || tree[i + 1].Count != 2) &&
                            (!Base.XEquals(tree[i].Term.Name, "id") || tree[i].Count != 4))
                        {
                            dif += 4;
                        }
                    }
                    dif += tree[i].Drawing.Width;
                }
            }
            else if (tree.Term.Type == TermType.Value)
            {
                // Nodes outside a row: values go to DrawHelper, registered operations draw
                // themselves (an unregistered one is not drawn here), unregistered function names
                // are drawn as variables, and anything else as raw input text.
                DrawHelper.DrawValue(this, tree, fontSize);
            }
            else if (tree.Term.Type == TermType.Operation)
            {
                Operation operation = _operations[tree.Term.Name];
                if (operation != null)
                {
                    operation.Draw(tree, fontSize);
                }
            }
            else if (tree.Term.Type == TermType.Function)
            {
                Function function = _functions[tree.Term.Name];
                if (function == null)
                {
                    DrawHelper.DrawFunction(this, tree, fontSize);
                }
                else
                {
                    function.Draw(tree, fontSize);
                }
            }
            else
            {
                DrawHelper.DrawInputTerm(this, tree, fontSize);
            }
        }

        /// <summary>
        /// Mathematica output is wrapped in \!\( and \) around the recursive result; every other
        /// format is returned as built.
        /// </summary>
        public string CreateTermString(Tree tree, OutputType outputType)
        {
            if (outputType == OutputType.Mathematica)
            {
                return "\\!\\(" + CreateTermStringRecursive(tree, outputType) + "\\)";
            }
            else
            {
                return CreateTermStringRecursive(tree, outputType);
            }
        }

        /// <summary>
        /// Serializes one node by type and output format, recursing into children. Operators decide
        /// their brackets through NeedLeftBrackets and NeedRightBrackets, so text in the String
        /// format can be parsed back by CreateCalculationTree. None and Error nodes become the
        /// words "None" and "Error"; any other node type gives null.
        /// </summary>
        private string CreateTermStringRecursive(Tree tree, OutputType outputType)
        {
            if (tree.Term.Type == TermType.Value)
            {
                int exponent;
                if (outputType == OutputType.Mathematica)
                {
                    // Mathematica always gets base-10 digits; a nonzero exponent from DoubleToBase
                    // is appended as a power of ten.
                    string s = Base.DoubleToBase(tree.Term.Value, 10, _outputDigitsCalculation, out exponent);
                    if (exponent != 0)
                    {
                        s += "*\\(10\\)\\^\\(" + exponent + "\\)";
                    }
                    return s;
                }
                else
                {
                    // If DoubleToBase returns mantissa text m with exponent 5 in base 16, String
                    // output reads m#16*16^5 and the 2D formats read m#16*16{<_>^[5]}. For an
                    // output type other than these three, the exponent is not appended.
                    string s = Base.DoubleToBase(tree.Term.Value, _outputValueBase, _outputDigitsCalculation, out exponent);
                    if (_outputValueBase != 10)
                    {
                        s += "#" + _outputValueBase;
                    }
                    if (exponent != 0)
                    {
                        if (outputType == OutputType.String)
                        {
                            s += "*" + _outputValueBase + "^" + exponent;
                        }
                        else if (outputType == OutputType.String2D || outputType == OutputType.String2DWithVariables)
                        {
                            s += "*" + _outputValueBase + "{<_>^[" + exponent + "]}";
                        }
                    }
                    return s;
                }
            }
            else if (tree.Term.Type == TermType.Operation)
            {
                // A one-child operator is either prefix, written name then operand (the operand
                // bracketed per NeedRightBrackets), or postfix, written operand then name. In the
                // 2D formats a postfix operand that is a fraction, power or root is never
                // bracketed, since its markup already groups it.
                if (tree.Count == 1)
                {
                    string left = CreateTermStringRecursive(tree[0], outputType);
                    if (_operations[tree.Term.Name].Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative)
                    {
                        if (NeedRightBrackets(tree))
                        {
                            left = "(" + left + ")";
                        }
                        return tree.Term.Name + left;
                    }
                    else if (_operations[tree.Term.Name].Type == OperationType.OneSidedLeftAssociative)
                    {
                        if ((outputType != OutputType.String2D && outputType != OutputType.String2DWithVariables) ||
                            (!Base.XEquals(tree[0].Term.Name, "/") &&
                            !Base.XEquals(tree[0].Term.Name, "^") && !Base.XEquals(tree[0].Term.Name, "√")))
                        {
                            if (NeedLeftBrackets(tree))
                            {
                                left = "(" + left + ")";
                            }
                        }
                        return left + tree.Term.Name;
                    }
                }
                else
                {
                    // Two-child operators. The 2D formats write fractions as {[a]/[b]}, powers as
                    // base{<_>^[exp]} and roots as {[a]√[b]}, which is the brace markup
                    // CreateDrawingTree groups back into rows; the base of a power is bracketed
                    // only when NeedLeftBrackets asks and it is not itself a fraction or root.
                    string left = CreateTermStringRecursive(tree[0], outputType);
                    string right = CreateTermStringRecursive(tree[1], outputType);
                    if (outputType == OutputType.String2D || outputType == OutputType.String2DWithVariables)
                    {
                        if (Base.XEquals(tree.Term.Name, "/"))
                        {
                            return "{[" + left + "]/[" + right + "]}";
                        }
                        else if (Base.XEquals(tree.Term.Name, "^"))
                        {
                            if (!Base.XEquals(tree[0].Term.Name, "/") && !Base.XEquals(tree[0].Term.Name, "√") && NeedLeftBrackets(tree))
                            {
                                left = "(" + left + ")";
                            }
                            return left + "{<_>^[" + right + "]}";
                        }
                        else if (Base.XEquals(tree.Term.Name, "√"))
                        {
                            return "{[" + left + "]√[" + right + "]}";
                        }
                    }
                    else if (outputType == OutputType.Mathematica)
                    {
                        if (Base.XEquals(tree.Term.Name, "/"))
                        {
                            return "\\(" + left + "\\)\\/\\(" + right + "\\)";
                        }
                        else if (Base.XEquals(tree.Term.Name, "^"))
                        {
                            // In Mathematica a power whose base is a value, or a function other
                            // than "d", is written without parentheses around the base; any other
                            // base is wrapped in parentheses below.
                            if (tree[0].Term.Type == TermType.Value || (tree[0].Term.Type == TermType.Function && !Base.XEquals(tree[0].Term.Name, "d")))
                            {
                                return "\\(" + left + "\\)\\^\\(" + right + "\\)";
                            }
                        }
                        if (Base.XEquals(tree.Term.Name, "^"))
                        {
                            return "\\((" + left + ")\\)\\^\\(" + right + "\\)";
                        }
                        else if (Base.XEquals(tree.Term.Name, "√"))
                        {
                            return "\\@\\(" + left + "\\)\\%\\(" + right + "\\)";
                        }
                    }
                    // Reached by other operators in every format: each operand is bracketed by the
                    // priority rules and joined with the operator name, e.g. a two-child "-" whose
                    // right child is a two-child "+" of equal priority keeps "(b+c)".
                    if (NeedLeftBrackets(tree))
                    {
                        left = "(" + left + ")";
                    }
                    if (NeedRightBrackets(tree))
                    {
                        right = "(" + right + ")";
                    }
                    if (outputType == OutputType.Mathematica && Base.XEquals(tree.Term.Name, "/"))
                    {
                        return left + "/" + right;
                    }
                    else
                    {
                        return left + tree.Term.Name + right;
                    }
                }
            }
            else if (tree.Term.Type == TermType.Function)
            {
                // Function calls use "(", ")" and ";" as argument separator, matching CreateTerms;
                // Mathematica uses "[", "]" and ",".
                string b1 = "(";
                string b2 = ")";
                string s = ";";
                if (outputType == OutputType.Mathematica)
                {
                    b1 = "[";
                    b2 = "]";
                    s = ",";
                }
                string result = tree.Term.Name;
                // 2D form: each argument in its own [...] and the whole call in braces, so sin
                // with argument x becomes {sin[x]}. String2D applies this only when there are
                // arguments; String2DWithVariables also wraps bare names, so a variable a gives
                // {a} there but a in String2D.
                if (((outputType == OutputType.String2D && tree.Count > 0) || outputType == OutputType.String2DWithVariables))
                {
                    for (int i = 0; i < tree.Count; i++)
                    {
                        result += "[" + CreateTermStringRecursive(tree[i], outputType) + "]";
                    }
                    return "{" + result + "}";
                }                
                else if (outputType == OutputType.Mathematica)
                {
                    // A derivative with two or more arguments becomes a partial-derivative symbol
                    // subscripted with the remaining arguments and applied to the first: d(f;x;y)
                    // gives ∂\_\(x, y\)(f).
                    if (Base.XEquals(result, "d") && tree.Count > 1)
                    {
                        string arg1 = CreateTermStringRecursive(tree[0], outputType);
                        string arg2 = CreateTermStringRecursive(tree[1], outputType);
                        for (int i = 2; i < tree.Count; i++)
                        {
                            arg2 += ", " + CreateTermStringRecursive(tree[i], outputType);
                        }
                        return "∂\\_\\(" + arg2 + "\\)(" + arg1 + ")";
                    }
                    else if (Base.XEquals(result, "log") && tree.Count > 1)
                    {
                        // A two-argument log is written as Log[second,first], putting the second
                        // argument first.
                        string arg1 = CreateTermStringRecursive(tree[0], outputType);
                        string arg2 = CreateTermStringRecursive(tree[1], outputType);
                        return "Log[" + arg2 + s + arg1 + "]";
                    }
                    else if (Base.XEquals(result, "ln"))
                    {
                        result = "Log";
                    }
                    else if (Base.XEquals(result, "asin"))
                    {
                        result = "ArcSin";
                    }
                    else if (Base.XEquals(result, "acos"))
                    {
                        result = "ArcCos";
                    }
                    else if (Base.XEquals(result, "atan"))
                    {
                        result = "ArcTan";
                    }
                    else if (Base.XEquals(result, "acot"))
                    {
                        result = "ArcCot";
                    }
                    else if (Base.XEquals(result, "asec"))
                    {
                        result = "ArcSec";
                    }
                    else if (Base.XEquals(result, "acsc"))
                    {
                        result = "ArcCsc";
                    }
                    else if (Base.XEquals(result, "e"))
                    {
                        result = "\\[ExponentialE]";
                    }
                    else if (Base.XEquals(result, "π"))
                    {
                        result = "\\[Pi]";
                    }
                    else if (Base.XEquals(result, "pi"))
                    {
                        result = "\\[Pi]";
                    }
                    else if (_functions[result] != null && !_functions[result].IsValue)
                    {
                        result = Base.XToString(result[0]).ToUpper() + result.Substring(1);
                    }
                }
                // Names without arguments, such as constants and variables, are returned bare;
                // otherwise the arguments follow in brackets joined by the separator, so sin(x)
                // becomes Sin[x] in Mathematica.
                if (tree.Count == 0)
                {
                    return result;
                }
                result += b1;
                for (int i = 0; i < tree.Count; i++)
                {
                    if (i > 0)
                    {
                        result += s;
                    }
                    result += CreateTermStringRecursive(tree[i], outputType);
                }
                return result + b2;
            }
            else if (tree.Term.Type == TermType.None)
            {
                return "None";
            }
            else if (tree.Term.Type == TermType.Error)
            {
                return "Error";
            }
            return null;
        }

        /// <summary>
        /// Hit-testing on a tree laid out by Draw: returns the allowed caret index whose caret
        /// point lies nearest to (x, y). Only indices in allowedCursorIndices are candidates; when
        /// none is found, 0 is returned. Text is measured with the measureText argument, not the
        /// MeasureText property.
        /// </summary>
        public int GetCursorIndexOnPosition(Tree tree, MeasureTextMethod measureText, FontSize fontSize, double x, double y, HashSet<int> allowedCursorIndices)
        {
            GetCursorIndexOnPositionValues values = new GetCursorIndexOnPositionValues()
            {
                CursorIndex = 0,
                PositionX = x,
                PositionY = y,
                NearestDistance = double.MaxValue,
                AllowedCursorIndices = allowedCursorIndices
            };
            GetCursorIndexOnPositionRecursive(tree, measureText, 0, 0, values);
            return values.CursorIndex;
        }

        /// <summary>
        /// One shared object passed through the recursion, so the best candidate and its distance
        /// survive across all calls.
        /// </summary>
        private class GetCursorIndexOnPositionValues
        {
            public int CursorIndex { get; set; }
            public double PositionX { get; set; }
            public double PositionY { get; set; }
            public double NearestDistance { get; set; }
            public HashSet<int> AllowedCursorIndices { get; set; }
        }

        /// <summary>
        /// Adds each node's X and Y to the running offsets so candidates are in absolute
        /// coordinates. The node must be a row; for a structured child each of its rows is searched
        /// in turn with the child's offset added, and every other child is tested as a single term.
        /// Any node that is not a row throws.
        /// </summary>
        private void GetCursorIndexOnPositionRecursive(Tree tree, MeasureTextMethod measureText, double drawingAbsoluteX, double drawingAbsoluteY, GetCursorIndexOnPositionValues values)
        {
            drawingAbsoluteX += tree.Drawing.X;
            drawingAbsoluteY += tree.Drawing.Y;
            if (tree.Term.Type == TermType.None)
            {
                for (int i = 0; i < tree.Count; i++)
                {
                    if (tree[i].Count > 0 && tree[i][0].Term.Type == TermType.None)
                    {
                        if (tree[i].Term.Type == TermType.Operation)
                        {
                            Operation operation = _operations[tree[i].Term.Name];
                            if (operation != null)
                            {
                                for (int j = 0; j < tree[i].Count; j++)
                                {
                                    GetCursorIndexOnPositionRecursive(
                                        tree[i][j], measureText, drawingAbsoluteX + tree[i].Drawing.X, drawingAbsoluteY + tree[i].Drawing.Y, values);
                                }
                            }
                            else
                            {
                                GetCursorIndexOnPositionOfTerm(tree[i], measureText, drawingAbsoluteX, drawingAbsoluteY, values);
                            }
                        }
                        else if (tree[i].Term.Type == TermType.Function)
                        {
                            Function function = _functions[tree[i].Term.Name];
                            if (function != null)
                            {
                                for (int j = 0; j < tree[i].Count; j++)
                                {
                                    GetCursorIndexOnPositionRecursive(
                                        tree[i][j], measureText, drawingAbsoluteX + tree[i].Drawing.X, drawingAbsoluteY + tree[i].Drawing.Y, values);
                                }
                            }
                            else
                            {
                                GetCursorIndexOnPositionOfTerm(tree[i], measureText, drawingAbsoluteX, drawingAbsoluteY, values);
                            }
                        }
                    }
                    else if (tree[i].Term.Type == TermType.Bracket1Left || tree[i].Term.Type == TermType.Bracket1Right)
                    {
                        GetCursorIndexOnPositionOfTerm(tree[i], measureText, drawingAbsoluteX, drawingAbsoluteY, values);
                    }
                    else
                    {
                        GetCursorIndexOnPositionOfTerm(tree[i], measureText, drawingAbsoluteX, drawingAbsoluteY, values);
                    }
                }
            }
            else
            {
                // A non-row node here means a structured node had a child that is not a row.
                throw new UnexpectedCalculatorException("GetCursorIndexOnPositionRecursive");
            }
        }

        /// <summary>
        /// Candidate caret points for one token, all on its center line. Tokens never drawn have no
        /// font size and give none. A right bracket gives two: its left edge at its own position
        /// and 4 to the right, its drawn width, at position + 1. A free-argument placeholder gives
        /// none.
        /// </summary>
        private static void GetCursorIndexOnPositionOfTerm(
            Tree tree, MeasureTextMethod measureText, double drawingAbsoluteX, double drawingAbsoluteY, GetCursorIndexOnPositionValues values)
        {
            if (tree.Drawing.FontSize == null)
            {
                return;
            }
            drawingAbsoluteX += tree.Drawing.X;
            drawingAbsoluteY += tree.Drawing.Y;
            if (tree.Term.Type == TermType.Bracket1Right)
            {
                GetCursorIndexOnPositionOfTermPart(drawingAbsoluteX, drawingAbsoluteY + tree.Drawing.VerticalCenter, tree.Term.Position, values);
                GetCursorIndexOnPositionOfTermPart(drawingAbsoluteX + 4, drawingAbsoluteY + tree.Drawing.VerticalCenter, tree.Term.Position + 1, values);
            }
            else if (tree.Term.Type == TermType.PlaceholderFreeArgument)
            {
                return;
            }
            else
            {
                // One candidate per character boundary, measured by prefix width: a value "12" at
                // position 5 offers indices 5, 6 and 7 at the widths of "", "1" and "12".
                // Placeholders count as empty text and offer only their position.
                string name = (tree.Term.Type == TermType.Value) ? tree.Term.Name : tree.Term.ToTermString();
                if (tree.Term.Type == TermType.PlaceholderHidden || tree.Term.Type == TermType.Placeholder)
                {
                    name = "";
                }
                for (int i = 0; i <= name.Length; i++)
                {
                    TextSize s = measureText(name.Substring(0, i), (FontSize)tree.Drawing.FontSize);
                    GetCursorIndexOnPositionOfTermPart(
                        drawingAbsoluteX + s.Width, drawingAbsoluteY + tree.Drawing.VerticalCenter, tree.Term.Position + i, values);
                }
            }
        }

        /// <summary>
        /// Keeps a candidate only if it is strictly nearer, so on equal distances the first one
        /// found wins.
        /// </summary>
        private static void GetCursorIndexOnPositionOfTermPart(double cursorX, double cursorY, int cursorIndex, GetCursorIndexOnPositionValues values)
        {
            if (values.AllowedCursorIndices.Contains(cursorIndex))
            {
                double distance = Base.Distance(cursorX, cursorY, values.PositionX, values.PositionY);
                if (distance < values.NearestDistance)
                {
                    values.NearestDistance = distance;
                    values.CursorIndex = cursorIndex;
                }
            }
        }

        /// <summary>
        /// Decides whether a multiplication is implied between two adjacent tokens: 2sin, 2(…),
        /// a(…), (…)2 and (…)(…) all qualify. A value after a function or closing bracket must be
        /// non-negative. A function followed by "(" qualifies only if it is unregistered or takes
        /// no arguments, so sin(x) stays a call while a(b) with a variable a becomes a*(b). Brace
        /// groups qualify only when no free-argument placeholder is involved.
        /// </summary>
        public bool IsInvisibleTimes(Tree left, Tree right, bool containsLeftAFreeArgument, bool containsRightAFreeArgument)
        {
            if (left.Term.Type == TermType.Value)
            {
                if (right.Term.Type == TermType.Function)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket1Left)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket3Left && !containsRightAFreeArgument)
                {
                    return true;
                }
            }
            if (left.Term.Type == TermType.Function)
            {
                if (right.Term.Type == TermType.Value && right.Term.Value >= 0)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket1Left && (_functions[left.Term.Name] == null || _functions[left.Term.Name].ArgumentCount == 0))
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket3Left && !containsRightAFreeArgument)
                {
                    return true;
                }
            }
            if (left.Term.Type == TermType.Bracket1Right)
            {
                if (right.Term.Type == TermType.Value && right.Term.Value >= 0)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Function)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket1Left)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket3Left && !containsRightAFreeArgument)
                {
                    return true;
                }
            }
            if (left.Term.Type == TermType.Bracket3Right)
            {
                if (right.Term.Type == TermType.Value && right.Term.Value >= 0 && !containsLeftAFreeArgument)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Function && !containsLeftAFreeArgument)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket1Left && !containsLeftAFreeArgument)
                {
                    return true;
                }
                if (right.Term.Type == TermType.Bracket3Left && !containsLeftAFreeArgument && !containsRightAFreeArgument)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the left operand of an operator node needs parentheses when written as text.
        /// Non-negative values and functions never do; a negative value does only under an operator
        /// of priority 2 or more. An operator child with higher priority needs none, nor does one
        /// of equal priority unless the parent is TwoSidedRightAssociative. A unary "+" child never
        /// needs them, nor a unary "-" under a priority below 2. Anything else is bracketed. The
        /// node must name a registered operator.
        /// </summary>
        public bool NeedLeftBrackets(Tree tree)
        {
            Tree leftTree = tree[0];
            Operation operation = _operations[tree.Term.Name];
            if (leftTree.Term.Type == TermType.Value)
            {
                if (leftTree.Term.Value >= 0 || (leftTree.Term.Value < 0 && operation.Priority < 2))
                {
                    return false;
                }
            }
            if (leftTree.Term.Type == TermType.Function)
            {
                return false;
            }
            if (leftTree.Term.Type == TermType.Operation)
            {
                Operation operation2 = _operations[leftTree.Term.Name];
                if (operation.Priority < operation2.Priority)
                {
                    return false;
                }
                // For a TwoSidedRightAssociative parent, an equal-priority left child was grouped
                // explicitly in the source, so (a o b) o c must keep its brackets to parse back
                // the same way.
                if (operation.Priority == operation2.Priority && operation.Type != OperationType.TwoSidedRightAssociative)
                {
                    return false;
                }
                if (Base.XEquals(operation2.Name, "+") && leftTree.Count == 1)
                {
                    return false;
                }
                if (Base.XEquals(operation2.Name, "-") && leftTree.Count == 1 && operation.Priority < 2)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same decision for the right operand, which is the only child of a unary node. Values and
        /// functions are never bracketed, negative ones included. An equal-priority child goes
        /// unbracketed only under "+", "*" or a right-associative parent, so a+(b+c) prints as
        /// a+b+c while other parents keep the brackets. A prefix child applied to a value or
        /// function needs none, nor does any prefix child under a unary "+".
        /// </summary>
        public bool NeedRightBrackets(Tree tree)
        {
            Tree rightTree = (tree.Count == 1) ? tree[0] : tree[1];
            Operation operation = _operations[tree.Term.Name];
            if (rightTree.Term.Type == TermType.Value || rightTree.Term.Type == TermType.Function)
            {
                return false;
            }
            else if (rightTree.Term.Type == TermType.Operation)
            {
                Operation operation2 = _operations[rightTree.Term.Name];
                if (operation.Priority < operation2.Priority)
                {
                    return false;
                }
                if (operation.Priority == operation2.Priority)
                {
                    if (Base.XEquals(operation.Name, "+") || Base.XEquals(operation.Name, "*") || operation.Type == OperationType.TwoSidedRightAssociative)
                    {
                        return false;
                    }
                }
                if (operation2.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative && rightTree.Count == 1)
                {
                    if (rightTree[0].Term.Type == TermType.Value || rightTree[0].Term.Type == TermType.Function ||
                        (operation.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative && tree.Count == 1 && Base.XEquals(operation.Name, "+")))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a calculation tree from text. It clears errors and the thread flag, tokenizes,
        /// merges each "]" directly followed by "[" into one Separator2 token, inserts implied
        /// multiplications, then folds the row in place. If more than one node remains and nothing
        /// was reported yet, an error is added. The single node is returned only when exactly one
        /// remains and there are no errors; otherwise the caller gets the whole row.
        /// </summary>
        public Tree CreateCalculationTree(string s)
        {
            _errors.Clear();
            _useNewThread = false;
            Tree tree = CreateTerms(s);
            for (int i = 0; i < tree.Count - 1; i++)
            {
                if (tree[i].Term.Type == TermType.Bracket2Right && tree[i + 1].Term.Type == TermType.Bracket2Left)
                {
                    Tree term = tree[i];
                    tree.RemoveAt(i);
                    tree.RemoveAt(i);
                    // The merged separator takes the position of the "]", so [a][b] becomes [a
                    // Separator2 b] and the recursive builder sees one group split by a separator.
                    tree.Insert(i, new Tree(TermType.Separator2, term.Term.Position));
                    i--;
                }
            }
            // Implicit multiplication: inserts "*" wherever IsInvisibleTimes allows it, for
            // example 2sin(x) or (a)(b). The inserted token takes the text position of the term on
            // its right. The i++ skips over the inserted operator.
            for (int i = 0; i < tree.Count - 1; i++)
            {
                // The placeholder checks keep brace markup from taking an implied "*": for
                // x{<_>^[2]} the tokens are x, {, <, _, …, so for the pair x and "{" the token
                // three to the right is "_" and no multiplication is inserted.
                bool containsLeftAFreeArgument = (i - 2 >= 0) && tree[i - 2].Term.Type == TermType.PlaceholderFreeArgument;
                bool containsRightAFreeArgument = (i + 3 < tree.Count) && tree[i + 3].Term.Type == TermType.PlaceholderFreeArgument;
                if (IsInvisibleTimes(tree[i], tree[i + 1], containsLeftAFreeArgument, containsRightAFreeArgument))
                {
                    tree.Insert(i + 1, new Tree(TermType.Operation, "*", tree[i + 1].Term.Position));
                    i++;
                }
            }
            // The row passes itself as parent bracket with isParentAFunctionBracket false, so at
            // top level every right bracket lacks an opener and every non-Separator2 separator is
            // reported.
            CreateCalculationTree(tree, 0, tree, false);
            if (tree.Count > 1 && !_errors.HasErrors)
            {
                _errors.Add(ErrorType.SyntaxError, "", tree.Term.Position, Resources.ErrorExpressionIncompletelySummarized);
            }
            if (tree.Count == 1 && !_errors.HasErrors)
            {
                return tree[0];
            }
            return tree;
        }

        /// <summary>
        /// Builds a tree for display only: no implied multiplication and no operator folding. Brace
        /// groups become child rows, and brackets stay as tokens for Draw to size. Errors are
        /// cleared first, so only tokenizing errors of this text remain.
        /// </summary>
        public Tree CreateDrawingTree(string s)
        {
            _errors.Clear();
            Tree tree = CreateTerms(s);
            CreateDrawingTree(tree, 0);
            return tree;
        }

        /// <summary>
        /// Tokenizes text into a flat row under a None node. Each token records pos, a text index
        /// that advances for every character except '¤' and '□', so placeholders share the index of
        /// the next character: in "a¤+" the tokens are a at 0, a hidden placeholder at 1 and + at
        /// 1. The tests run in order, so a character naming a registered operator becomes an
        /// operator even if it would also fit in a name or number.
        /// </summary>
        private Tree CreateTerms(string s)
        {
            Tree tree = new Tree(TermType.None, 0);
            int pos = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (Base.XEquals(s[i], '¤'))
                {
                    tree.Add(new Tree(TermType.PlaceholderHidden, pos));
                }
                else if (Base.XEquals(s[i], '□'))
                {
                    tree.Add(new Tree(TermType.Placeholder, pos));
                }
                else if (Base.XEquals(s[i], '_'))
                {
                    tree.Add(new Tree(TermType.PlaceholderFreeArgument, pos));
                }
                else if (Base.XEquals(s[i], '('))
                {
                    tree.Add(new Tree(TermType.Bracket1Left, pos));
                }
                else if (Base.XEquals(s[i], ')'))
                {
                    tree.Add(new Tree(TermType.Bracket1Right, pos));
                }
                else if (Base.XEquals(s[i], '[') || Base.XEquals(s[i], '<'))
                {
                    tree.Add(new Tree(TermType.Bracket2Left, pos));
                }
                else if (Base.XEquals(s[i], ']') || Base.XEquals(s[i], '>'))
                {
                    tree.Add(new Tree(TermType.Bracket2Right, pos));
                }
                else if (Base.XEquals(s[i], '{'))
                {
                    tree.Add(new Tree(TermType.Bracket3Left, pos));
                }
                else if (Base.XEquals(s[i], '}'))
                {
                    tree.Add(new Tree(TermType.Bracket3Right, pos));
                }
                else if (Base.XEquals(s[i], ';'))
                {
                    tree.Add(new Tree(TermType.Separator1, pos));
                }
                else if (_operations[Base.XToString(s[i])] != null)
                {
                    tree.Add(new Tree(TermType.Operation, Base.XToString(s[i]), pos));
                }
                else if (Resources.IsFunctionChar(s[i]))
                {
                    // Runs of function characters form one name token, and runs of value
                    // characters form one number, advancing both i and pos to keep them in step.
                    int termPos = pos;
                    string termString = s[i].ToString();
                    while (i + 1 < s.Length && Resources.IsFunctionChar(s[i + 1]))
                    {
                        i++;
                        pos++;
                        termString += s[i];
                    }
                    tree.Add(new Tree(TermType.Function, termString, termPos));
                }
                else if (Resources.IsValueChar(s[i]))
                {
                    int termPos = pos;
                    string termString = s[i].ToString();
                    while (i + 1 < s.Length && Resources.IsValueChar(s[i + 1]))
                    {
                        i++;
                        pos++;
                        termString += s[i];
                    }
                    // Number text splits at '#' into digits and base. With several '.' only the
                    // first stays and a warning is added: "1.2.3" is read as "1.23". Without '#'
                    // it parses in base 10 with the resources culture; with '#', as in "FF#16",
                    // the base is parsed and DoubleFromBase converts the digits.
                    string termStringOriginal = termString;
                    string[] termSplitted = termString.Split(new char[] { '#' });
                    string[] termSplitted2 = termSplitted[0].Split(new char[] { '.' }, 2);
                    if (termSplitted2.Length > 1 && Base.XContains(termSplitted2[1], "."))
                    {
                        _errors.Add(ErrorType.SyntaxWarning, termSplitted[0], termPos, Resources.ErrorDecimalSeparator);
                        termSplitted2[1] = termSplitted2[1].Replace(".", "");
                    }
                    double number;
                    bool error = false;
                    if (termSplitted.Length == 1)
                    {
                        error = !double.TryParse(string.Join(".", termSplitted2), System.Globalization.NumberStyles.Number, Resources.CultureInfo, out number);
                    }
                    else
                    {
                        // A non-numeric or empty suffix is an invalid digit. A third "#"
                        // part is ignored.
                        int valueBase;
                        error = !int.TryParse(termSplitted[1], out valueBase);
                        number = error ? 0 : Base.DoubleFromBase(string.Join(".", termSplitted2), valueBase, out error);
                    }
                    // A failed parse leaves number as 0, but the token is still added, so the tree
                    // keeps its shape and the error carries the text before '#'.
                    if (error)
                    {
                        _errors.Add(ErrorType.SyntaxError, termSplitted[0], termPos, Resources.ErrorDigit);
                    }
                    Tree treeValue = new Tree(number, termPos);
                    // The name keeps the source text, including any '#' suffix and removed dots,
                    // so layout and caret positions measure exactly what was typed.
                    treeValue.Term.Name = termStringOriginal;
                    tree.Add(treeValue);
                }
                else if (!Base.XEquals(s[i], ' ') && !Base.XEquals(s[i], '\t') && !Base.XEquals(s[i], '\r') && !Base.XEquals(s[i], '\n'))
                {
                    _errors.Add(ErrorType.SyntaxError, Base.XToString(s[i]), pos, Resources.ErrorInvalidCharacter);
                }
                if (!Base.XEquals(s[i], '¤') && !Base.XEquals(s[i], '□'))
                {
                    pos++;
                }
            }
            return tree;
        }

        /// <summary>
        /// Folds tokens from begin onward in place until a closer or separator ends this level; end
        /// marks the exclusive end of the span. First a scan builds function calls and bracket
        /// groups by recursion and drops stray closers and separators. Next, functions whose last
        /// argument is "_" take the following variable. Then priority-3 postfix operators and
        /// free-left-argument nodes are folded until stable. Last, priorities 3 down to 0 are
        /// folded, right-to-left and then left-to-right.
        /// </summary>
        private void CreateCalculationTree(Tree tree, int begin, Tree parentBracket, bool isParentAFunctionBracket)
        {
            int end = tree.Count;
            for (int i = begin; i < tree.Count; i++)
            {
                if (tree[i].Term.Type == TermType.Function)
                {
                    if (tree[i].Count > 0)
                    {
                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.ToTermString(), tree[i].Term.Position, "1 XXXXXXXXXXXXXXXXXXXXXXX");
                    }
                    Function function = _functions[tree[i].Term.Name];
                    // Any function needing a separate thread, even nested in an argument, sets the
                    // flag for the whole input.
                    if (function != null && function.NeedNewThread)
                    {
                        _useNewThread = true;
                    }
                    Tree treeNext = (i + 1 < tree.Count) ? tree[i + 1] : null;
                    // With no opening bracket next, a registered function that needs arguments is
                    // reported; variables and constants stand alone as operands.
                    if (i + 1 >= tree.Count || (treeNext.Term.Type != TermType.Bracket1Left && treeNext.Term.Type != TermType.Bracket2Left))
                    {
                        if (function != null && function.ArgumentCount > 0)
                        {
                            _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentExpected1.Replace("#1", Base.XToString(function.ArgumentCount)));
                        }
                    }
                    else
                    {
                        // Removes the opening bracket but keeps it as the parent for the argument
                        // recursion, with isParentAFunctionBracket true so an equal-level
                        // separator ends each argument. Each round builds one argument at i + 1
                        // and checks what follows. End of input or a higher closer gives a
                        // warning. A matching closer ends the list, reported as empty only if the
                        // function needs arguments or a separator came before it. A separator
                        // right away adds an empty None argument; otherwise the built node becomes
                        // the next child.
                        tree.RemoveAt(i + 1);
                        int argumentCount = 0;
                        while (i < tree.Count)
                        {
                            CreateCalculationTree(tree, i + 1, treeNext, true);
                            if (i + 1 >= tree.Count)
                            {
                                _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentEmptyAndBracketRightMissing);
                                break;
                            }
                            if (tree[i + 1].Term.IsBracketRightEqual(treeNext.Term.Type))
                            {
                                if ((function != null && function.ArgumentCount > 0) || argumentCount > 0)
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i + 1].Term.Position, Resources.ErrorArgumentEmpty);
                                }
                                tree.RemoveAt(i + 1);
                                break;
                            }
                            else if (tree[i + 1].Term.IsBracketRightHigher(treeNext.Term.Type) || tree[i + 1].Term.IsSeparatorHigher(treeNext.Term.Type))
                            {
                                _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentEmptyAndBracketRightMissing);
                                break;
                            }
                            else if (tree[i + 1].Term.IsSeparatorEqual(treeNext.Term.Type))
                            {
                                _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i + 1].Term.Position, Resources.ErrorArgumentEmpty);
                                tree[i].Add(new Tree(TermType.None, tree[i].Term.Position));
                            }
                            else
                            {
                                tree[i].Add(tree[i + 1]);
                                tree.RemoveAt(i + 1);
                            }
                            argumentCount++;
                            bool errorFound = false;
                            // Skips to this argument's separator or closer. Extra nodes, left when
                            // an argument did not reduce to one node, are removed. errorFound ends
                            // the outer loop both on a normal closing bracket and on a missing
                            // one, while a separator starts the next argument.
                            while (true)
                            {
                                if (i + 1 >= tree.Count)
                                {
                                    _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorBracketRightMissing);
                                    errorFound = true;
                                    break;
                                }
                                else if (tree[i + 1].Term.IsBracketRightEqual(treeNext.Term.Type))
                                {
                                    tree.RemoveAt(i + 1);
                                    errorFound = true;
                                    break;
                                }
                                else if (tree[i + 1].Term.IsBracketRightHigher(treeNext.Term.Type) || tree[i + 1].Term.IsSeparatorHigher(treeNext.Term.Type))
                                {
                                    _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorBracketRightMissing);
                                    errorFound = true;
                                    break;
                                }
                                else if (tree[i + 1].Term.IsSeparatorEqual(treeNext.Term.Type))
                                {
                                    tree.RemoveAt(i + 1);
                                    break;
                                }
                                else
                                {
                                    tree.RemoveAt(i + 1);
                                }
                            }
                            if (errorFound)
                            {
                                break;
                            }
                        }
                        // Arity check: a variable with arguments is a warning, too few arguments
                        // an error and too many a warning; a function expecting 2 given 3 reports
                        // both counts in the message.
                        if (function == null)
                        {
                            if (argumentCount > 0)
                            {
                                _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorVariableWithArgument);
                            }
                        }
                        else if (argumentCount < function.ArgumentCount)
                        {
                            _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentExpected2.Replace("#1", Base.XToString(function.ArgumentCount)).Replace("#2", Base.XToString(argumentCount)));
                        }
                        else if (argumentCount > function.ArgumentCount)
                        {
                            _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentExpected2.Replace("#1", Base.XToString(function.ArgumentCount)).Replace("#2", Base.XToString(argumentCount)));
                        }
                    }
                    // The token list shrank, so the span end is recomputed from the list.
                    end = tree.Count;
                }
                // Bracket group: the opener is removed and the contents are built in place at i.
                // On the first step, a closer at i means the group was empty and i is decreased so
                // the slot is scanned again; otherwise the built node at i is kept and the scan
                // moves on. Remaining nodes before the closer are removed, with only the first
                // reported when no error exists yet. The matching closer is removed, so "(1+2)"
                // leaves only the "+" node.
                if (tree[i].Term.IsBracketLeft)
                {
                    Tree treeLeft = tree[i];
                    tree.RemoveAt(i);
                    CreateCalculationTree(tree, i, treeLeft, false);
                    bool emptyExpression = true;
                    int j = i;
                    while (true)
                    {
                        if (j >= tree.Count || tree[j].Term.IsBracketRightHigher(treeLeft.Term.Type) || tree[j].Term.IsSeparatorHigher(treeLeft.Term.Type))
                        {
                            if (emptyExpression)
                            {
                                _errors.Add(ErrorType.SyntaxWarning, treeLeft.Term.ToTermString(), treeLeft.Term.Position, Resources.ErrorExpressionEmptyAndBracketRightMissing);
                                i--;
                                break;
                            }
                            _errors.Add(ErrorType.SyntaxWarning, treeLeft.Term.ToTermString(), treeLeft.Term.Position, Resources.ErrorBracketRightMissing);
                            break;
                        }
                        else if (tree[j].Term.IsBracketRightEqual(treeLeft.Term.Type))
                        {
                            tree.RemoveAt(j);
                            if (emptyExpression)
                            {
                                i--;
                                _errors.Add(ErrorType.SyntaxWarning, treeLeft.Term.ToTermString(), treeLeft.Term.Position, Resources.ErrorExpressionEmpty);
                            }
                            break;
                        }
                        else
                        {
                            if (emptyExpression)
                            {
                                j = i + 1;
                            }
                            else
                            {
                                if (!_errors.HasErrors)
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[j].Term.ToTermString(), tree[j].Term.Position, Resources.ErrorExpressionIncompletelySummarized);
                                }
                                tree.RemoveAt(j);
                            }
                        }
                        emptyExpression = false;
                    }
                    end = tree.Count;
                }
                else if (tree[i].Term.IsBracketRight)
                {
                    // A closer of the parent's level or higher ends this level and is left for the
                    // caller to consume. A lower-level one, or any closer when the parent is not a
                    // bracket, has no opener, so it is reported and removed.
                    if (tree[i].Term.IsBracketRightEqualOrHigher(parentBracket.Term.Type))
                    {
                        end = i;
                        break;
                    }
                    else if (!parentBracket.Term.IsBracketLeft || tree[i].Term.IsBracketRightLower(parentBracket.Term.Type))
                    {
                        if (i == begin)
                        {
                            _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.ToTermString(), tree[i].Term.Position, Resources.ErrorExpressionEmptyAndBracketLeftMissing);
                        }
                        else
                        {
                            _errors.Add(ErrorType.SyntaxWarning, tree[i].Term.ToTermString(), tree[i].Term.Position, Resources.ErrorBracketLeftMissing);
                        }
                        tree.RemoveAt(i);
                        i--;
                        end = tree.Count;
                    }
                }
                else if (tree[i].Term.IsSeparator)
                {
                    // Separator2 always ends a level. Other separators end one inside a function
                    // call when their level is at least the bracket's; elsewhere they are errors
                    // and removed, so "(1;2)" reports the ";" and then finds the group not reduced
                    // to one node.
                    if (tree[i].Term.Type == TermType.Separator2 || (isParentAFunctionBracket && tree[i].Term.IsSeparatorEqualOrHigher(parentBracket.Term.Type)))
                    {
                        end = i;
                        break;
                    }
                    else
                    {
                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.ToTermString(), tree[i].Term.Position, Resources.ErrorSeparator);
                        tree.RemoveAt(i);
                        i--;
                        end = tree.Count;
                    }
                }
            }
            // A function whose last child is "_" takes the next token as that argument if it is an
            // unregistered name: g(a;_)x becomes g(a;x). At the end of the span, or before a
            // registered function or any other token, an error is reported; a "}" right after the
            // function is left alone.
            for (int i = begin; i < end; i++)
            {
                if (tree[i].Term.Type == TermType.Function && tree[i].Count > 0 && tree[i][tree[i].Count - 1].Term.Type == TermType.PlaceholderFreeArgument)
                {
                    if (!(i + 1 < tree.Count && tree[i + 1].Term.Type == TermType.Bracket3Right))
                    {
                        if (i + 1 >= tree.Count)
                        {
                            _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i][tree[i].Count - 1].Term.Position + 1, Resources.ErrorArgumentFreeMissingOrInvalid);
                        }
                        else if (tree[i + 1].Term.Type != TermType.Function || _functions[tree[i + 1].Term.Name] != null)
                        {
                            _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i][tree[i].Count - 1].Term.Position + 1, Resources.ErrorArgumentFreeMissingOrInvalid);
                        }
                        else
                        {
                            tree[i].RemoveAt(tree[i].Count - 1);
                            tree[i].Add(tree[i + 1]);
                            tree.RemoveAt(i + 1);
                            end--;
                            // The absorbed token was the only left candidate for a following
                            // free-left-argument node, so that node is reported at once.
                            if (i + 1 < end && tree[i + 1].Count == 2 && tree[i + 1][0].Term.Type == TermType.PlaceholderFreeArgument)
                            {
                                _errors.Add(ErrorType.SyntaxError, tree[i + 1].Term.Name, tree[i + 1].Term.Position - 1, Resources.ErrorArgumentLeftFreeMissingOrInvalid);
                            }
                        }
                    }
                }
            }
            // Repeats until a sweep changes nothing. Bare priority-3 postfix operators take the
            // node before them, unless that node is itself a free-left-argument node. Priority-2
            // right-associative nodes whose first child is "_" swap it for the preceding node. A
            // missing left side is reported only in a sweep with no changes, since a later sweep
            // may supply one.
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = begin; i < end; i++)
                {
                    if (tree[i].Term.Type == TermType.Operation)
                    {
                        Operation operation = _operations[tree[i].Term.Name];
                        if (operation.Priority == 3 && tree[i].Count == 0 && operation.Type == OperationType.OneSidedLeftAssociative)
                        {
                            bool containsLeft = (i - 1 >= begin) && (tree[i - 1].Term.Type != TermType.Operation || tree[i - 1].Count != 0);
                            if (containsLeft && operation.Type == OperationType.OneSidedLeftAssociative)
                            {
                                if (tree[i - 1].Count != 2 || tree[i - 1][0].Term.Type != TermType.PlaceholderFreeArgument)
                                {
                                    CreateTreeForLeftArgument(tree, ref i, ref end);
                                    changed = true;
                                }
                            }
                        }
                    }
                }
                // f counts visited slots and freeIndex remembers the slot of the last fold.
                // Because a fold shifts the list left, a free node directly after a folded one
                // gets f - 1 == freeIndex and is reported rather than taking the fresh node: in x
                // ^(_,2) ^(_,3) only the first takes x.
                int f = 0;
                int freeIndex = -1;
                for (int i = begin; i < end; i++)
                {
                    f++;
                    if (tree[i].Term.Type == TermType.Operation)
                    {
                        Operation operation = _operations[tree[i].Term.Name];
                        if (operation.Priority == 2 && tree[i].Count == 2 && tree[i][0].Term.Type == TermType.PlaceholderFreeArgument && operation.Type == OperationType.TwoSidedRightAssociative)
                        {
                            bool containsLeft = (i - 1 >= begin) && (tree[i - 1].Term.Type != TermType.Operation || tree[i - 1].Count != 0);
                            if (containsLeft)
                            {
                                if (f - 1 > freeIndex)
                                {
                                    tree[i].RemoveAt(0);
                                    tree[i].Insert(0, tree[i - 1]);
                                    tree.RemoveAt(i - 1);
                                    i--;
                                    end--;
                                    changed = true;
                                    freeIndex = f;
                                }
                                else
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position - 1, Resources.ErrorArgumentLeftFreeMissingOrInvalid);
                                }
                            }
                            else
                            {
                                if (!changed)
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position - 1, Resources.ErrorArgumentLeftFreeMissingOrInvalid);
                                }
                            }
                        }
                    }
                }
            }
            // Higher priorities fold first. At each level, right-associative and prefix-capable
            // operators are folded right to left, then left-associative, prefix-capable and
            // postfix ones left to right. Only bare operator tokens are folded, and already built
            // nodes count as operands.
            for (int p = 3; p >= 0; p--)
            {
                for (int i = end - 1; i >= begin; i--)
                {
                    if (tree[i].Term.Type == TermType.Operation)
                    {
                        Operation operation = _operations[tree[i].Term.Name];
                        if (operation.Priority == p && tree[i].Count == 0)
                        {
                            if (operation.Type == OperationType.TwoSidedRightAssociative || operation.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative)
                            {
                                // A neighbor is an operand unless it is a bare operator token; the
                                // span edges begin and end limit the search.
                                bool containsLeft = (i - 1 >= begin) && (tree[i - 1].Term.Type != TermType.Operation || tree[i - 1].Count != 0);
                                bool containsRight = (i + 1 < end) && (tree[i + 1].Term.Type != TermType.Operation || tree[i + 1].Count != 0);
                                // A missing right operand may sit behind prefix operators: in a o
                                // -b the bare "-" is folded onto b first, and o then has an
                                // operand.
                                if (operation.Type == OperationType.TwoSidedRightAssociative && !containsRight)
                                {
                                    CreateTreeForOneSidedRight(tree, i, ref end, out containsRight);
                                }
                                // Folding right to left makes a o b o c group as a o (b o c): the
                                // right o takes b and c first, then the left o takes a and that
                                // node.
                                if (operation.Type == OperationType.TwoSidedRightAssociative)
                                {
                                    if (containsLeft)
                                    {
                                        CreateTreeForLeftArgument(tree, ref i, ref end);
                                    }
                                    else
                                    {
                                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentLeftMissingOrInvalid);
                                    }
                                    if (containsRight)
                                    {
                                        CreateTreeForRightArgument(tree, i, ref end);
                                    }
                                    else
                                    {
                                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position + 1, Resources.ErrorArgumentRightMissingOrInvalid);
                                    }
                                }
                                else if (operation.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative)
                                {
                                    // Prefix-capable operators become unary here only without a
                                    // left operand; with one, they stay bare and turn binary in
                                    // the left-to-right pass. Right-to-left order nests chains
                                    // from the inside, so - - a becomes -(-a).
                                    if (!containsLeft)
                                    {
                                        if (containsRight)
                                        {
                                            CreateTreeForRightArgument(tree, i, ref end);
                                        }
                                        else
                                        {
                                            _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentLeftMissingOrInvalid);
                                        }
                                    }
                                }
                                else
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, "2 XXXXXXXXXXXXXXXXXXXXXXX");
                                }
                            }
                        }
                    }
                }
                // Left-to-right folding groups a o b o c as (a o b) o c. Prefix-capable operators
                // still bare here have a left operand, so they become binary; postfix ones take
                // only the left side.
                for (int i = begin; i < end; i++)
                {
                    if (tree[i].Term.Type == TermType.Operation)
                    {
                        Operation operation = _operations[tree[i].Term.Name];
                        if (operation.Priority == p && tree[i].Count == 0)
                        {
                            if (operation.Type == OperationType.TwoSidedLeftAssociative || operation.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative || operation.Type == OperationType.OneSidedLeftAssociative)
                            {
                                bool containsLeft = (i - 1 >= begin) && (tree[i - 1].Term.Type != TermType.Operation || tree[i - 1].Count != 0);
                                bool containsRight = (i + 1 < end) && (tree[i + 1].Term.Type != TermType.Operation || tree[i + 1].Count != 0);
                                if (operation.Type == OperationType.TwoSidedLeftAssociative && !containsRight)
                                {
                                    CreateTreeForOneSidedRight(tree, i, ref end, out containsRight);
                                }
                                if (operation.Type == OperationType.TwoSidedLeftAssociative || operation.Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative)
                                {
                                    if (containsLeft)
                                    {
                                        CreateTreeForLeftArgument(tree, ref i, ref end);
                                    }
                                    else
                                    {
                                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentLeftMissingOrInvalid);
                                    }
                                    if (containsRight)
                                    {
                                        CreateTreeForRightArgument(tree, i, ref end);
                                    }
                                    else
                                    {
                                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position + 1, Resources.ErrorArgumentRightMissingOrInvalid);
                                    }
                                }
                                else if (operation.Type == OperationType.OneSidedLeftAssociative)
                                {
                                    if (containsLeft)
                                    {
                                        CreateTreeForLeftArgument(tree, ref i, ref end);
                                    }
                                    else
                                    {
                                        _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, Resources.ErrorArgumentLeftMissingOrInvalid);
                                    }
                                }
                                else
                                {
                                    _errors.Add(ErrorType.SyntaxError, tree[i].Term.Name, tree[i].Term.Position, "3 XXXXXXXXXXXXXXXXXXXXXXX");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks past a run of bare prefix-capable operators after i. If an operand follows, it
        /// folds from the innermost outward: for o - - b, the second "-" takes b, then the first
        /// "-" takes that node, leaving one operand at i + 1. Otherwise nothing changes and
        /// containsRight is false.
        /// </summary>
        private void CreateTreeForOneSidedRight(Tree tree, int i, ref int end, out bool containsRight)
        {
            int j = i + 1;
            while (j < end && tree[j].Term.Type == TermType.Operation && tree[j].Count == 0 && _operations[tree[j].Term.Name].Type == OperationType.OneSidedRightAndTwoSidedLeftAssociative)
            {
                j++;
            }
            containsRight = (j < end) && (tree[j].Term.Type != TermType.Operation || tree[j].Count != 0);
            if (containsRight)
            {
                while (j > i + 1)
                {
                    j--;
                    CreateTreeForRightArgument(tree, j, ref end);
                }
            }
        }

        /// <summary>
        /// Moves the preceding node under the operator and shifts i and end down by one, so the
        /// caller's loop index still points at the operator and its span end stays correct.
        /// </summary>
        private void CreateTreeForLeftArgument(Tree tree, ref int i, ref int end)
        {
            tree[i].Add(tree[i - 1]);
            tree.RemoveAt(i - 1);
            i--;
            end--;
        }

        /// <summary>
        /// Appends the following node as the next child; i stays put while end shrinks by one.
        /// </summary>
        private void CreateTreeForRightArgument(Tree tree, int i, ref int end)
        {
            tree[i].Add(tree[i + 1]);
            tree.RemoveAt(i + 1);
            end--;
        }

        /// <summary>
        /// Turns brace groups into child rows of the token just before the "}" once the group's
        /// depth-0 tokens stay in place. For {[a]/[b]} the "/" stays and gets rows a and b; for
        /// base{&lt;_&gt;^[exp]} the "^" gets rows [_] and [exp], which is the shape Draw handles.
        /// Nested groups are built by recursion at the start of each row, and a nested call returns
        /// when the next token closes its row.
        /// </summary>
        private void CreateDrawingTree(Tree tree, int begin)
        {
            for (int i = begin; i < tree.Count; i++)
            {
                if (tree[i].Term.Type == TermType.Bracket3Left)
                {
                    tree.RemoveAt(i);
                    List<Tree> matrixLines = new List<Tree>();
                    int matrixLine = -1;
                    int innerBracketCount = 0;
                    while (i < tree.Count)
                    {
                        if (tree[i].Term.Type == TermType.Bracket3Right)
                        {
                            for (int j = 0; j < matrixLines.Count; j++)
                            {
                                // At the "}", tree[i - 1] is the last depth-0 token kept in the
                                // group, or the token before the "{" if none was kept, and it
                                // takes every row in order.
                                tree[i - 1].Add(matrixLines[j]);
                            }
                            tree.RemoveAt(i);
                            i--;
                            break;
                        }
                        else if (tree[i].Term.Type == TermType.Bracket2Left)
                        {
                            // "[" or "<" opens a new row and the recursion handles nested brace
                            // groups inside it before its tokens are moved into the row.
                            matrixLines.Add(new Tree(TermType.None, tree[i].Term.Position));
                            matrixLine++;
                            innerBracketCount++;
                            tree.RemoveAt(i);
                            CreateDrawingTree(tree, i);
                        }
                        else if (tree[i].Term.Type == TermType.Bracket2Right)
                        {
                            tree.RemoveAt(i);
                            innerBracketCount--;
                        }
                        else if (innerBracketCount == 0)
                        {
                            // Tokens between rows, such as the operator in a fraction's markup,
                            // stay in the outer list and later own the rows.
                            i++;
                        }
                        else
                        {
                            matrixLines[matrixLine].Add(tree[i]);
                            tree.RemoveAt(i);
                        }
                    }
                }
                else if (i + 1 < tree.Count && tree[i + 1].Term.Type == TermType.Bracket2Right)
                {
                    return;
                }
            }
        }
    }
}
