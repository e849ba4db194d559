/*
 * Maps each operator symbol to its Operation so that code can find an implementation by symbol.
 */
using System.Collections.Generic;

namespace Mathematics
{
    internal class OperationCollection
    {
        private Dictionary<string, Operation> _list;

        public Operation this[string name]
        {
            get
            {
                Operation value;
                // An unknown symbol yields null instead of throwing, so callers must check the
                // result.
                if (_list.TryGetValue(name, out value))
                {
                    return value;
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public OperationCollection()
        {
            _list = new Dictionary<string, Operation>();
        }

        public void Add(Operation operation)
        {
            // Dictionary.Add throws if an operation with the same Name is already registered.
            _list.Add(operation.Name, operation);
        }
    }
}
