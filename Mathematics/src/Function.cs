/*
 * Abstract base for named calculator functions. Subclasses supply Calculate, which turns an
 * expression Tree into a new Tree, and Draw, which renders a Tree at a given font size. Two
 * constructors build operators that take a fixed number of arguments, and one of them can flag the
 * function as needing a new thread. The third constructor builds a zero-argument value that holds
 * a nullable number. Value can be read or set only on instances built as values.
 */
namespace Mathematics
{
    public abstract class Function
    {
        private Calculator _calculator;
        private string _name;
        private double? _value;
        private bool _isValue;
        private int _argumentCount;
        private bool _needNewThread;

        public abstract Tree Calculate(Tree tree);
        public abstract void Draw(Tree tree, FontSize fontSize);

        protected Calculator Calculator
        {
            get { return _calculator; }
        }

        public string Name
        {
            get { return _name; }
        }

        public double? Value
        {
            // Both accessors throw UnexpectedCalculatorException for non-value functions, so
            // callers should check IsValue first; a value function may still legitimately hold
            // null.
            get { if (!_isValue) { throw new UnexpectedCalculatorException("Function " + _name + "is not a value (get)"); } return _value; }
            set { if (!_isValue) { throw new UnexpectedCalculatorException("Function " + _name + "is not a value (set)"); } _value = value; }
        }

        public bool IsValue
        {
            get { return _isValue; }
        }

        public int ArgumentCount
        {
            get { return _argumentCount; }
        }

        public bool NeedNewThread
        {
            get { return _needNewThread; }
        }

        /// <summary>
        /// Operator form that leaves NeedNewThread false.
        /// </summary>
        protected Function(Calculator calculator, string name, int argumentCount)
        {
            _calculator = calculator;
            _name = name;
            _value = null;
            _isValue = false;
            _argumentCount = argumentCount;
            _needNewThread = false;
        }

        protected Function(Calculator calculator, string name, int argumentCount, bool needNewThread)
        {
            _calculator = calculator;
            _name = name;
            _value = null;
            _isValue = false;
            _argumentCount = argumentCount;
            _needNewThread = needNewThread;
        }

        /// <summary>
        /// Its parameter order puts name first and calculator last, which keeps this overload apart
        /// from the operator ones; ArgumentCount is fixed at zero.
        /// </summary>
        protected Function(string name, double? value, Calculator calculator)
        {
            _calculator = calculator;
            _name = name;
            _value = value;
            _isValue = true;
            _argumentCount = 0;
            _needNewThread = false;
        }
    }
}
