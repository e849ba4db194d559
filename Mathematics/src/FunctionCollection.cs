/*
 * Stores functions in a dictionary keyed by their Name, using the default ordinal, case-sensitive
 * string comparison.
 */
using System.Collections.Generic;

namespace Mathematics
{
    class FunctionCollection
    {
        private Dictionary<string, Function> _list;

        public Function this[string name]
        {
            get
            {
                Function function;
                // An unknown name yields null instead of an exception.
                if (_list.TryGetValue(name, out function))
                {
                    return function;
                }
                else
                {
                    return null;
                }
            }
        }

        public int Count { get { return _list.Count; } }

        public FunctionCollection()
        {
            _list = new Dictionary<string, Function>();
        }

        public void Add(Function function)
        {
            // A second function with an already stored name makes Dictionary.Add throw
            // ArgumentException.
            _list.Add(function.Name, function);
        }

        public void Remove(Function function)
        {
            // Removal goes by name only, so it drops whichever function holds that name, even if
            // it is a different instance; a name that is not stored is ignored.
            _list.Remove(function.Name);
        }
    }
}
