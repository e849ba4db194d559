/*
 * Exception type with no extra data. Its three constructors pass the message and inner exception
 * straight to Exception.
 */
using System;

namespace Mathematics
{
    public class UnexpectedCalculatorException : Exception
    {
        public UnexpectedCalculatorException() : base() { }
        public UnexpectedCalculatorException(string message) : base(message) { }
        public UnexpectedCalculatorException(string message, Exception inner) : base(message, inner) { }
    }
}
