/*
 * Holds one diagnostic: its type, the offending text, its position and a message, all set once by
 * the constructor and read only through getters. ToErrorString joins a type label from Resources
 * with the other fields into a single comma-separated line.
 */
using System;

namespace Mathematics
{
    public class Error
    {
        private ErrorType _type;
        private string _name;
        private int _position;
        private string _text;

        public ErrorType Type
        {
            get
            {
                return _type;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int Position
        {
            get
            {
                return _position;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
        }

        public Error(ErrorType type, string name, int position, string text)
        {
            _type = type;
            _name = name;
            _position = position;
            _text = text;
        }

        /// <summary>
        /// Maps only the three listed types to Resources labels. Any other value yields an empty
        /// string, so the joined line then begins with ", ".
        /// </summary>
        private string TypeToString()
        {
            switch (_type)
            {
                case ErrorType.SyntaxWarning:
                    return Resources.SyntaxWarning;
                case ErrorType.SyntaxError:
                    return Resources.SyntaxError;
                case ErrorType.MathError:
                    return Resources.MathError;
                default:
                    return "";
            }
        }

        public string ToErrorString()
        {
            return TypeToString() + ", " + _name + ", " + _position + ", " + _text;
        }
    }
}
