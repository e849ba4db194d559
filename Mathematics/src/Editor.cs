using System;
using System.Collections.Generic;
#if WINDOWS_PHONE
using System.Linq;
#endif


namespace Mathematics
{
    public class Editor
    {
        /// <summary>
        /// Textual representation.
        /// </summary>
        private string _term;

        /// <summary>
        /// Index of cursor position in textual representation.
        /// </summary>
        private int _cursorIndex;

        /// <summary>
        /// Textual representation.
        /// </summary>
        public string Term
        {
            get
            {
                return _term;
            }
            set
            {
                _term = value;
            }
        }

        /// <summary>
        /// Index of cursor position in textual representation.
        /// </summary>
        public int CursorIndex
        {
            get
            {
                return _cursorIndex;
            }
            set
            {
                _cursorIndex = value;
            }
        }

        /// <summary>
        /// Available characters for textual representation input.
        /// </summary>
        private string _chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz().;+-*/^√!°π";

        /// <summary>
        /// Characters that can't be deleted.
        /// </summary>
        private string _nondeleteChars = "{}[]";

        /// <summary>
        /// Editor constructor.
        /// </summary>
        public Editor()
        {
            _term = "";
            _cursorIndex = 0;
        }

        /// <summary>
        /// Converts default textual representation into advanced one for future conversion into tree, e.g. add placeholders.
        /// </summary>
        /// <returns>Advanced textual representation.</returns>
        public string GetTermWithPlaceholders()
        {
            string advancedTerm = _term;
            // Find '2nd degree' brackets '{<_...}' & add placeholder
            string term = "_>}";
            int index = 0, tempIndex;
            while (index < advancedTerm.Length)
            {
                index = Base.XIndexOf(advancedTerm, term, index);
                if (index < 0 || index + 3 >= advancedTerm.Length)
                {
                    break;
                }
                if (Resources.IsFunctionChar(advancedTerm[index + 3]))
                {
                    index += 4;
                    // Skip all function args chars
                    for (; index < advancedTerm.Length && Resources.IsFunctionChar(advancedTerm[index]); index++);
                    if (index + 2 < advancedTerm.Length &&
                        Base.XEquals(advancedTerm[index], '{') && Base.XEquals(advancedTerm[index + 2], '_'))
                    {
                        advancedTerm = advancedTerm.Insert(index, "□");
                        index += 4;
                    }
                }
                else if (Base.XEquals(advancedTerm[index + 3], '{'))
                {
                    tempIndex = index;
                    index += 4;
                    // Skip all function args chars
                    for (; index < advancedTerm.Length && Resources.IsFunctionChar(advancedTerm[index]); index++);
                    if (Base.XEquals(advancedTerm[index], '}'))
                    {
                        index++;
                        if (index + 2 < advancedTerm.Length &&
                            Base.XEquals(advancedTerm[index], '{') && Base.XEquals(advancedTerm[index + 2], '_'))
                        {
                            advancedTerm = advancedTerm.Insert(index, "□");
                            index += 4;
                        }
                    }
                    else
                    {
                        advancedTerm = advancedTerm.Insert(tempIndex + 3, "□");
                        index++;
                    }
                }
                else
                {
                    advancedTerm = advancedTerm.Insert(index + 3, "□");
                    index += 5;
                }
            }
            if (advancedTerm.EndsWith(term))
            {
                advancedTerm += "□";
            }
            // Find '1st degree' brackets '}{<_...}' & add placeholder
            if (advancedTerm.StartsWith("{<_"))
            {
                advancedTerm = "□" + advancedTerm;
            }
            advancedTerm = advancedTerm.Replace("({<_", "(□{<_");
            advancedTerm = advancedTerm.Replace("[{<_", "[□{<_");
            term = "}{<_";
            index = 0;
            while (index < advancedTerm.Length)
            {
                index = Base.XIndexOf(advancedTerm, term, index);
                if (index < 0)
                {
                    break;
                }
                if (IsPowerBeforeIndex(advancedTerm, index))
                {
                    // Power '^'
                    advancedTerm = advancedTerm.Insert(index + 1, "□");
                    index += 5;
                }
                else
                {
                    index += 4;
                }
            }
            // Convert "[]" to "[□]"
            advancedTerm = advancedTerm.Replace("[]", "[□]");
            // Add hidden sub trem placeholders
            if (advancedTerm.StartsWith("{"))
            {
                advancedTerm = "¤" + advancedTerm;
            }
            if (advancedTerm.EndsWith("}"))
            {
                advancedTerm += "¤";
            }
            advancedTerm = advancedTerm.Replace("}{", "}¤{");
            advancedTerm = advancedTerm.Replace("[{", "[¤{");
            advancedTerm = advancedTerm.Replace("}]", "}¤]");
            return advancedTerm;
        }

        /// <summary>
        /// Moves cursor left.
        /// </summary>
        public void MoveLeft()
        {
            if (_cursorIndex > 0)
            {
                if (Base.XEquals(_term[_cursorIndex - 1], '[') ||
                    Base.XEquals(_term[_cursorIndex - 1], '}'))
                {
                    // Jump on left brackets begin '[' or right brackets end '}'
                    do
                    {
                        _cursorIndex--;
                    } while (!Base.XEquals(_term[_cursorIndex], '{') &&
                        !Base.XEquals(_term[_cursorIndex], ']'));
                    _cursorIndex = GetValueBaseIndexLeft();
                }
                else if (_cursorIndex - 2 > 0 && Resources.IsValueChar(_term[_cursorIndex - 2]))
                {
                    // Jump on value value base before ('#')
                    _cursorIndex--;
                    _cursorIndex = GetValueBaseIndexLeft();
                }
                else
                {
                    _cursorIndex--;
                }
            }
        }

        /// <summary>
        /// Moves cursor right.
        /// </summary>
        public void MoveRight()
        {
            if (_cursorIndex < _term.Length)
            {
                if (Base.XEquals(_term[_cursorIndex], ']') ||
                    Base.XEquals(_term[_cursorIndex], '{'))
                {
                    // Jump on right brackets end ']' or left brackets begin '{'
                    do
                    {
                        _cursorIndex++;
                    } while (!Base.XEquals(_term[_cursorIndex - 1], '}') &&
                        !Base.XEquals(_term[_cursorIndex - 1], '['));
                }
                else if (Base.XEquals(_term[_cursorIndex], '#'))
                {
                    // Jump on value base after ('#')
                    int _cursorIndexTest = GetValueBaseIndexRight();
                    if (_cursorIndexTest < _term.Length)
                    {
                        if (Base.XEquals(_term[_cursorIndexTest], ']') ||
                            Base.XEquals(_term[_cursorIndexTest], '{'))
                        {
                            _cursorIndex = _cursorIndexTest;
                            MoveRight();
                        }
                        else
                        {
                            _cursorIndex = _cursorIndexTest + 1;
                        }
                    }
                }
                else
                {
                    _cursorIndex++;
                }
            }
        }

        /// <summary>
        /// Sets cursor index near specified position.
        /// </summary>
        /// <param name="cursorIndex">Index of cursor position.</param>
        public void SetCursorIndex(int cursorIndex)
        {
            _cursorIndex = 0;
            int lastCursorIndex = 0;
            int lastLastCursorIndex = -1;
            while (true)
            {
                if (Math.Abs(_cursorIndex - cursorIndex) < Math.Abs(lastCursorIndex - cursorIndex))
                {
                    lastCursorIndex = _cursorIndex;
                }
                if (_cursorIndex >= _term.Length || lastLastCursorIndex == _cursorIndex)
                {
                     break;
                }
                lastLastCursorIndex = _cursorIndex;
                MoveRight();
            }
            _cursorIndex = lastCursorIndex;
        }

        /// <summary>
        /// Sets cursor index near specified position.
        /// </summary>
        /// <param name="measureText">Method for text measuring.</param>
        /// <param name="x">Horizontal position.</param>
        /// <param name="y">Vertical position.</param>
        public void SetCursorIndexOnPosition(Calculator calculator, MeasureTextMethod measureText, double x, double y)
        {
            HashSet<int> cursorIndexes = new HashSet<int>();
            // Collect all reachable cursor indexes
            _cursorIndex = 0;
            int lastCursorIndex;
            do
            {
                lastCursorIndex = _cursorIndex;
                cursorIndexes.Add(_cursorIndex);
                MoveRight();
            }
            while (_cursorIndex != lastCursorIndex);
            // Convert it into drawing
            string advancedTerm = GetTermWithPlaceholders();
            Tree drawingTree = calculator.CreateDrawingTree(advancedTerm);
            calculator.Draw(drawingTree, FontSize.Large);
            // Get cursor position
            _cursorIndex = calculator.GetCursorIndexOnPosition(
                drawingTree, measureText, FontSize.Large,
                x, y, cursorIndexes);
        }

        /// <summary>
        /// Inserts single character.
        /// </summary>
        /// <param name="c">Character to insert.</param>
        public void Insert(char c)
        {
            if (Base.XContains(_chars, c))
            {
                if (!Resources.IsValueChar(c))
                {
                    _cursorIndex = GetValueBaseIndexRight();
                }
                _term = _term.Insert(_cursorIndex, Base.XToString(c));
                _cursorIndex++;
            }
        }

        /// <summary>
        /// Inserts string.
        /// </summary>
        /// <param name="s">String to insert.</param>
        public void Insert(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                return;
            }
            if (!Resources.IsValueChar(s[0]))
            {
                _cursorIndex = GetValueBaseIndexRight();
            }
            _term = _term.Insert(_cursorIndex, s);
            _cursorIndex += s.Length;
            if (_cursorIndex == _term.Length)
            {
                _cursorIndex = GetValueBaseIndexLeft();
            }
        }

        /// <summary>
        /// Inserts string.
        /// </summary>
        /// <param name="s">String to insert.</param>
        public void InsertDrawing(string s)
        {
            _cursorIndex = GetValueBaseIndexRight();
            int x = -1;
            if (s.Contains("_"))
            {
                // Drawing: Fraction
                if (_cursorIndex == 0 || (_cursorIndex - 1 >= 0 &&
                    (Base.XEquals(_term[_cursorIndex - 1], '(') ||
                    Base.XEquals(_term[_cursorIndex - 1], '[') ||
                    IsPowerBeforeIndex(_term, _cursorIndex - 1))))
                {
                    int xx = Base.XIndexOf(s.Replace("|", ""), "°");
                    if (xx > -1)
                    {
                        x = xx;
                    }
                }
            }
            else
            {
                // Drawing: Log
                string firstArgument = "";
                int dollarIndex = Base.XIndexOf(s, "$");
                if (dollarIndex > -1)
                {
                    firstArgument = GetAndDeleteTermOnCursorIndex(true, true);
                    s = s.Remove(dollarIndex, 1).Insert(dollarIndex, firstArgument);
                    int xx = Base.XIndexOf(s.Replace("|", ""), "°");
                    if (xx > -1 && Base.XEquals(firstArgument, ""))
                    {
                        x = xx;
                    }
                }
            }
            if (x < 0)
            {
                x = Base.XIndexOf(s.Replace("°", ""), "|");
            }
            _term = _term.Insert(_cursorIndex, s.Replace("|", "").Replace("°", ""));
            if (x > -1)
            {
                _cursorIndex += x;
            }
        }

        /// <summary>
        /// Changes value base at cursor position to the specified one.
        /// </summary>
        /// <param name="valueBase">New value base.</param>
        public void SetBase(int valueBase)
        {
            int index = _cursorIndex;
            string valueString = GetAndDeleteTermOnCursorIndex(false, true);
            if (Base.XEquals(valueString, "") || !Resources.IsValueChar(valueString[0]))
            {
                return;
            }
            string[] valueParts = valueString.Split('#');
            if (valueBase == 10)
            {
                _term = _term.Insert(
                    _cursorIndex, valueParts[0]);
            }
            else
            {
                _term = _term.Insert(
                    _cursorIndex, valueParts[0] +
                    "#" + valueBase);
            }
            _cursorIndex = index;
        }

        /// <summary>
        /// Deletes single character.
        /// </summary>
        public void Delete()
        {
            if (_cursorIndex > 0)
            {
                int index;
                if (IsDrawingEmpty(out index))
                {
                    // Empty drawing
                    _cursorIndex = index;
                    while (!Base.XEquals(_term[_cursorIndex], '}'))
                    {
                        _term = _term.Remove(_cursorIndex, 1);
                    }
                    _term = _term.Remove(_cursorIndex, 1); // '}'char
                    _cursorIndex = GetValueBaseIndexLeft();
                }
                else if (Base.XContains(_nondeleteChars, _term[_cursorIndex - 1]))
                {
                    // Drawing begin/end chars, value prefix/sufix chars
                    MoveLeft();
                }
                else
                {
                    // Character
                    _term = _term.Remove(_cursorIndex - 1, 1); // Delete character
                    _cursorIndex--;
                    int temp;
                    if (_cursorIndex < _term.Length &&
                        Base.XEquals(_term[_cursorIndex], '#') &&
                        (_cursorIndex - 1 < 0 || !Resources.IsValueChar(_term[_cursorIndex - 1])))
                    {
                        _term = _term.Remove(_cursorIndex, GetValueBaseIndexRight() - _cursorIndex);
                    }
                    else if (_cursorIndex - 1 >= 0 && Resources.IsValueChar(_term[_cursorIndex - 1]) &&
                        (_cursorIndex >= _term.Length || !Resources.IsValueChar(_term[_cursorIndex])))
                    {
                        _cursorIndex = GetValueBaseIndexLeft();
                    }
                    else if (_cursorIndex - 1 >= 0 && Resources.IsValueChar(_term[_cursorIndex - 1]) &&
                        _cursorIndex < _term.Length && Resources.IsValueChar(_term[_cursorIndex]))
                    {
                        temp = GetValueBaseIndexLeft();
                        _term = _term.Remove(temp, _cursorIndex - temp);
                        _cursorIndex = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all characters.
        /// </summary>
        public void Clear()
        {
            _cursorIndex = 0;
            _term = "";
        }

        /// <summary>
        /// Gets index of cursor position in textual representation, shifted right to the next term part, or to the end of it.
        /// </summary>
        /// <returns>Index of cursor position in textual representation, shifted right to the next term part, or to the end of it.</returns>
        private int GetValueBaseIndexRight()
        {
            int _cursorIndexTest = _cursorIndex;
            if (_cursorIndexTest < _term.Length && Base.XEquals(_term[_cursorIndexTest], '#'))
            {
                do
                {
                    _cursorIndexTest++;
                } while (_cursorIndexTest < _term.Length && Resources.IsValueChar(_term[_cursorIndexTest]));
            }
            return _cursorIndexTest;
        }

        /// <summary>
        /// Gets index of cursor position in textual representation, shifted left to the previous term part, or to the begin of it.
        /// </summary>
        /// <returns>Index of cursor position in textual representation, shifted left to the previous term part, or to the begin of it.</returns>
        private int GetValueBaseIndexLeft()
        {
            int _cursorIndexTest = _cursorIndex;
            if (_cursorIndexTest > 0)
            {
                do
                {
                    _cursorIndexTest--;
                } while (_cursorIndexTest > 0 && (Resources.IsValueChar(_term[_cursorIndexTest]) &&
                    !Base.XEquals(_term[_cursorIndexTest], '#')));
                if (Base.XEquals(_term[_cursorIndexTest], '#'))
                {
                    return _cursorIndexTest;
                }
            }
            return _cursorIndex;
        }

        /// <summary>
        /// Gets term on position left to cursor.
        /// </summary>
        /// <param name="lookForFunctions">If true, looks for function term; otherwise returns empty string.</param>
        /// <param name="lookForValues">If true, looks for value term; otherwise returns empty string.</param>
        /// <returns>Term on position left to cursor.</returns>
        private string GetAndDeleteTermOnCursorIndex(bool lookForFunctions, bool lookForValues)
        {
            int indexTest = _cursorIndex - 1;
            if (indexTest < 0)
            {
                return "";
            }
            bool lookFunc = lookForFunctions && Resources.IsFunctionChar(_term[indexTest]),
                lookValue = lookForValues && Resources.IsValueChar(_term[indexTest]);
            if (!lookFunc && !lookValue)
            {
                return "";
            }
            string result = "";
            string temp = (lookFunc ? "abcdefghijklmnopqrstuvwxyzπ" : "0123456789ABCDEF.#");
            int _cursorIndexShift = 0;
            while (indexTest >= 0 && Base.XContains(temp, _term[indexTest]))
            {
                indexTest--;
                _cursorIndexShift++;
            }
            indexTest++;
            for (; indexTest < _term.Length && Base.XContains(temp, _term[indexTest]); indexTest++)
            {
                result += _term[indexTest];
            }
            _cursorIndex -= _cursorIndexShift;
            _term = _term.Remove(_cursorIndex, result.Length);
            return result;
        }

        /// <summary>
        /// Checks if there is sub term with '^' power before specified index.
        /// </summary>
        /// <returns>True if there is sub term with '^' power before specified index; otherwise false.</returns>
        private static bool IsPowerBeforeIndex(string term, int index)
        {
            if (index - 1 >= 0 && Base.XEquals(term[index - 1], ']'))
            {
                int bracketsCounter = 0;
                for (int j = index - 1; j >= 0; j--)
                {
                    if (Base.XEquals(term[j], '['))
                    {
                        bracketsCounter++;
                    }
                    if (Base.XEquals(term[j], ']'))
                    {
                        bracketsCounter--;
                    }
                    if (bracketsCounter == 0)
                    {
                        if (j - 1 >= 0 && Base.XEquals(term[j - 1], '^'))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if specified drawing contains any arguments.
        /// </summary>
        /// <param name="beginIndex">Begin index of drawing</param>
        /// <returns>True if specified drawing contains no any arguments; otherwise false.</returns>
        private bool IsDrawingEmpty(out int beginIndex)
        {
            if (IsDrawing(out beginIndex) && Base.XEquals(_term[beginIndex], '{'))
            {
                // Prepare
                int endIndex = beginIndex;
                int bracketsCounter2nd = 1, bracketsCounter1st = 0;
                while (bracketsCounter2nd > 0)
                {
                    endIndex++;
                    if (Base.XEquals(_term[endIndex], '{'))
                    {
                        bracketsCounter2nd++;
                    }
                    if (Base.XEquals(_term[endIndex], '}'))
                    {
                        bracketsCounter2nd--;
                    }
                    if (Base.XEquals(_term[endIndex], '['))
                    {
                        bracketsCounter1st++;
                    }
                    if (Base.XEquals(_term[endIndex], ']'))
                    {
                        bracketsCounter1st--;
                    }
                    if (bracketsCounter1st > 0 && !Base.XEquals(_term[endIndex], '['))
                    {
                        return false;
                    }
                }
                return true; // If until endIndex '[' only
            }
            return false;
        }

        /// <summary>
        /// Checks if there is drawing on the left side of the current position.
        /// </summary>
        /// <returns>True if there is drawing on the left side of the current position; otherwise false.</returns>
        private bool IsDrawing(out int beginIndex)
        {
            int index = _cursorIndex, bracketsCounter = 1;
            while (index > 0 && bracketsCounter > 0)
            {
                index--;
                if (Base.XEquals(_term[index], '{'))
                {
                    bracketsCounter--;
                }
                if (Base.XEquals(_term[index], '}') && index + 1 < _cursorIndex)
                {
                    bracketsCounter++;
                }
            }
            beginIndex = index;
            return bracketsCounter == 0;
        }
    }
}
