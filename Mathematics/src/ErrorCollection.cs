using System;
using System.Collections.Generic;
using System.Linq;

namespace Mathematics
{
    /// <summary>
    /// Holds errors and math errors first, then syntax warnings; _errorCount marks where warnings
    /// begin, e.g. with 2 errors and 3 warnings, index 2 is the first warning.
    /// </summary>
    public class ErrorCollection
    {
        /// <summary>
        /// Collection of errors, syntax warnings, math errors.
        /// </summary>
        private List<Error> _list;
        /// <summary>
        /// Counter of errors, syntax warnigns, math errors.
        /// </summary>
        private int _errorCount;

        /// <summary>
        /// Returns item of collection of errors, syntax warnings, math errors.
        /// </summary>
        /// <param name="index">Index of item.</param>
        /// <returns></returns>
        public Error this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        /// <summary>
        /// Items count.
        /// </summary>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Checks if the collection has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Syntax warnings are not counted, so a collection with only warnings reports no
                // errors.
                return _errorCount > 0;
            }
        }

        /// <summary>
        /// Creates collection of errors, syntax warnings, math errors.
        /// </summary>
        public ErrorCollection()
        {
            _list = new List<Error>();
            _errorCount = 0;
        }

        /// <summary>
        /// Adds error/warning/problem.
        /// </summary>
        /// <param name="type">Type of error.</param>
        /// <param name="name">Text representation that caused error.</param>
        /// <param name="position">Position of characters that caused error.</param>
        public void Add(ErrorType type, string name, int position, string text)
        {
            Error error = new Error(type, name, position, text);
            if (!Contains(error))
            {
                if (type == ErrorType.SyntaxWarning)
                {
                    _list.Add(error);
                }
                else
                {
                    // Errors and math errors are kept in front of all syntax warnings; inserting
                    // at _errorCount keeps that order while warnings are appended at the end.
                    _list.Insert(_errorCount, error);
                    _errorCount++;
                }
            }
        }

        /// <summary>
        /// Check if collection contains specified error/warning/problem.
        /// </summary>
        /// <param name="error">Error/warning/problem.</param>
        /// <returns>True if error/warning/problem already exists in the collection; otherwise false.</returns>
        private bool Contains(Error error)
        {
            // Errors and syntax warnings are both checked, so no duplicate is added.
            for (int index = 0; index < _list.Count; index++)
            {
                if (_list[index].Type == error.Type &&
                    Base.XEquals(_list[index].Name, error.Name) &&
                    _list[index].Position == error.Position &&
                    Base.XEquals(_list[index].Text, error.Text))
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Clears collection of errors, syntax warnings, math errors.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
            // The counter must be reset together with the list, or new errors would be inserted
            // past the end.
            _errorCount = 0;
        }

        /// <summary>
        /// Represents errors, syntax warnings and math errors, as a complete list.
        /// </summary>
        /// <returns>Errors, warnings, math errors list.</returns>
        public List<Error> ToList()
        {
            // Returns a copy, so changes to the returned list do not affect the collection.
            return _list.ToList();
        }

        /// <summary>
        /// Represents errors and math errors, without syntax warnings, as a list.
        /// </summary>
        /// <returns>Errors, math errors list.</returns>
        public List<Error> ErrorsToList()
        {
            // Filters by type, so the result keeps the errors-first order of the inner list.
            return _list.Where(item => item.Type != ErrorType.SyntaxWarning).ToList();
        }

        /// <summary>
        /// Represents errors, syntax warnings, math errors, as a readonly collection.
        /// </summary>
        /// <returns>Errors, warnings, math errors readonly collection.</returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<Error> AsReadOnly()
        {
            return _list.AsReadOnly();
        }
    }
}
