/*
 * Holds the symbols, names and texts that the other code compares against and displays: operators,
 * functions, brackets, separators, placeholders, layout borders, error headings and messages. The
 * heading and message texts are writable static fields that hold English at first. SetDe
 * overwrites them in place with German, and the change is process-wide for every later read. The
 * symbols are const and cannot change at run time. Helper methods classify single characters and
 * map number-base strings to one-letter symbols.
 */
using System.Globalization;

namespace Mathematics
{
    public static class Resources
    {
        /// <summary>
        /// CultureInfo.InvariantCulture writes numbers with '.' as the decimal point, the same
        /// character as DecimalSeparator below.
        /// </summary>
        public static readonly CultureInfo CultureInfo = CultureInfo.InvariantCulture;
        /// <summary>
        /// InvariantCulture comparison does not vary with the machine's locale, but unlike Ordinal
        /// it still uses linguistic rules.
        /// </summary>
        public static readonly System.StringComparison StringComparisonType = System.StringComparison.InvariantCulture;

        internal const int MaxDigits = 15;

        /// <summary>
        /// The headings for the three error kinds. Like every message field below they are not
        /// readonly, and SetDe replaces each of them.
        /// </summary>
        public static string SyntaxWarning = "Syntax Warning";
        public static string SyntaxError = "Syntax Error";
        public static string MathError = "Math Error";

        public static string ErrorInvalidCharacter = "invalid character";
        public static string ErrorExpressionIncompletelySummarized = "expression incompletely summarized";
        public static string ErrorExpressionInvalid = "invalid expression";
        public static string ErrorExpressionEmpty = "empty expression";
        public static string ErrorExpressionEmptyAndBracketLeftMissing = "empty expression and missing left brackets";
        public static string ErrorExpressionEmptyAndBracketRightMissing = "empty expression and missing right brackets";
        public static string ErrorBracketLeftMissing = "missing left brackets";
        public static string ErrorBracketRightMissing = "missing right brackets";
        public static string ErrorDecimalSeparator = "several decimal separators";
        public static string ErrorSeparator = "separator not allowed in this context";
        public static string ErrorDigit = "number contains invalid digit";
        public static string ErrorVariableWithArgument = "variable with argument";
        /// <summary>
        /// When translating, keep the #1 and #2 markers; both language versions contain them.
        /// </summary>
        public static string ErrorArgumentExpected1 = "#1 argument(s) expected ";
        public static string ErrorArgumentExpected2 = "#1 argument(s) expected, #2 argument(s) found";
        public static string ErrorArgumentInvalid = "invalid argument";
        public static string ErrorArgumentEmpty = "empty argument";
        public static string ErrorArgumentMissingOrInvalid = "missing or invalid arguments";
        public static string ErrorArgumentFreeMissingOrInvalid = "missing or invalid argument (_)";
        /// <summary>
        /// The left and right variants share identical text in both languages, so a message alone
        /// does not tell which side failed.
        /// </summary>
        public static string ErrorArgumentLeftMissingOrInvalid = "missing or invalid argument";
        public static string ErrorArgumentRightMissingOrInvalid = "missing or invalid argument";
        public static string ErrorArgumentLeftFreeMissingOrInvalid = "missing or invalid argument (_)";
        public static string ErrorArgumentEmptyAndBracketRightMissing = "empty argument and missing right bracket";
        public static string ErrorDevideByZero = "division by zero";
        public static string ErrorInfinityNaN = "infinity or not a number (NaN)";
        public static string ErrorInfinityNaNResult = "result is infinity or not a number (NaN)";
        public static string ErrorArgumentIntegerExpected = "integer argument expected";
        public static string ErrorDifferentialNotSupportedOperation = "not supported operation";
        public static string ErrorDifferentialNotSupportedFunction = "not supported function";
        public static string ErrorDifferentialInvalidVariable = "invalid variable";

        /// <summary>
        /// Replaces all three headings and all 29 message texts with German versions. Strings that
        /// other code has already read keep their English value, because reassigning a field does
        /// not change them.
        /// </summary>
        public static void SetDe()
        {
            SyntaxWarning = "Syntax Warnung";
            SyntaxError = "Syntax Fehler";
            MathError = "Mathematik Fehler";

            ErrorInvalidCharacter = "ungültiges Zeichen";
            ErrorExpressionIncompletelySummarized = "Ausdruck nicht vollständig zusammengefasst";
            ErrorExpressionInvalid = "ungültiger Ausdruck";
            ErrorExpressionEmpty = "leerer Ausdruck";
            ErrorExpressionEmptyAndBracketLeftMissing = "leerer Ausdruck und fehlende öffnende Klammer";
            ErrorExpressionEmptyAndBracketRightMissing = "leerer Ausdruck und fehlende schließende Klammer";
            ErrorBracketLeftMissing = "fehlende öffnende Klammer";
            ErrorBracketRightMissing = "fehlende schließende Klammer";
            ErrorDecimalSeparator = "Zahl beinhaltet mehr als ein Komma";
            ErrorSeparator = "Separator ist in diesem Kontext nicht erlaubt";
            ErrorDigit = "Zahl beinhaltet ungültige Ziffer";
            ErrorVariableWithArgument = "Variablen dürfen keine Parameter haben";
            ErrorArgumentExpected1 = "#1 Parameter erwartet";
            ErrorArgumentExpected2 = "#1 Parameter erwartet, #2 Parameter gefunden";
            ErrorArgumentInvalid = "ungültiger Parameter";
            ErrorArgumentEmpty = "leerer Parameter";
            ErrorArgumentMissingOrInvalid = "fehlende oder ungültige Parameter";
            ErrorArgumentFreeMissingOrInvalid = "fehlender oder ungültiger Parameter (_)";
            ErrorArgumentLeftMissingOrInvalid = "fehlender oder ungültiger Parameter";
            ErrorArgumentRightMissingOrInvalid = "fehlender oder ungültiger Parameter";
            ErrorArgumentLeftFreeMissingOrInvalid = "fehlender oder ungültiger Parameter (_)";
            ErrorArgumentEmptyAndBracketRightMissing = "leerer Parameter und fehlende schließende Klammer";
            ErrorDevideByZero = "Division durch Null";
            ErrorInfinityNaN = "unendlich oder keine Zahl (NaN)";
            ErrorInfinityNaNResult = "Ergebnis ist unendlich oder keine Zahl (NaN)";
            ErrorArgumentIntegerExpected = "Parameter muss Ganzzahl sein";
            ErrorDifferentialNotSupportedOperation = "das Differenzieren dieser Operation wird nicht unterstützt";
            ErrorDifferentialNotSupportedFunction = "das Differenzieren dieser Funktion wird nicht unterstützt";
            ErrorDifferentialInvalidVariable = "ungültige Variable";
        }

        public const double DrawingTermBorder = 4;
        public const double DrawingTermBorderSmall = 2;
        public const double DrawingBracketBorder = 4;

        # region Term

        public const string None = "None";
        public const string Error = "Error";
        public const string NULL = "NULL";

        # endregion

        # region Placeholders

        /// <summary>
        /// These are single-character symbols. CursorAlternative holds the same character as
        /// ODegree, so code that compares symbols cannot tell them apart by text alone.
        /// </summary>
        public const string Cursor = "|";
        public const string CursorAlternative = "°";
        public const string PlaceholderHidden = "¤";
        public const string Placeholder = "□";
        public const string PlaceholderSelected = "■";
        public const string PlaceholderTerm = "$";
        public const string PlaceholderFreeArgument = "_";

        # endregion

        # region Brackets

        /// <summary>
        /// Three bracket pairs plus a fixed pair written with angle signs.
        /// </summary>
        public const string Bracket1Left = "(";
        public const string Bracket1Right = ")";
        public const string Bracket2Left = "[";
        public const string Bracket2Right = "]";
        public const string Bracket2FixedLeft = "<";
        public const string Bracket2FixedRight = ">";
        public const string Bracket3Left = "{";
        public const string Bracket3Right = "}";

        # endregion

        # region Separators

        /// <summary>
        /// DecimalSeparator and BaseSeparator also appear in ValueChars, so IsValueChar accepts
        /// both.
        /// </summary>
        public const string DecimalSeparator = ".";
        public const string BaseSeparator = "#";
        public const string Separator1 = ";";
        public const string Separator2 = "¦";

        # endregion

        # region Operations

        /// <summary>
        /// The operator symbols double as Operation names and so as OperationCollection keys;
        /// Addition, for example, registers under '+'. OTimesDrawing and ODivideDrawing hold glyphs
        /// different from OTimes and ODivide.
        /// </summary>
        public const string OPlus = "+";
        public const string OMinus = "-";
        public const string OTimes = "*";
        public const string OTimesDrawing = "×";
        public const string ODivide = "/";
        public const string ODivideDrawing = "÷";
        public const string OPower = "^";
        public const string ORoot = "√";
        public const string OFactorial = "!";
        public const string ODegree = "°";
        public const string OPercent = "%";

        # endregion

        # region Functions


        /// <summary>
        /// All function names are lower case, as FunctionChars has no capitals. The gcd and lcm
        /// Drawing constants hold the same text as their input names.
        /// </summary>
        public const string FLogarithm = "log";
        public const string FLogarithmNatural = "ln";
        public const string FSin = "sin";
        public const string FCos = "cos";
        public const string FTan = "tan";
        public const string FCot = "cot";
        public const string FSec = "sec";
        public const string FCsc = "csc";
        public const string FArcSin = "asin";
        public const string FArcCos = "acos";
        public const string FArcTan = "atan";
        public const string FArcCot = "acot";
        public const string FArcSec = "asec";
        public const string FArcCsc = "acsc";
        public const string FAbsoluteValue = "abs";
        public const string FGreatestCommonDivisor = "gcd";
        public const string FGreatestCommonDivisorDrawing = "gcd";
        public const string FLeastCommonMultiple = "lcm";
        public const string FLeastCommonMultipleDrawing = "lcm";
        public const string FFactorizationInteger = "fact";
        public const string FDifferential = "d";
        public const string FDifferentialDrawing = "∂";
        public const string FIntegralDefinite = "id";
        public const string FIntegralDefiniteSimpson = "ids";
        public const string FIntegralDefiniteAnalytic = "ida";
        public const string FIntegralDefiniteD = "ⅆ";
        public const string FBodyMassIndex = "bmi";
        public const string FSimplification = "s";

        # endregion

        # region Variables

        /// <summary>
        /// π also appears in FunctionChars, so the one-character form passes IsFunctionChar.
        /// </summary>
        public const string E = "e";
        public const string Pi = "pi";
        public const string PiS = "π";

        # endregion

        # region Chars

        /// <summary>
        /// FunctionChars holds lower-case a–z and π. ValueBaseChars covers digit values up to base
        /// 16 with upper-case letters only. ValueChars adds '.' and '#'.
        /// </summary>
        public const string FunctionChars = "abcdefghijklmnopqrstuvwxyzπ";
        public const string ValueBaseChars = "0123456789ABCDEF";
        public const string ValueChars = "0123456789ABCDEF.#";

        # endregion

        # region Helper Functions

        /// <summary>
        /// Exact string match: "2" gives "B", "8" gives "O" and "16" gives "H". Any other input,
        /// e.g. "10" or "02", comes back unchanged, and null falls to the default branch and
        /// returns null.
        /// </summary>
        public static string GetValueBaseSymbol(string valueBase)
        {
            switch (valueBase)
            {
                case "2":
                    return "B";

                case "8":
                    return "O";

                case "16":
                    return "H";

                default:
                    return valueBase;
            }
        }

        /// <summary>
        /// True when Base.XIndexOf finds the character anywhere in FunctionChars.
        /// </summary>
        public static bool IsFunctionChar(char functionChar)
        {
            return (Base.XIndexOf(FunctionChars, functionChar) != -1);
        }

        /// <summary>
        /// True when Base.XIndexOf finds the character in ValueChars, which covers digits, A–F, '.'
        /// and '#'.
        /// </summary>
        public static bool IsValueChar(char valueChar)
        {
            return (Base.XIndexOf(ValueChars, valueChar) != -1);
        }

        # endregion
    }
}
