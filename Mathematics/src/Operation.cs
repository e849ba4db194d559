/*
 * Defines the base type for every operator. It stores the owning Calculator, the operator symbol,
 * a priority level and an OperationType, and leaves evaluation and layout to the subclasses.
 */
namespace Mathematics
{
    internal abstract class Operation
    {
        private Calculator _calculator;
        private string _name;
        private int _priority;
        private OperationType _type;

        /// <summary>
        /// The subclasses here get the unevaluated operator node and evaluate its children through
        /// Calculator themselves. They then fold the result or rebuild the node.
        /// </summary>
        public abstract Tree Calculate(Tree tree);
        public abstract void Draw(Tree tree, FontSize fontSize);

        protected Calculator Calculator
        {
            get
            {
                return _calculator;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int Priority
        {
            get
            {
                return _priority;
            }
        }

        public OperationType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// All four values are fixed at construction; the properties expose them read-only.
        /// </summary>
        protected Operation(Calculator calculator, string name, int priority, OperationType type)
        {
            _name = name;
            _priority = priority;
            _type = type;
            _calculator = calculator;
        }
    }
}
