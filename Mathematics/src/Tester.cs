/*
 * Drives a fixed script of checks through the number formatter, the formula editor and the
 * calculator, and throws through TestException at the first result that differs from the expected
 * text. Test is the only entry point. It assigns the four static settings fields between groups of
 * cases and calls small helpers. Each helper builds a fresh Editor or Calculator, copies the
 * current settings in where it uses them, runs one operation and compares the text with
 * Base.XEquals. The fields persist from one helper call to the next, so where each assignment sits
 * in Test decides the digit count, output base, angle unit and variable mode of every later case.
 */
namespace Mathematics
{
    using System;

    public static class Tester
    {
        /// <summary>
        /// Copied into Calculator.CalculateVariables by Calculate and Simplify. Test turns it off
        /// for the editor, syntax and symbol groups and on again before the numeric and
        /// simplification groups, so a case moved between groups may need a different expected
        /// string.
        /// </summary>
        static bool _calculateVariables = false;
        /// <summary>
        /// Copied into Calculator.AngleMeasure. The trigonometric group runs the same inputs under
        /// Radian, Degree and Gradian, so sin(pi) is expected as "0", then "0.05480366514879", then
        /// "0.049327995502524". A case placed after a unit change inherits that unit.
        /// </summary>
        static AngleMeasure _angleMeasure = AngleMeasure.Radian;
        /// <summary>
        /// One value feeds OutputDigits, OutputDigits2 and OutputDigitsCalculation alike, so the
        /// three are never tested apart. Test changes it around single cases whose expected text
        /// needs another count, such as 14 for cot(pi) in degrees, and then restores 15.
        /// </summary>
        static int _outputDigits = 10;
        /// <summary>
        /// Copied into Calculator.OutputValueBase. At 10, numbers print plainly. At 2, 8 or 16 the
        /// expected strings carry a "#base" suffix and powers of that base, as in "1.23#16*16^-18".
        /// Test puts it back to 10 after each base group.
        /// </summary>
        static int _outputValueBase = 10;

        /// <summary>
        /// Runs every case in a fixed order and returns nothing; the first mismatch throws and
        /// skips the rest. Settings are not reset on entry beyond the explicit assignments inside,
        /// and they keep their last values on return.
        /// </summary>
        public static void Test()
        {
            // 13 digits stay in effect for the first calculator groups, up to the base conversion
            // cases that switch to 15.
            _outputDigits = 13;
            _calculateVariables = true;

            // Base.DoubleToBase

            for (int i = 0; i < 1000; i++)
            {
                // Thousandths from 0 to 0.999 with 15 digits, each expected in plain form with
                // exponent 0. The expected text is the .NET formatting of the same double under
                // Resources.CultureInfo, so i = 5 expects "0.005" and i = 0 expects "0".
                DoubleToBase(i / 1000.0, 10, 15, (i / 1000.0).ToString(Resources.CultureInfo), 0);
            }

            // Hundredths from 0 to 9.99; for example i = 123 gives 1.23 and expects "1.23" with
            // exponent 0.
            for (int i = 0; i < 1000; i++)
            {
                DoubleToBase(i / 100.0, 10, 15, (i / 100.0).ToString(Resources.CultureInfo), 0);
            }

            // Tenths from 0 to 99.9, all within the range that must print without an exponent.
            for (int i = 0; i < 1000; i++)
            {
                DoubleToBase(i / 10.0, 10, 15, (i / 10.0).ToString(Resources.CultureInfo), 0);
            }

            // Whole numbers 0 to 9999 with 16 digits. None has more integer digits than the digit
            // count, so every one must come back in plain form with exponent 0.
            for (int i = 0; i < 10000; i++)
            {
                DoubleToBase(i, 10, 16, i.ToString(Resources.CultureInfo), 0);
            }

            // Mantissas scaled across the exponent range below. The two runs of nines differ by
            // one digit, so rounding to a given digit count carries into a new leading digit for
            // one of them and not the other, as at 14 digits.
            double[] valueParts = new double[] { 1, 1.1, 1.23456789012345, 4.5, 9.9999999999999, 9.99999999999999 };

            for (int i = 0; i < valueParts.Length; i++)
            {
                for (int toDigits = 2; toDigits < 16; toDigits++)
                {
                    // Exponents from -307 to 306 keep every scaled mantissa finite and nonzero as
                    // a double.
                    for (int exponent = -307; exponent < 307; exponent++)
                    {
                        // Math.Pow and the multiplication need not hit the decimal value exactly.
                        // The expected text is derived from this same double, so both sides start
                        // from the same rounded input.
                        double value = valueParts[i] * Math.Pow(10, exponent);

                        // Format "E" with toDigits - 1 decimals gives toDigits significant digits
                        // in scientific form. For toDigits 4 and 4.5e-3 this yields "4.500E-003",
                        // which splits into mantissa "4.500" and exponent "-003".
                        string[] strings = value.ToString("E" + (toDigits - 1), Resources.CultureInfo).Split('E');

                        // This is the exponent after rounding, one above the loop exponent when
                        // rounding carries. For example 9.9999999999999 × 10^-3 at 4 digits gives
                        // "1.000E-002", so the value is -2.
                        int exponentExpected = Convert.ToInt32(strings[1]);

                        // Mirrors the layout rule that the fixed cases below pin down. Exponents
                        // from -8 up to toDigits - 1 print positionally with exponent 0; anything
                        // outside prints as a trimmed mantissa with its exponent. Compare 1e-8
                        // expecting "0.00000001" with 1e-9 expecting "1" and -9.
                        if (exponentExpected > -9 && exponentExpected < toDigits)
                        {
                            string format = "0.";

                            // Emits -exponent + toDigits - 1 '#' places, enough decimals for
                            // toDigits significant digits when the leading digit sits at
                            // 10^exponent. Exponent -3 with toDigits 4 gives six places, so 4.5e-3
                            // formats as "0.0045" and the carried 9.9999999999999e-3 as "0.01",
                            // since '#' drops trailing zeros. At exponent toDigits - 1 or above
                            // the loop runs zero times.
                            for (int j = 0; j < (-exponent) + (toDigits - 1); j++)
                            {
                                format += "#";
                            }

                            strings[0] = value.ToString(format, Resources.CultureInfo);
                            // Exponent "0" marks the positional form, matching what the formatter
                            // returns for values inside the window.
                            strings[1] = "0";
                        }
                        else
                        {
                            // Turns "4.500" into "4.5" and "1.000" into "1". The point goes as
                            // well once only zeros followed it, which matches fixed cases such as
                            // 1e-9 expecting "1".
                            strings[0] = strings[0].TrimEnd('0', '.');
                        }

                        // Both branches leave strings[1] as signed integer text, either "0" or the
                        // raw exponent such as "-003", which Convert.ToInt32 parses.
                        DoubleToBase(value, 10, toDigits, strings[0], Convert.ToInt32(strings[1]));
                    }
                }
            }

            // Hand-picked boundaries follow: sign and zero, tiny values, the switch from
            // scientific to plain between 1e-9 and 1e-8, and carries such as 0.999 at two digits
            // giving "1". Integers longer than the digit count are covered too, such as 1235 at
            // three digits giving "1.24" with exponent 3.
            DoubleToBase(-100, 10, 4, "-100", 0);
            DoubleToBase(0, 10, 4, "0", 0);
            // 2^-1020 sits near the bottom of the double range. At 4 digits the rounded "8.900"
            // loses its zeros; at 16 digits the full mantissa is expected.
            DoubleToBase(Math.Pow(2, -1020), 10, 4, "8.9", -308);
            DoubleToBase(Math.Pow(2, -1020), 10, 16, "8.900295434028806", -308);
            DoubleToBase(1e-246, 10, 3, "1", -246);
            DoubleToBase(1e-12, 10, 4, "1", -12);
            DoubleToBase(5e-12, 10, 4, "5", -12);
            DoubleToBase(9.99999999e-12, 10, 4, "1", -11);
            DoubleToBase(9.99999999e-12, 10, 9, "9.99999999", -12);
            DoubleToBase(1e-11, 10, 4, "1", -11);
            DoubleToBase(1.0001e-11, 10, 4, "1", -11);
            DoubleToBase(1.0001e-11, 10, 5, "1.0001", -11);
            DoubleToBase(1.001e-11, 10, 4, "1.001", -11);
            DoubleToBase(1.23e-11, 10, 4, "1.23", -11);
            DoubleToBase(1.234e-11, 10, 4, "1.234", -11);
            DoubleToBase(1.2344e-11, 10, 4, "1.234", -11);
            DoubleToBase(1.2345e-11, 10, 4, "1.235", -11);
            DoubleToBase(1.23456789e-11, 10, 4, "1.235", -11);
            DoubleToBase(9.99999999e-11, 10, 4, "1", -10);
            DoubleToBase(1e-10, 10, 4, "1", -10);
            DoubleToBase(1.0001e-10, 10, 4, "1", -10);
            DoubleToBase(1.001e-10, 10, 4, "1.001", -10);
            DoubleToBase(1e-9, 10, 4, "1", -9);
            DoubleToBase(1.2345e-9, 10, 4, "1.235", -9);
            DoubleToBase(5e-9, 10, 4, "5", -9);
            // First value inside the plain window: 1e-8 prints as "0.00000001" with exponent 0,
            // while 5e-9 just above it prints in scientific form.
            DoubleToBase(1e-8, 10, 4, "0.00000001", 0);
            DoubleToBase(1.2345e-8, 10, 4, "0.00000001235", 0);
            DoubleToBase(5e-8, 10, 4, "0.00000005", 0);
            DoubleToBase(1e-6, 10, 4, "0.000001", 0);
            DoubleToBase(1.2345e-6, 10, 4, "0.000001235", 0);
            DoubleToBase(5e-6, 10, 4, "0.000005", 0);
            DoubleToBase(1e-5, 10, 4, "0.00001", 0);
            DoubleToBase(1.2345e-5, 10, 4, "0.00001235", 0);
            // These one-digit cases fix how values whose dropped digits are runs of 4s and 5s must
            // round. 4.4445e-5 must give 4, while 4.445e-5 and 4.45e-5 must give 5, and the 9.4…
            // values carry all the way to "0.0001".
            DoubleToBase(4.4445e-5, 10, 1, "0.00004", 0);
            DoubleToBase(4.445e-5, 10, 1, "0.00005", 0);
            DoubleToBase(4.45e-5, 10, 1, "0.00005", 0);
            DoubleToBase(5e-5, 10, 4, "0.00005", 0);
            DoubleToBase(9.4445e-5, 10, 1, "0.0001", 0);
            DoubleToBase(9.445e-5, 10, 1, "0.0001", 0);
            DoubleToBase(9.45e-5, 10, 1, "0.0001", 0);
            DoubleToBase(0.00012345, 10, 4, "0.0001235", 0);
            DoubleToBase(0.00015, 10, 4, "0.00015", 0);
            DoubleToBase(0.01, 10, 4, "0.01", 0);
            DoubleToBase(0.0989, 10, 1, "0.1", 0);
            DoubleToBase(0.0989, 10, 2, "0.099", 0);
            DoubleToBase(0.0989, 10, 3, "0.0989", 0);
            DoubleToBase(0.12345, 10, 4, "0.1235", 0);
            DoubleToBase(0.1235, 10, 3, "0.124", 0);
            DoubleToBase(0.599, 10, 1, "0.6", 0);
            DoubleToBase(0.599, 10, 2, "0.6", 0);
            DoubleToBase(0.599, 10, 3, "0.599", 0);
            DoubleToBase(0.99, 10, 4, "0.99", 0);
            // Rounding 0.999 to one or two digits carries into the units place and gives "1"; at
            // three digits it stays "0.999".
            DoubleToBase(0.999, 10, 1, "1", 0);
            DoubleToBase(0.999, 10, 2, "1", 0);
            DoubleToBase(0.999, 10, 3, "0.999", 0);
            DoubleToBase(0.999, 10, 4, "0.999", 0);
            DoubleToBase(0.9999, 10, 4, "0.9999", 0);
            DoubleToBase(0.99999, 10, 4, "1", 0);
            DoubleToBase(0.999999999, 10, 15, "0.999999999", 0);
            DoubleToBase(0.1, 10, 1, "0.1", 0);
            DoubleToBase(0.1, 10, 4, "0.1", 0);
            DoubleToBase(1, 10, 4, "1", 0);
            DoubleToBase(1.23456789, 10, 16, "1.23456789", 0);
            DoubleToBase(1.9, 10, 4, "1.9", 0);
            DoubleToBase(1.99, 10, 4, "1.99", 0);
            DoubleToBase(1.9999, 10, 4, "2", 0);
            DoubleToBase(0.345, 10, 4, "0.345", 0);
            DoubleToBase(0.345, 10, 5, "0.345", 0);
            DoubleToBase(0.4, 10, 4, "0.4", 0);
            DoubleToBase(8.9, 10, 4, "8.9", 0);
            DoubleToBase(8.9002, 10, 4, "8.9", 0);
            DoubleToBase(8.9002, 10, 4, "8.9", 0);
            // At one digit 9.4445 rounds to 10, which needs two integer digits, so it is expected
            // as "1" with exponent 1. At two digits 9.445 stays plain as "9.5".
            DoubleToBase(9.4445, 10, 1, "1", 1);
            DoubleToBase(9.445, 10, 1, "1", 1);
            DoubleToBase(9.445, 10, 2, "9.5", 0);
            DoubleToBase(9.9, 10, 1, "1", 1);
            DoubleToBase(12.345, 10, 4, "12.35", 0);
            DoubleToBase(99.040001, 10, 4, "99.04", 0);
            DoubleToBase(99.40001, 10, 3, "99.4", 0);
            DoubleToBase(100, 10, 3, "100", 0);
            DoubleToBase(100, 10, 4, "100", 0);
            DoubleToBase(100, 10, 5, "100", 0);
            DoubleToBase(100.01, 10, 5, "100.01", 0);
            DoubleToBase(100.04, 10, 5, "100.04", 0);
            DoubleToBase(100.044, 10, 5, "100.04", 0);
            DoubleToBase(100.045, 10, 5, "100.05", 0);
            DoubleToBase(100.049, 10, 5, "100.05", 0);
            DoubleToBase(100.05, 10, 3, "100", 0);
            DoubleToBase(100.05, 10, 5, "100.05", 0);
            DoubleToBase(100.099, 10, 5, "100.1", 0);
            DoubleToBase(100.3, 10, 3, "100", 0);
            DoubleToBase(100.33, 10, 4, "100.3", 0);
            DoubleToBase(100.333, 10, 3, "100", 0);
            DoubleToBase(100.333, 10, 4, "100.3", 0);
            DoubleToBase(100.5, 10, 3, "101", 0);
            DoubleToBase(100.99, 10, 5, "100.99", 0);
            DoubleToBase(100.989, 10, 5, "100.99", 0);
            DoubleToBase(100.999, 10, 5, "101", 0);
            DoubleToBase(105, 10, 3, "105", 0);
            DoubleToBase(109.999, 10, 5, "110", 0);
            DoubleToBase(199.999, 10, 5, "200", 0);
            DoubleToBase(999.999, 10, 5, "1000", 0);
            DoubleToBase(1000, 10, 13, "1000", 0);
            // An integer part longer than the digit count forces scientific form. 1235 at three
            // digits rounds to 1.24 × 10^3, while at four digits it prints in full.
            DoubleToBase(1235, 10, 3, "1.24", 3);
            DoubleToBase(1235, 10, 4, "1235", 0);
            DoubleToBase(1234.56789, 10, 4, "1235", 0);
            DoubleToBase(1009.999, 10, 6, "1010", 0);
            DoubleToBase(1099.999, 10, 6, "1100", 0);
            DoubleToBase(1999.999, 10, 6, "2000", 0);
            // 9999.9 at four digits rounds to 10000, which has five integer digits, so it becomes
            // "1" with exponent 4. At five or six digits it stays "9999.9".
            DoubleToBase(9999.9, 10, 4, "1", 4);
            DoubleToBase(9999.9, 10, 5, "9999.9", 0);
            DoubleToBase(9999.9, 10, 6, "9999.9", 0);
            DoubleToBase(9999.999, 10, 6, "10000", 0);
            // 10000 exactly has five integer digits, so three or four allowed digits give "1" with
            // exponent 4, and five or more print it in full.
            DoubleToBase(10000, 10, 3, "1", 4);
            DoubleToBase(10000, 10, 4, "1", 4);
            DoubleToBase(10000, 10, 5, "10000", 0);
            DoubleToBase(10000, 10, 6, "10000", 0);
            DoubleToBase(12345, 10, 4, "1.235", 4);
            DoubleToBase(12395, 10, 4, "1.24", 4);
            DoubleToBase(12395, 10, 5, "12395", 0);
            DoubleToBase(12395, 10, 6, "12395", 0);
            DoubleToBase(12995, 10, 4, "1.3", 4);
            DoubleToBase(19995, 10, 4, "2", 4);
            DoubleToBase(99995, 10, 4, "1", 5);
            DoubleToBase(99999, 10, 4, "1", 5);
            DoubleToBase(99999, 10, 5, "99999", 0);
            DoubleToBase(1.2345e+6, 10, 4, "1.235", 6);
            DoubleToBase(1.23456789e+7, 10, 8, "12345679", 0);
            DoubleToBase(1.23456789e+7, 10, 9, "12345678.9", 0);
            DoubleToBase(1.23456789e+8, 10, 4, "1.235", 8);

            // Large magnitudes. 9999 × 10^100 at three digits carries to 1 × 10^104, and 2^1020
            // near the top of the range must keep 15 correct digits.
            DoubleToBase(4444 * Math.Pow(10, 100), 10, 3, "4.44", 103);
            DoubleToBase(9999 * Math.Pow(10, 100), 10, 3, "1", 104);
            DoubleToBase(Math.Pow(2, 1020), 10, 4, "1.124", 307);
            DoubleToBase(Math.Pow(2, 1020), 10, 15, "1.12355820928895", 307);

            // The string overload parses the text in base 16 and formats it back in base 16 with
            // five digits, so both digits and exponent are in powers of 16.
            DoubleToBase("100.9990000", 16, 16, 5, "100.A", 0);
            // The expected exponent -20 is a power of the target base, 16, not of ten.
            DoubleToBase("0.00000000000000000001234", 16, 16, 5, "1.234", -20);

            // Off for the editor, syntax and symbol groups below; CalculateWithError sets its own
            // calculator to false regardless.
            _calculateVariables = false;

            // Moving the editor char '|'

            MoveLeftRight("x+{[|y]^[z]}", "x+|{[y]^[z]}", "x+{[y|]^[z]}");
            // In each triple, '|' marks the cursor: first the start, then the position after
            // MoveLeft, then after MoveRight. From the end, a left move enters the last slot
            // "[z|]"; a right move at the end leaves the cursor where it is, and from inside the
            // last slot it leaves the whole structure.
            MoveLeftRight("x+{[y]^[z]}|", "x+{[y]^[z|]}", "x+{[y]^[z]}|");
            // A base suffix such as "#16" is passed over in one step. From just after it, left
            // lands before "#", and right goes straight into the first slot of the following
            // power, "{[|x]".
            MoveLeftRight("3#16|{[x]^[y]}", "3|#16{[x]^[y]}", "3#16{[|x]^[y]}");
            MoveLeftRight("{[x]^[3#16|]}", "{[x]^[3|#16]}", "{[x]^[3#16]}|");
            // Moving left from after "+" skips both the sign and the "#16" suffix and lands
            // between 3 and "#". The reverse case below skips the same pair to the right.
            MoveLeftRight("3#16+|x", "3|#16+x", "3#16+x|");
            MoveLeftRight("x+|{[y]^[z]}", "x|+{[y]^[z]}", "x+{[|y]^[z]}");
            MoveLeftRight("x+{[y]^[z|]}", "x+{[y]^[|z]}", "x+{[y]^[z]}|");
            // From between a digit and its suffix, right jumps past the suffix and into the next
            // structure's first slot, and left goes to the very start.
            MoveLeftRight("3|#16{[x]^[y]}", "|3#16{[x]^[y]}", "3#16{[|x]^[y]}");
            MoveLeftRight("{[3|#16]^[y]}", "{[|3#16]^[y]}", "{[3#16]^[|y]}");
            MoveLeftRight("3|#16+x", "|3#16+x", "3#16+|x");

            // Get Term With Placeholders

            GetTermWithPlaceholders("{id[x][0][1]<_>}x", "¤{id[x][0][1]<_>}x");
            // Each pair gives the editor's term and the expected text with '¤' and '□' marks added
            // by GetTermWithPlaceholders. After an id term, a following letter gets no '□', but a
            // digit, sign, bracket or function does. An empty fraction "x{[]/[]}y" gets '□' in
            // both slots.
            GetTermWithPlaceholders("{id[x][0][1]<_>}xy", "¤{id[x][0][1]<_>}xy");
            GetTermWithPlaceholders("{id[x][0][1]<_>}x+3", "¤{id[x][0][1]<_>}x+3");
            GetTermWithPlaceholders("{id[x][0][1]<_>}x{[y]/[z]}", "¤{id[x][0][1]<_>}x{[y]/[z]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}", "¤{id[x][0][1]<_>}□");
            GetTermWithPlaceholders("{id[x][0][1]<_>}3", "¤{id[x][0][1]<_>}□3");
            GetTermWithPlaceholders("{id[x][0][1]<_>}+3", "¤{id[x][0][1]<_>}□+3");
            GetTermWithPlaceholders("{id[x][0][1]<_>}+x", "¤{id[x][0][1]<_>}□+x");
            GetTermWithPlaceholders("{id[x][0][1]<_>}(x)", "¤{id[x][0][1]<_>}□(x)");
            GetTermWithPlaceholders("{id[x][0][1]<_>}3{<_>^[y]}", "¤{id[x][0][1]<_>}□3{<_>^[y]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}x{<_>^[y]}", "¤{id[x][0][1]<_>}x□{<_>^[y]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}x3{<_>^[y]}", "¤{id[x][0][1]<_>}x3{<_>^[y]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{x}", "¤{id[x][0][1]<_>}¤{x}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{xy}", "¤{id[x][0][1]<_>}¤{xy}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{x}{sin[x]}", "¤{id[x][0][1]<_>}¤{x}¤{sin[x]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{x}{sin[x]}{<_>^[y]}", "¤{id[x][0][1]<_>}¤{x}¤{sin[x]}¤{<_>^[y]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{x}{<_>^[y]}", "¤{id[x][0][1]<_>}¤{x}□{<_>^[y]}¤");
            GetTermWithPlaceholders("{id[x][0][1]<_>}{sin[x]}", "¤{id[x][0][1]<_>}□{sin[x]}¤");
            // Nested id terms are marked at every level, and each inner one gets its own marks
            // inside the enclosing argument.
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}]<_>}", "¤{id[x][0][¤{id[x][0][1]<_>}□]<_>}□");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}x]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}x]<_>}x");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}3]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}□3]<_>}x");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}{x}]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}¤{x}¤]<_>}x");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}{sin[x]}]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}□{sin[x]}¤]<_>}x");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}{x}{<_>^[y]}]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}¤{x}□{<_>^[y]}¤]<_>}x");
            GetTermWithPlaceholders("{id[x][0][{id[x][0][1]<_>}{x}3{<_>^[y]}]<_>}x", "¤{id[x][0][¤{id[x][0][1]<_>}¤{x}3{<_>^[y]}¤]<_>}x");

            // Empty text and a lone space come back unchanged.
            GetTermWithPlaceholders("", "");
            GetTermWithPlaceholders(" ", " ");
            GetTermWithPlaceholders("{<_>^[x]}", "□{<_>^[x]}¤");
            GetTermWithPlaceholders("({<_>^[x]})", "(□{<_>^[x]})");
            GetTermWithPlaceholders("{[{<_>^[x]}]/[y]}", "¤{[□{<_>^[x]}¤]/[y]}¤");
            GetTermWithPlaceholders("{[x]/[y]}{<_>^[z]}", "¤{[x]/[y]}¤{<_>^[z]}¤");
            GetTermWithPlaceholders("{<_>^[x]}{<_>^[y]}", "□{<_>^[x]}□{<_>^[y]}¤");
            GetTermWithPlaceholders("{[x]√[y]}{<_>^[z]}", "¤{[x]√[y]}¤{<_>^[z]}¤");
            GetTermWithPlaceholders("x{[]/[]}y", "x{[□]/[□]}y");
            GetTermWithPlaceholders("{[x]/[y]}z", "¤{[x]/[y]}z");
            GetTermWithPlaceholders("x{[y]/[z]}", "x{[y]/[z]}¤");
            GetTermWithPlaceholders("x{[y]/[z]}{[x]/[y]}z", "x{[y]/[z]}¤{[x]/[y]}z");
            GetTermWithPlaceholders("x{[{[y]/[z]}]/[x]}y", "x{[¤{[y]/[z]}¤]/[x]}y");

            // Syntax errors

            //01 Expression ({})
            CalculateWithError("()", E(ErrorType.SyntaxWarning, "(", 0, Resources.ErrorExpressionEmpty));

            //02 Expression can't be calculated, useless brackets ({(})
            CalculateWithError("((", E(ErrorType.SyntaxWarning, "(", 1, Resources.ErrorExpressionEmptyAndBracketRightMissing), E(ErrorType.SyntaxWarning, "(", 0, Resources.ErrorExpressionEmptyAndBracketRightMissing));

            //03 Correct brackets
            CalculateWithError("(8)");

            //04 Bracket left missing ({)})
            CalculateWithError("[)]", E(ErrorType.SyntaxWarning, ")", 1, Resources.ErrorExpressionEmptyAndBracketLeftMissing), E(ErrorType.SyntaxWarning, "[", 0, Resources.ErrorExpressionEmpty));

            //05 Bracket right missing ({(})
            CalculateWithError("[(]", E(ErrorType.SyntaxWarning, "(", 1, Resources.ErrorExpressionEmptyAndBracketRightMissing), E(ErrorType.SyntaxWarning, "[", 0, Resources.ErrorExpressionEmpty));

            //06 Bracket left missing ({8)})
            CalculateWithError("[8)]", E(ErrorType.SyntaxWarning, ")", 2, Resources.ErrorBracketLeftMissing));

            //07 Bracket right missing ({[(8]})
            CalculateWithError("[(8]", E(ErrorType.SyntaxWarning, "(", 1, Resources.ErrorBracketRightMissing));

            //08 Expression Empty and Bracket left/right missing
            CalculateWithError("(]", E(ErrorType.SyntaxWarning, "(", 0, Resources.ErrorExpressionEmptyAndBracketRightMissing), E(ErrorType.SyntaxWarning, "]", 1, Resources.ErrorExpressionEmptyAndBracketLeftMissing));

            //09 Missing argument ({+})
            CalculateWithError("x+", E(ErrorType.SyntaxError, "+", 2, Resources.ErrorArgumentRightMissingOrInvalid));

            //10 Expression incompletely summarized
            CalculateWithError("x!x", E(ErrorType.SyntaxError, "", 0, Resources.ErrorExpressionIncompletelySummarized));

            //11 Expression incompletely summarized
            CalculateWithError("(x!x)", E(ErrorType.SyntaxError, "x", 3, Resources.ErrorExpressionIncompletelySummarized));

            // Calculations

            // Operation symbols

            // Sum symbol '+'
            Calculate("{[x]+[y]}", "x+y", "x+y");
            // A structure followed directly by a letter multiplies implicitly, and the flat output
            // brackets the sum to keep its grouping: "(x+y)*z".
            Calculate("{[x]+[y]}z", "(x+y)*z", "(x+y)*z");

            // Fraction symbol '/'
            Calculate("{[x]/[y]}", "x/y", "x/y");

            // Power symbol '^'
            Calculate("{[x]^[y]}", "x^y", "x^y");

            // Root symbol '√'
            Calculate("{[x]√[y]}", "x√y", "x√y");

            // Log symbol '\'
            Calculate("{log[x][y]}", "log(x;y)", "log(x;y)");

            // Derivative symbol

            Calculate("{d[x^2][x]}", "d(x^2;x)", "2*x");

            // A power in the exponent of a power prints flat as "x^y^z", whereas a power in the
            // base prints with brackets, "(x^y)^z", in the cases further down.
            Calculate("{[x]^[{[y]^[z]}]}", "x^y^z", "x^y^z");

            // Angle-bracket arguments keep their source position in the printed argument list.
            // "{log<a>[b]}" prints "log(a;b)", while "{log[x]<a>}" prints "log(x;a)".
            Calculate("{log<a>[b]}{[x]^[y]}", "log(a;b)*x^y", "log(a;b)*x^y");

            // Dynamic positioning

            //Bracket missing

            Calculate("log[(x][y]})", "log(x;y)", "log(x;y)");
            // Three errors are expected in the listed order; CalculateWithError compares them by
            // index, so the order is part of the expectation. The ErrorArgumentExpected2 text is
            // built by filling "#1" and "#2" in its resource template, because texts are compared
            // exactly.
            CalculateWithError("{ln[()]}", E(ErrorType.SyntaxError, "ln", 6, Resources.ErrorArgumentEmpty),
                                           E(ErrorType.SyntaxError, "ln", 1, Resources.ErrorArgumentExpected2.Replace("#1", "1").Replace("#2", "0")),
                                           E(ErrorType.SyntaxWarning, "(", 4, Resources.ErrorExpressionEmpty));

            //Dynamic position for separator
            CalculateWithError("{log[x;y][z]}", E(ErrorType.SyntaxError, ";", 6, Resources.ErrorSeparator));

            //Dynamic position for arguments
            CalculateWithError("{log[x+][y]}", E(ErrorType.SyntaxError, "+", 7, Resources.ErrorArgumentRightMissingOrInvalid));
            // Two errors on the same "ln" token, differing in type and message; both must be
            // reported in this order.
            CalculateWithError("{log[ln(][x]}", E(ErrorType.SyntaxError, "ln", 5, Resources.ErrorArgumentExpected2.Replace("#1", "1").Replace("#2", "0")),
                                                E(ErrorType.SyntaxWarning, "ln", 5, Resources.ErrorArgumentEmptyAndBracketRightMissing));

            // Free symbols

            // Percentage symbol '%'

            Calculate("x^y%");
            // With variables off these stay symbolic and print exactly as typed.
            Calculate("(x^y)%");
            Calculate("x{<_>^[y]}%", "(x^y)%", "(x^y)%");
            Calculate("(x{<_>^[y]})%", "(x^y)%", "(x^y)%");
            // The percent sign binds to the operand just before it. "3^400%" prints unchanged but
            // evaluates as 3^4 = 81 because 400% is 4, while "(3^4)%" is 81% = 0.81.
            Calculate("3^400%", "3^400%", "81");
            Calculate("(3^4)%", "(3^4)%", "0.81");
            Calculate("3{<_>^[4]}%", "(3^4)%", "0.81");
            Calculate("(3{<_>^[4]})%", "(3^4)%", "0.81");

            // The 2D output shows where the percent sign attached: inside the exponent for "x^y%",
            // after the whole power for "(x^y)%".
            Calculate2D("x^y%", "x{<_>^[y%]}", "x{<_>^[y%]}");
            Calculate2D("(x^y)%", "x{<_>^[y]}%", "x{<_>^[y]}%");
            Calculate2D("x{<_>^[y]}%", "x{<_>^[y]}%", "x{<_>^[y]}%");
            Calculate2D("(x{<_>^[y]})%", "x{<_>^[y]}%", "x{<_>^[y]}%");

            Calculate2D("3^400%", "3{<_>^[400%]}", "81");
            Calculate2D("(3^4)%", "3{<_>^[4]}%", "0.81");
            Calculate2D("3{<_>^[4]}%", "3{<_>^[4]}%", "0.81");
            Calculate2D("(3{<_>^[4]})%", "3{<_>^[4]}%", "0.81");

            // Power symbol '<_>^'     

            Calculate("2{<_>^[y]}", "2^y", "2^y");
            // A free power "{<_>^[…]}" takes the single operand before it as its base.
            // "x(2){<_>^[y]}" raises only the 2, and "x!{<_>^[y]}" raises x!.
            Calculate("x{<_>^[y]}", "x^y", "x^y");
            Calculate("(x){<_>^[y]}", "x^y", "x^y");
            Calculate("x(2){<_>^[y]}", "x*2^y", "x*2^y");
            Calculate("ln(x){<_>^[y]}", "ln(x)^y", "ln(x)^y");
            Calculate("{log[x]<a>}{<_>^[y]}", "log(x;a)^y", "log(x;a)^y");
            Calculate("x{<_>^[y]}!", "(x^y)!", "(x^y)!");
            Calculate("x!{<_>^[y]}", "x!^y", "x!^y");
            Calculate("x!!{<_>^[y]}", "x!!^y", "x!!^y");
            // A bracketed exponent becomes the base of a following free power, giving "x^(y+3)^z".
            Calculate("x^(y+3){<_>^[z]}", "x^(y+3)^z", "x^(y+3)^z");
            Calculate("x^y!{<_>^[z]}", "x^y!^z", "x^y!^z");
            Calculate("x^y{<_>^[z]}", "x^y^z", "x^y^z");
            Calculate("(x^y){<_>^[z]}", "(x^y)^z", "(x^y)^z");
            Calculate("{[{[x]^[y]}]^[z]}", "(x^y)^z", "(x^y)^z");
            Calculate("{[x]^[y]}{<_>^[z]}", "(x^y)^z", "(x^y)^z");
            Calculate("({[x]^[y]}){<_>^[z]}", "(x^y)^z", "(x^y)^z");

            // Two free powers in a row on a bare x are rejected at the second "^". Wrapping the
            // first in brackets, as in the next case, makes it valid.
            CalculateWithError("x{<_>^[y]}{<_>^[z]}", E(ErrorType.SyntaxError, "^", 13, Resources.ErrorArgumentLeftFreeMissingOrInvalid));
            Calculate("(x{<_>^[y]}){<_>^[z]}", "(x^y)^z", "(x^y)^z");

            // In "x^y{<_>^[z]}!" the free power and the factorial bind to y inside the outer
            // exponent, giving "x^(y^z)!". With "(x^y)" as base they apply to the whole power.
            Calculate("x^y{<_>^[z]}!", "x^(y^z)!", "x^(y^z)!");
            Calculate("(x^y){<_>^[z]}!", "((x^y)^z)!", "((x^y)^z)!");
            Calculate("{[{[x]^[y]}]^[z]}!", "((x^y)^z)!", "((x^y)^z)!");
            Calculate("{[x]^[y]}{<_>^[z]}!", "((x^y)^z)!", "((x^y)^z)!");
            Calculate("({[x]^[y]}){<_>^[z]}!", "((x^y)^z)!", "((x^y)^z)!");

            CalculateWithError("x{<_>^[y]}{<_>^[z]}!", E(ErrorType.SyntaxError, "^", 13, Resources.ErrorArgumentLeftFreeMissingOrInvalid));
            Calculate("(x{<_>^[y]}){<_>^[z]}!", "((x^y)^z)!", "((x^y)^z)!");

            Calculate("x^y!{<_>^[z]}!", "x^(y!^z)!", "x^(y!^z)!");
            Calculate("(x^y)!{<_>^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");
            Calculate("{[{[x]^[y]}!]^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");
            Calculate("{[x]^[y]}!{<_>^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");
            Calculate("({[x]^[y]})!{<_>^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");

            // After a factorial a further free power is accepted again, so this chain is valid
            // while the same pair without "!" is not.
            Calculate("x{<_>^[y]}!{<_>^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");
            Calculate("(x{<_>^[y]})!{<_>^[z]}!", "((x^y)!^z)!", "((x^y)!^z)!");

            // The 2D output shows the nesting. A free power on y stays inside the exponent of x,
            // while the other spellings all normalise to the bracketed base
            // "(x{<_>^[y]}){<_>^[z]}".
            Calculate2D("x^y{<_>^[z]}", "x{<_>^[y{<_>^[z]}]}", "x{<_>^[y{<_>^[z]}]}");
            Calculate2D("(x^y){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}");
            Calculate2D("{[{[x]^[y]}]^[z]}", "(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}");
            Calculate2D("{[x]^[y]}{<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}");
            Calculate2D("({[x]^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}");
            Calculate2D("(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}", "(x{<_>^[y]}){<_>^[z]}");

            Calculate2D("x^y!{<_>^[z]}!", "x{<_>^[y!{<_>^[z]}!]}", "x{<_>^[y!{<_>^[z]}!]}");
            Calculate2D("(x^y)!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");
            Calculate2D("{[{[x]^[y]}!]^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");
            Calculate2D("{[x]^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");
            Calculate2D("({[x]^[y]})!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");

            Calculate2D("x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");
            Calculate2D("(x{<_>^[y]})!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!", "x{<_>^[y]}!{<_>^[z]}!");

            // Deep chain mixing structured powers, free powers and factorials. The flat output
            // must nest five brackets, while the 2D output flattens the inner chain.
            Calculate("{[{[i{<_>^[j]}!{<_>^[k]}!]^[l]}!{<_>^[m]}]^[n]}!", "(((((i^j)!^k)!^l)!^m)^n)!", "(((((i^j)!^k)!^l)!^m)^n)!");
            Calculate2D("{[{[i{<_>^[j]}!{<_>^[k]}!]^[l]}!{<_>^[m]}]^[n]}!", "(i{<_>^[j]}!{<_>^[k]}!{<_>^[l]}!{<_>^[m]}){<_>^[n]}!", "(i{<_>^[j]}!{<_>^[k]}!{<_>^[l]}!{<_>^[m]}){<_>^[n]}!");

            // Where ")" sits decides how much the outer free power covers. In the last case the
            // bracket is left open, and the rest of the input becomes the argument of ln.
            Calculate("ln(i^j!{<_>^[k]})!{<_>^[l]}", "ln(i^j!^k)!^l", "ln(i^j!^k)!^l");
            Calculate("ln(i^j!{<_>^[k]}!){<_>^[l]}", "ln(i^(j!^k)!)^l", "ln(i^(j!^k)!)^l");
            Calculate("ln(i^j!{<_>^[k]}!{<_>^[l]}", "ln(i^(j!^k)!^l)", "ln(i^(j!^k)!^l)");

            // A free power needs an operand directly before it in the same slot. It is rejected
            // after "(", after an empty "()", after "^", and at the start of a slot.
            CalculateWithError("x({<_>^[y]})", E(ErrorType.SyntaxError, "^", 5, Resources.ErrorArgumentLeftFreeMissingOrInvalid));
            CalculateWithError("x(){<_>^[y]}", E(ErrorType.SyntaxError, "^", 6, Resources.ErrorArgumentLeftFreeMissingOrInvalid),
                                               E(ErrorType.SyntaxWarning, "(", 1, Resources.ErrorExpressionEmpty));
            CalculateWithError("x^{<_>^[z]}", E(ErrorType.SyntaxError, "^", 5, Resources.ErrorArgumentLeftFreeMissingOrInvalid));
            CalculateWithError("x{[{<_>^[y]}]^[z]}", E(ErrorType.SyntaxError, "^", 6, Resources.ErrorArgumentLeftFreeMissingOrInvalid));
            // Two complete power operands side by side in one slot cannot be combined and give
            // ErrorExpressionIncompletelySummarized.
            CalculateWithError("{[x{<_>^[z]}!x{<_>^[z]}]^[z]}!", E(ErrorType.SyntaxError, "^", 18, Resources.ErrorExpressionIncompletelySummarized));

            // Invisible symbol

            Calculate("x2", "x*2", "x*2");
            // Calls IsInvisibleTimes directly with a Function term named "x" followed by the
            // number -2. A true result throws, so this pair must not count as an implied product.
            if (new Calculator().IsInvisibleTimes(new Tree(TermType.Function, "x", 0), new Tree(-2d, 0), false, false))
                TestException.Throw("No InvisibleTimes");

            Calculate("x(2)", "x*2", "x*2");

            // Parenthesis

            Calculate("ln(x)");
            Calculate("x{[y]/[z]}", "x*y/z", "x*y/z");

            // A bracket followed by a number, letter or bracket multiplies implicitly, but "(x)-2"
            // stays a subtraction.
            Calculate("(x)2", "x*2", "x*2");
            Calculate("(x)-2", "x-2", "x-2");
            Calculate("(x)y", "x*y", "x*y");
            Calculate("(x)(y)", "x*y", "x*y");

            Calculate("(x){[y]/[z]}", "x*y/z", "x*y/z");
            // A fraction followed by an operand multiplies. A following free power takes the whole
            // fraction as its base, giving "(x/y)^z".
            Calculate("{[x]/[y]}2", "x/y*2", "x/y*2");
            Calculate("{[x]/[y]}-2", "x/y-2", "x/y-2");
            Calculate("{[x]/[y]}z", "x/y*z", "x/y*z");
            Calculate("{[x]/[y]}(z)", "x/y*z", "x/y*z");
            Calculate("{[x]/[y]}{[a]/[b]}", "x/y*a/b", "x/y*a/b");

            Calculate("{[x]^[y]}{[z]^[w]}", "x^y*z^w", "x^y*z^w");

            Calculate("2{<_>^[z]}", "2^z", "2^z");
            Calculate("x{<_>^[z]}", "x^z", "x^z");
            Calculate("(x+y){<_>^[z]}", "(x+y)^z", "(x+y)^z");
            Calculate("{[x]/[y]}{<_>^[z]}", "(x/y)^z", "(x/y)^z");

            // Functions

            //ID Function Simple / Placeholder
            Calculate("{id[x][0][1]<_>}x", "id(x;0;1;x)", "id(x;0;1;x)");
            // The id structure's "<_>" slot is filled by the operand after it, either a bare
            // letter or a braced term, and prints as the fourth argument.
            Calculate("{id[x][0][1]<_>}{x}", "id(x;0;1;x)", "id(x;0;1;x)");



            // Base Conversion
            _outputDigits = 15;

            // Inputs in "value#base" form convert to decimal. "10.1#16" is 16 + 1/16 = 16.0625,
            // and "A.1#16*-4.1#8" is 10.0625 × -4.125 = -41.5078125.
            Calculate("10#16", "16", "16");
            Calculate("10#16+4", "16+4", "20");
            Calculate("10.1#16+4", "16.0625+4", "20.0625");
            Calculate("A.1#16*-4.1#8", "10.0625*-4.125", "-41.5078125");
            Calculate("A.B0F#16+14.901+7.403#8+1011.01011#2", "10.691162109375+14.901+7.505859375+11.34375", "44.441771484375");

            // In base 2, decimal 16 prints as "10000#2" and plain 4 as "100#2". Fractions with no
            // finite binary form, such as that of 14.901, print long.
            _outputValueBase = 2;

            Calculate("10#16", "10000#2", "10000#2");
            Calculate("10#16+4", "10000#2+100#2", "10100#2");
            Calculate("10.1#16+4", "10000.0001#2+100#2", "10100.0001#2");
            Calculate("A.1#16*-4.1#8", "1010.0001#2*-100.001#2", "-101001.1000001#2");
            Calculate("A.B0F#16+14.901+7.403#8+1011.01011#2", "1010.101100001111#2+1110.11100110101001111110111110011101101100100011#2+111.100000011#2+1011.01011#2", "101100.011100010001011111101111100111011011001001#2");

            // In base 16, -4.1#8 = -4.125 prints as "-4.2#16" because 0.125 = 2/16. The product
            // 41.5078125 prints as "29.82#16": 41 = 0x29 and 0.5078125 = 8/16 + 2/256.
            _outputValueBase = 16;

            Calculate("10#16", "10#16", "10#16");
            Calculate("10#16+4", "10#16+4#16", "14#16");
            Calculate("10.1#16+4", "10.1#16+4#16", "14.1#16");
            Calculate("A.1#16*-4.1#8", "A.1#16*-4.2#16", "-29.82#16");
            // Small values print as a mantissa times a power of the output base, "1.23#16*16^-18",
            // not of ten.
            Calculate("0.00000000000000000123#16", "1.23#16*16^-18", "1.23#16*16^-18");

            _outputValueBase = 10;

            // Calculator related and UI related test cases
            Calculate2D("i+2sin(j^k)/l√m+log(o;p)", "i+{[2*{sin[j{<_>^[k]}]}]/[{[l]√[m]}]}+{log[o][p]}", "i+{[2*{sin[j{<_>^[k]}]}]/[{[l]√[m]}]}+{log[o][p]}");
            CalculateM("i+2sin(j^k)/l√m+log(o;p)", @"\!\(i+\(2*Sin[\(j\)\^\(k\)]\)\/\(\@\(l\)\%\(m\)\)+Log[p,o]\)", @"\!\(i+\(2*Sin[\(j\)\^\(k\)]\)\/\(\@\(l\)\%\(m\)\)+Log[p,o]\)");

            _outputDigits = 15;

            Calculate("2+x");
            Calculate("2-x");
            Calculate("2*x");
            Calculate("2/x");
            Calculate("2^x");
            Calculate("2√x");
            // "2!" evaluates to 2, and "2°" converts degrees to radians: 2π/180 ≈
            // 0.0349065850398866.
            Calculate("2!", "2");
            Calculate("2°", "0.0349065850398866");

            // A bracketed constant difference before an operator folds to -2. Before "+" and "-"
            // the brackets drop in the printed input; elsewhere "(3-5)" is kept, and the result is
            // bracketed where needed, as in "(-2)^x".
            Calculate("(3-5)+x", "3-5+x", "-2+x");
            Calculate("(3-5)-x", "3-5-x", "-2-x");
            Calculate("(3-5)*x", "-2*x");
            Calculate("(3-5)/x", "-2/x");
            Calculate("(3-5)^x", "(-2)^x");
            Calculate("(3-5)√x", "(-2)√x");
            Calculate("(3-5)!", "(-2)!");
            Calculate("(3-5)°", "-0.0349065850398866");

            Calculate("ln(y)+x");
            Calculate("ln(y)-x");
            Calculate("ln(y)*x");
            Calculate("ln(y)/x");
            Calculate("ln(y)^x");
            Calculate("ln(y)√x");
            Calculate("ln(y)!");
            Calculate("ln(y)°");

            Calculate("x*y+z");
            Calculate("x/y+z");
            Calculate("x^y+z");
            Calculate("x√y+z");
            Calculate("x!+z");
            Calculate("x°+z");

            Calculate("x*y-z");
            Calculate("x/y-z");
            Calculate("x^y-z");
            Calculate("x√y-z");
            Calculate("x!-z");
            Calculate("x°-z");

            Calculate("x^y*z");
            Calculate("x√y*z");
            Calculate("x!*z");
            Calculate("x°*z");

            Calculate("x^y/z");
            Calculate("x√y/z");
            Calculate("x!/z");
            Calculate("x°/z");

            Calculate("x!^z");
            Calculate("x°^z");
            Calculate("x!√z");
            Calculate("x°√z");

            // Redundant brackets are dropped from the printed input when precedence makes them
            // unnecessary, and kept when they change the grouping.
            Calculate("(x*y)+z", "x*y+z", "x*y+z");
            Calculate("((x√y))*z", "x√y*z", "x√y*z");

            Calculate("(x+y)/z");
            Calculate("(x-y)^z");
            Calculate("(x*y)√z");
            Calculate("(x√y)!");
            Calculate("(x°)√z", "x°√z", "x°√z");

            // A leading plus survives in the printed input but vanishes from the calculated
            // result; a leading minus stays in both.
            Calculate("+y+z", "y+z");
            Calculate("+y-z", "y-z");
            Calculate("-y+z");
            Calculate("-y-z");

            Calculate("(+y)+z", "+y+z", "y+z");
            Calculate("(+y)-z", "+y-z", "y-z");
            Calculate("(-y)+z", "-y+z", "-y+z");
            Calculate("(-y)-z", "-y-z", "-y-z");

            Calculate("x+y+z");
            Calculate("x+y-z");
            Calculate("x-y+z");
            Calculate("x-y-z");

            Calculate("(x+y)+z", "x+y+z", "x+y+z");
            Calculate("(x+y)-z", "x+y-z", "x+y-z");
            Calculate("(x-y)+z", "x-y+z", "x-y+z");
            Calculate("(x-y)-z", "x-y-z", "x-y-z");

            Calculate("x*y*z");
            Calculate("x*y/z");
            Calculate("x/y*z");
            Calculate("x/y/z");

            Calculate("(x*y)*z", "x*y*z", "x*y*z");
            Calculate("(x*y)/z", "x*y/z", "x*y/z");
            Calculate("(x/y)*z", "x/y*z", "x/y*z");
            Calculate("(x/y)/z", "x/y/z", "x/y/z");

            Calculate("(x^y)^z");
            Calculate("(x^y)√z");
            Calculate("(x√y)^z");
            Calculate("(x√y)√z");

            Calculate("x!!");
            Calculate("(x!)!", "x!!", "x!!");
            Calculate("(x!°)!", "x!°!", "x!°!");

            Calculate("(+x)+y", "+x+y", "x+y");
            Calculate("(+x)-y", "+x-y", "x-y");
            Calculate("(+x)*y", "+x*y", "x*y");
            Calculate("(+x)/y", "+x/y", "x/y");
            Calculate("(+x)^y", "+x^y", "x^y");
            Calculate("(+x)√y", "+x√y", "x√y");
            Calculate("(+x)!", "+x!", "x!");
            Calculate("(+x)°", "+x°", "x°");

            Calculate("(-x)+y", "-x+y", "-x+y");
            Calculate("(-x)-y", "-x-y", "-x-y");
            Calculate("(-x)*y", "-x*y", "-x*y");
            Calculate("(-x)/y", "-x/y", "-x/y");
            Calculate("(-x)^y");
            Calculate("(-x)√y");
            Calculate("(-x)!");
            Calculate("(-x)°");

            Calculate("(+2)-y", "+2-y", "2-y");
            Calculate("(-2)*y", "-2*y", "-2*y");
            Calculate("(-2)^y");

            Calculate("+2", "2");
            Calculate("-2");
            Calculate("x+2");
            Calculate("x-2");
            Calculate("x*2");
            Calculate("x/2");
            Calculate("x^2");
            Calculate("x√2");

            // Only the bracketed constant is folded: "x+(3-5)" prints "x+3-5" but evaluates to
            // "x+-2". Behind "-", "*", "/", "^" or "√" the bracket stays in the printed input.
            Calculate("x+(3-5)", "x+3-5", "x+-2");
            Calculate("x-(3-5)", "x-(3-5)", "x--2");
            Calculate("x*(3-5)", "x*(3-5)", "x*-2");
            Calculate("x/(3-5)", "x/(3-5)", "x/-2");
            Calculate("x^(3-5)", "x^(3-5)", "x^-2");
            Calculate("x√(3-5)", "x√(3-5)", "x√-2");

            Calculate("+ln(y)", "ln(y)");
            Calculate("-ln(y)");
            Calculate("x+ln(y)");
            Calculate("x-ln(y)");
            Calculate("x*ln(y)");
            Calculate("x/ln(y)");
            Calculate("x^ln(y)");
            Calculate("x√ln(y)");

            Calculate("+y*z", "y*z");
            Calculate("+y/z", "y/z");
            Calculate("+y^z", "y^z");
            Calculate("+y√z", "y√z");
            Calculate("+y!", "y!");
            Calculate("+y°", "y°");
            Calculate("-y*z");
            Calculate("-y/z");
            Calculate("-y^z");
            Calculate("-y√z");
            Calculate("-y!");
            Calculate("-y°");
            Calculate("x+y*z");
            Calculate("x+y/z");
            Calculate("x+y^z");
            Calculate("x+y√z");
            Calculate("x+y!");
            Calculate("x+y°");
            Calculate("x-y*z");
            Calculate("x-y/z");
            Calculate("x-y^z");
            Calculate("x-y√z");
            Calculate("x-y!");
            Calculate("x-y°");
            Calculate("x*y^z");
            Calculate("x*y√z");
            Calculate("x*y!");
            Calculate("x*y°");
            Calculate("x/y^z");
            Calculate("x/y√z");
            Calculate("x/y!");
            Calculate("x/y°");
            Calculate("x^y!");
            Calculate("x^y°");
            Calculate("x√y!");
            Calculate("x√y°");

            Calculate("x+(y*z)", "x+y*z", "x+y*z");
            Calculate("x*((y^z))", "x*y^z", "x*y^z");
            Calculate("x/(y!)", "x/y!", "x/y!");

            Calculate("x*(y+z)");
            Calculate("x^(y-z)");
            Calculate("x√(y/z)");

            // Runs of signs print as nested groups, "-(-(+-x!))", and evaluate by counting
            // minuses, so three give "-x!".
            Calculate("--+-x!", "-(-(+-x!))", "-x!");
            Calculate("++x", "++x", "x");
            Calculate("+-x", "+-x", "-x");
            Calculate("-+x", "-+x", "-x");
            Calculate("--x", "--x", "x");

            Calculate("+(+x)", "++x", "x");
            Calculate("+(-x)", "+-x", "-x");
            Calculate("-(+x)", "-+x", "-x");
            Calculate("-(-x)", "--x", "x");

            Calculate("+(y+z)", "+y+z", "y+z");
            Calculate("+(y-z)", "+y-z", "y-z");
            Calculate("-(y+z)");
            Calculate("-(y-z)");

            Calculate("x+(y+z)", "x+y+z", "x+y+z");
            Calculate("x+(y-z)", "x+y-z", "x+y-z");
            Calculate("x-(y+z)");
            Calculate("x-(y-z)");

            Calculate("x*(y*z)", "x*y*z", "x*y*z");
            Calculate("x*(y/z)", "x*y/z", "x*y/z");
            Calculate("x/(y*z)");
            Calculate("x/(y/z)");

            Calculate("x^y^z");
            Calculate("x^y√z");
            Calculate("x√y^z");
            Calculate("x√y√z");

            Calculate("x^(y^z)", "x^y^z", "x^y^z");
            Calculate("x^(y√z)", "x^y√z", "x^y√z");
            Calculate("x√(y^z)", "x√y^z", "x√y^z");
            Calculate("x√(y√z)", "x√y√z", "x√y√z");

            // After an operator a plus vanishes and "--" becomes "+". A minus after "*", "/", "^"
            // or "√" stays attached to its operand.
            Calculate("x++y", "x+y");
            Calculate("x-+y", "x-y");
            Calculate("x*+y", "x*y");
            Calculate("x/+y", "x/y");
            Calculate("x^+y", "x^y");
            Calculate("x√+y", "x√y");

            Calculate("x+-y", "x-y");
            Calculate("x--y", "x+y");
            Calculate("x*-y", "x*-y");
            Calculate("x/-y", "x/-y");
            Calculate("x^-y", "x^-y");
            Calculate("x√-y", "x√-y");

            // A sign before a bracket is kept in the printed input, with brackets added where the
            // operator needs them. The result drops pluses and cancels paired minuses, so
            // "x--(y+z)" evaluates to "x+y+z".
            Calculate("x++(y+z)", "x++y+z", "x+y+z");
            Calculate("x-+(y+z)", "x-(+y+z)", "x-(y+z)");
            Calculate("x+-+(y+z)", "x+-(+y+z)", "x-(y+z)");
            Calculate("x*+(y+z)", "x*(+y+z)", "x*(y+z)");
            Calculate("x/+(y+z)", "x/(+y+z)", "x/(y+z)");
            Calculate("x^+(y+z)", "x^(+y+z)", "x^(y+z)");
            Calculate("x√+(y+z)", "x√(+y+z)", "x√(y+z)");

            Calculate("x+-(y+z)", "x+-(y+z)", "x-(y+z)");
            Calculate("x--(y+z)", "x-(-(y+z))", "x+y+z");
            Calculate("x*-(y+z)", "x*(-(y+z))", "x*(-(y+z))");
            Calculate("x/-(y+z)", "x/(-(y+z))", "x/(-(y+z))");
            Calculate("x^-(y+z)", "x^(-(y+z))", "x^(-(y+z))");
            Calculate("x√-(y+z)", "x√(-(y+z))", "x√(-(y+z))");

            Calculate("x++(y-z)", "x++y-z", "x+y-z");
            Calculate("x-+(y-z)", "x-(+y-z)", "x-(y-z)");
            Calculate("x+-+(y-z)", "x+-(+y-z)", "x-(y-z)");
            Calculate("x*+(y-z)", "x*(+y-z)", "x*(y-z)");
            Calculate("x/+(y-z)", "x/(+y-z)", "x/(y-z)");
            Calculate("x^+(y-z)", "x^(+y-z)", "x^(y-z)");
            Calculate("x√+(y-z)", "x√(+y-z)", "x√(y-z)");

            Calculate("x+-(y-z)", "x+-(y-z)", "x-(y-z)");
            Calculate("x--(y-z)", "x-(-(y-z))", "x+y-z");
            Calculate("x*-(y-z)", "x*(-(y-z))", "x*(-(y-z))");
            Calculate("x/-(y-z)", "x/(-(y-z))", "x/(-(y-z))");
            Calculate("x^-(y-z)", "x^(-(y-z))", "x^(-(y-z))");
            Calculate("x√-(y-z)", "x√(-(y-z))", "x√(-(y-z))");

            Calculate("x++(y*z)", "x++y*z", "x+y*z");
            Calculate("x-+(y*z)", "x-(+y*z)", "x-y*z");
            Calculate("x+-+(y*z)", "x+-(+y*z)", "x-y*z");
            Calculate("x*+(y*z)", "x*(+y*z)", "x*y*z");
            Calculate("x/+(y*z)", "x/(+y*z)", "x/(y*z)");
            Calculate("x^+(y*z)", "x^(+y*z)", "x^(y*z)");
            Calculate("x√+(y*z)", "x√(+y*z)", "x√(y*z)");

            Calculate("x+-(y*z)", "x+-y*z", "x-y*z");
            Calculate("x--(y*z)", "x-(-y*z)", "x+y*z");
            Calculate("x*-(y*z)", "x*(-y*z)", "x*(-y*z)");
            Calculate("x/-(y*z)", "x/(-y*z)", "x/(-y*z)");
            Calculate("x^-(y*z)", "x^(-y*z)", "x^(-y*z)");
            Calculate("x√-(y*z)", "x√(-y*z)", "x√(-y*z)");

            Calculate("x++(y/z)", "x++y/z", "x+y/z");
            Calculate("x-+(y/z)", "x-(+y/z)", "x-y/z");
            Calculate("x+-+(y/z)", "x+-(+y/z)", "x-y/z");
            Calculate("x*+(y/z)", "x*(+y/z)", "x*y/z");
            Calculate("x/+(y/z)", "x/(+y/z)", "x/(y/z)");
            Calculate("x^+(y/z)", "x^(+y/z)", "x^(y/z)");
            Calculate("x√+(y/z)", "x√(+y/z)", "x√(y/z)");

            Calculate("x+-(y/z)", "x+-y/z", "x-y/z");
            Calculate("x--(y/z)", "x-(-y/z)", "x+y/z");
            Calculate("x*-(y/z)", "x*(-y/z)", "x*(-y/z)");
            Calculate("x/-(y/z)", "x/(-y/z)", "x/(-y/z)");
            Calculate("x^-(y/z)", "x^(-y/z)", "x^(-y/z)");
            Calculate("x√-(y/z)", "x√(-y/z)", "x√(-y/z)");

            Calculate("x++(y^z)", "x++y^z", "x+y^z");
            Calculate("x-+(y^z)", "x-(+y^z)", "x-y^z");
            Calculate("x+-+(y^z)", "x+-(+y^z)", "x-y^z");
            Calculate("x*+(y^z)", "x*(+y^z)", "x*y^z");
            Calculate("x/+(y^z)", "x/(+y^z)", "x/y^z");
            Calculate("x^+(y^z)", "x^(+y^z)", "x^y^z");
            Calculate("x√+(y^z)", "x√(+y^z)", "x√y^z");

            Calculate("x+-(y^z)", "x+-y^z", "x-y^z");
            Calculate("x--(y^z)", "x-(-y^z)", "x+y^z");
            Calculate("x*-(y^z)", "x*(-y^z)", "x*(-y^z)");
            Calculate("x/-(y^z)", "x/(-y^z)", "x/(-y^z)");
            Calculate("x^-(y^z)", "x^(-y^z)", "x^(-y^z)");
            Calculate("x√-(y^z)", "x√(-y^z)", "x√(-y^z)");

            Calculate("x++(y√z)", "x++y√z", "x+y√z");
            Calculate("x-+(y√z)", "x-(+y√z)", "x-y√z");
            Calculate("x+-+(y√z)", "x+-(+y√z)", "x-y√z");
            Calculate("x*+(y√z)", "x*(+y√z)", "x*y√z");
            Calculate("x/+(y√z)", "x/(+y√z)", "x/y√z");
            Calculate("x^+(y√z)", "x^(+y√z)", "x^y√z");
            Calculate("x√+(y√z)", "x√(+y√z)", "x√y√z");

            Calculate("x+-(y√z)", "x+-y√z", "x-y√z");
            Calculate("x--(y√z)", "x-(-y√z)", "x+y√z");
            Calculate("x*-(y√z)", "x*(-y√z)", "x*(-y√z)");
            Calculate("x/-(y√z)", "x/(-y√z)", "x/(-y√z)");
            Calculate("x^-(y√z)", "x^(-y√z)", "x^(-y√z)");
            Calculate("x√-(y√z)", "x√(-y√z)", "x√(-y√z)");

            Calculate("x++y/z", "x++y/z", "x+y/z");
            Calculate("x-+y/z", "x-(+y/z)", "x-y/z");
            Calculate("x+-+y/z", "x+-(+y/z)", "x-y/z");
            Calculate("x*+y/z", "x*+y/z", "x*y/z");
            Calculate("x/+y/z", "x/+y/z", "x/y/z");
            Calculate("x^+y/z", "x^+y/z", "x^y/z");
            Calculate("x√+y/z", "x√+y/z", "x√y/z");

            Calculate("x+-y/z", "x+-y/z", "x-y/z");
            Calculate("x--y/z", "x-(-y/z)", "x+y/z");
            Calculate("x*-y/z", "x*-y/z", "x*-y/z");
            Calculate("x/-y/z", "x/-y/z", "x/-y/z");
            Calculate("x^-y/z", "x^-y/z", "x^-y/z");
            Calculate("x√-y/z", "x√-y/z", "x√-y/z");

            Calculate("x^-y*z");
            Calculate("x^(-y*z)");

            // Repeated signs after "*" or "^" print as nested minus groups and reduce by parity in
            // the result. Two minuses give "x*y", three give "x*-y", and five before "(y*x)" give
            // "x*(-y*x)".
            Calculate("x*--y", "x*(--y)", "x*y");
            Calculate("x*--+y", "x*(-(-+y))", "x*y");
            Calculate("x*---y", "x*(-(--y))", "x*-y");
            Calculate("x*(-ln(y))", "x*-ln(y)", "x*-ln(y)");
            Calculate("x^---y/x", "x^(-(--y))/x", "x^-y/x");
            Calculate("x^---(y/x)", "x^(-(-(-y/x)))", "x^(-y/x)");
            Calculate("x*-----(y*x)", "x*(-(-(-(-(-y*x)))))", "x*(-y*x)");
            Calculate("x^-----(y*z)", "x^(-(-(-(-(-y*z)))))", "x^(-y*z)");
            Calculate("x^+++++y*z", "x^(+++++y)*z", "x^y*z");
            Calculate("x^-----y*z", "x^(-(-(-(--y))))*z", "x^-y*z");

            // Variables on again with 15 digits for the constant-folding and function cases below.
            _calculateVariables = true;
            _outputDigits = 15;

            // Sums of constants fold even at 10^-100, giving "1.24*10^-100". Adding 0 or
            // multiplying by 1 disappears, but a tiny nonzero constant or a factor like
            // 1.000000000001 is kept.
            Calculate("1.23*10^-100+0.01*10^-100", "1.24*10^-100");
            Calculate("0+x", "x");
            Calculate("1.23*10^-100+x", "1.23*10^-100+x");
            Calculate("0.000001+x", "0.000001+x");
            Calculate("1.23*10^-100-0.01*10^-100", "1.22*10^-100");
            Calculate("0-x", "-x");
            Calculate("1.23*10^-100-x", "1.23*10^-100-x");
            Calculate("0.000001-x", "0.000001-x");
            Calculate("1.23*10^-100*x", "1.23*10^-100*x");
            Calculate("1*x", "x");
            Calculate("1.000000000001*x", "1.000000000001*x");

            // Trigonometric Functions

            _angleMeasure = AngleMeasure.Radian;

            // Radians. cot(pi) and csc(pi) give "Error" where sin(pi) is 0, and asec and acsc of
            // 0.1 give "Error" for an argument below 1 in magnitude.
            Calculate("sin(pi)", "0");
            Calculate("cos(pi)", "-1");
            Calculate("tan(pi)", "0");
            Calculate("cot(pi)", "Error");
            Calculate("sec(pi)", "-1");
            Calculate("csc(pi)", "Error");
            Calculate("asin(0.1)", "0.10016742116156");
            Calculate("acos(0.1)", "1.47062890563334");
            Calculate("atan(0.1)", "0.099668652491162");
            Calculate("acot(pi)", "0.308169071115985");
            Calculate("asec(pi)", "1.24685021986292");
            Calculate("acsc(pi)", "0.323946106931981");
            Calculate("acot(0.1)", "1.47112767430374");
            Calculate("asec(0.1)", "Error");
            Calculate("acsc(0.1)", "Error");

            _angleMeasure = AngleMeasure.Degree;

            // Degrees. pi is read as about 3.14 degrees, so sin(pi) is about 0.0548 rather than 0,
            // and inverse functions return degrees, as with atan(0.1) ≈ 5.71.
            Calculate("sin(pi)", "0.05480366514879");
            Calculate("cos(pi)", "0.998497149863864");
            Calculate("tan(pi)", "0.054886150808003");
            // These two degree results are expected with one digit fewer than 15; the count is
            // restored right after each.
            _outputDigits = 14;
            Calculate("cot(pi)", "18.219532346112");
            _outputDigits = 15;
            Calculate("sec(pi)", "1.00150511209405");
            Calculate("csc(pi)", "18.246954784594");
            Calculate("asin(0.1)", "5.73917047726679");
            Calculate("acos(0.1)", "84.2608295227332");
            Calculate("atan(0.1)", "5.71059313749964");
            Calculate("acot(pi)", "17.6567871514129");
            _outputDigits = 14;
            Calculate("asec(pi)", "71.439255283104");
            _outputDigits = 15;
            Calculate("acsc(pi)", "18.5607447168962");

            _angleMeasure = AngleMeasure.Gradian;

            Calculate("sin(pi)", "0.049327995502524");
            Calculate("cos(pi)", "0.99878263343918");
            Calculate("tan(pi)", "0.049388118947032");
            // Gradians. 50 gradians is 45 degrees, so cot(50) is 1, and sec(50) and csc(50) are √2
            // ≈ 1.41421356237309.
            Calculate("cot(50)", "1");
            Calculate("sec(50)", "1.41421356237309");
            Calculate("csc(50)", "1.41421356237309");
            Calculate("asin(0.1)", "6.37685608585199");
            Calculate("acos(0.1)", "93.623143914148");
            Calculate("atan(0.1)", "6.34510348611071");
            Calculate("acot(pi)", "19.6186523904587");
            Calculate("asec(pi)", "79.3769503145598");
            Calculate("acsc(pi)", "20.6230496854402");

            // Mathematical Functions

            // Absolute value
            Calculate("abs(x)");
            // abs stays symbolic on variables and folds on numbers, including the difference 3-2.
            Calculate("abs(-x)");
            Calculate("abs(2)", "abs(2)", "2");
            Calculate("abs(-2)", "abs(-2)", "2");
            Calculate("abs(3-2)", "abs(3-2)", "1");

            // Greatest common divisor
            Calculate("gcd(0;0)", "0");
            // gcd ignores signs and treats 0 as neutral, so gcd(0;-2) is 2 and gcd(0;0) is 0. A
            // non-integer such as 12.5 gives "Error".
            Calculate("gcd(0;1)", "1");
            Calculate("gcd(1;0)", "1");
            Calculate("gcd(2;0)", "2");
            Calculate("gcd(0;2)", "2");
            Calculate("gcd(2;3)", "1");
            Calculate("gcd(12;18)", "6");
            Calculate("gcd(0;0)", "0");
            Calculate("gcd(0;-1)", "1");
            Calculate("gcd(-1;0)", "1");
            Calculate("gcd(-2;0)", "2");
            Calculate("gcd(0;-2)", "2");
            Calculate("gcd(-2;3)", "1");
            Calculate("gcd(12;-18)", "6");
            Calculate("gcd(x;y)");
            Calculate("gcd(12.5;18)", "Error");


            // Lowest common multiple
            Calculate("lcm(0;0)", "0");
            // lcm is 0 whenever an argument is 0 and positive otherwise, so lcm(-2;3) = 6. A
            // non-integer gives "Error".
            Calculate("lcm(0;1)", "0");
            Calculate("lcm(1;0)", "0");
            Calculate("lcm(2;0)", "0");
            Calculate("lcm(0;2)", "0");
            Calculate("lcm(2;3)", "6");
            Calculate("lcm(12;18)", "36");
            Calculate("lcm(0;0)", "0");
            Calculate("lcm(0;-1)", "0");
            Calculate("lcm(-1;0)", "0");
            Calculate("lcm(-2;0)", "0");
            Calculate("lcm(0;-2)", "0");
            Calculate("lcm(-2;3)", "6");
            Calculate("lcm(12;-18)", "36");
            Calculate("lcm(x;y)");
            Calculate("lcm(12.5;18)", "Error");

            // Factorize
            Calculate("s(fact(1104))", "2^4*3*23");
            // fact prints the prime factorisation with powers, as 1104 = 2^4 × 3 × 23. Negative
            // inputs gain a leading "-1*", 0 and -0 give "0", and non-integers give "Error".
            Calculate("fact(-0)", "0");
            Calculate("fact(-1)", "-1");
            Calculate("fact(-2)", "-1*2");
            Calculate("fact(-3)", "-1*3");
            Calculate("fact(-4)", "-1*2^2");
            Calculate("s(fact(-4))", "-1*2^2");
            Calculate("fact(-5)", "-1*5");
            Calculate("fact(-6)", "-1*2*3");
            Calculate("fact(-7)", "-1*7");
            Calculate("fact(-8)", "-1*2^3");
            Calculate("fact(-9)", "-1*3^2");
            Calculate("fact(-10)", "-1*2*5");
            Calculate("fact(-1104)", "-1*2^4*3*23");
            Calculate("fact(-1000020)", "-1*2^2*3*5*7*2381");
            Calculate("fact(-19547820)", "-1*2^2*3^2*5*131*829");
            Calculate("s(fact(-19547820))", "-1*2^2*3^2*5*131*829");
            Calculate("fact(-0.5)", "Error");
            Calculate("fact(-10.5)", "Error");
            Calculate("fact(0)", "0");
            Calculate("fact(1)", "1");
            Calculate("fact(2)", "2");
            Calculate("fact(3)", "3");
            Calculate("fact(4)", "2^2");
            Calculate("s(fact(4))", "2^2");
            Calculate("fact(5)", "5");
            Calculate("fact(6)", "2*3");
            Calculate("fact(7)", "7");
            Calculate("fact(8)", "2^3");
            Calculate("fact(9)", "3^2");
            Calculate("fact(10)", "2*5");
            Calculate("fact(1104)", "2^4*3*23");
            Calculate("fact(1000020)", "2^2*3*5*7*2381");
            Calculate("fact(19547820)", "2^2*3^2*5*131*829");
            Calculate("5*fact(1104)", "5*2^4*3*23");
            // After a number, fact multiplies implicitly and the number stays in front. As a
            // divisor, exponent or factorial operand, the factorised product is bracketed.
            Calculate("5fact(1104)", "5*fact(1104)", "5*2^4*3*23");
            Calculate("5*{fact[1104]}", "5*fact(1104)", "5*2^4*3*23");
            Calculate("5{fact[1104]}", "5*fact(1104)", "5*2^4*3*23");
            Calculate("s(5{fact[1104]})", "s(5*fact(1104))", "5*2^4*3*23");
            Calculate("s({fact[1104]}5)", "s(fact(1104)*5)", "5*2^4*3*23");
            Calculate("5/fact(1104)", "5/(2^4*3*23)");
            Calculate("5^fact(1104)", "5^(2^4*3*23)");
            Calculate("fact(1104)!", "(2^4*3*23)!");
            Calculate("s(fact(19547820))", "2^2*3^2*5*131*829");
            Calculate("fact(0.5)", "Error");
            CalculateWithError("fact(1104)+", E(ErrorType.SyntaxError, "+", 11, Resources.ErrorArgumentRightMissingOrInvalid));

            // bmi(1.83;76) = 76 / 1.83² = 76 / 3.3489 ≈ 22.6940189315895. With a variable argument
            // the call stays symbolic.
            Calculate("bmi(1.83;76)", "22.6940189315895");
            Calculate("bmi(a;76)", "bmi(a;76)");
            Calculate("bmi(a;b)", "bmi(a;b)");

            // Simplify

            Calculate("d((-x)^2;x)", "-2*-x");
            // The raw derivative keeps the chain-rule form "-2*-x"; wrapping it in s simplifies it
            // to "2*x".
            Calculate("s(d((-x)^2;x))", "2*x");

            Calculate("s(d(x^x;x))", "(ln(x)+1)*x^x");

            // Derivative of Trigonometric Functions

            Calculate("d(sin(x);x)", "cos(x)");
            // Derivatives of the six trigonometric functions and their inverses. Square roots
            // appear in the "√2" form, where the number after √ is the root index.
            Calculate("d(cos(x);x)", "-sin(x)");
            Calculate("d(tan(x);x)", "sec(x)^2");
            Calculate("d(cot(x);x)", "-csc(x)^2");
            Calculate("d(sec(x);x)", "sec(x)*tan(x)");
            Calculate("d(csc(x);x)", "-csc(x)*cot(x)");
            Calculate("d(asin(x);x)", "1/(1-x^2)√2");
            Calculate("d(acos(x);x)", "-1/(1-x^2)√2");
            Calculate("d(atan(x);x)", "1/(1+x^2)");
            Calculate("d(acot(x);x)", "-1/(1+x^2)");
            Calculate("d(asec(x);x)", "1/(x^2*(1-1/x^2)√2)");
            Calculate("d(acsc(x);x)", "-1/(x^2*(1-1/x^2)√2)");

            // With argument x^3, every derivative gains the chain factor 3*x^2.
            Calculate("d(sin(x^3);x)", "3*x^2*cos(x^3)");
            Calculate("d(cos(x^3);x)", "3*x^2*-sin(x^3)");
            Calculate("d(tan(x^3);x)", "3*x^2*sec(x^3)^2");
            Calculate("d(cot(x^3);x)", "3*x^2*(-csc(x^3)^2)");
            Calculate("d(sec(x^3);x)", "3*x^2*sec(x^3)*tan(x^3)");
            Calculate("d(csc(x^3);x)", "3*x^2*(-csc(x^3)*cot(x^3))");
            Calculate("d(asin(x^3);x)", "3*x^2/(1-(x^3)^2)√2");
            Calculate("d(acos(x^3);x)", "-3*x^2/(1-(x^3)^2)√2");
            Calculate("d(atan(x^3);x)", "3*x^2/(1+(x^3)^2)");
            Calculate("d(acot(x^3);x)", "-3*x^2/(1+(x^3)^2)");
            Calculate("d(asec(x^3);x)", "3*x^2/((x^3)^2*(1-1/(x^3)^2)√2)");
            Calculate("d(acsc(x^3);x)", "-3*x^2/((x^3)^2*(1-1/(x^3)^2)√2)");
            Calculate("s(d(acsc(x^3);x))", "-3*x^2/((-1/(x^3)^2+1)√2*(x^3)^2)");

            // A negated inner argument brings in the factor -a*3*x^2. For acsc the sign doubles to
            // "--a", which s resolves to a positive 3*a*x^2.
            Calculate("d(asec(-a*x^3-b);x)", "-a*3*x^2/((-a*x^3-b)^2*(1-1/(-a*x^3-b)^2)√2)");
            Calculate("d(acsc(-a*x^3-b);x)", "--a*3*x^2/((-a*x^3-b)^2*(1-1/(-a*x^3-b)^2)√2)");
            Calculate("s(d(asec(-a*x^3-b);x))", "-3*a*x^2/((-1/(-a*x^3-b)^2+1)√2*(-a*x^3-b)^2)");
            Calculate("s(d(acsc(-a*x^3-b);x))", "3*a*x^2/((-1/(-a*x^3-b)^2+1)√2*(-a*x^3-b)^2)");

            Calculate("d(acsc(-(-x)^-x);x)", "--(-x)^-x*(-1/-x*-x-ln(-x))/((-(-x)^-x)^2*(1-1/(-(-x)^-x)^2)√2)");
            Calculate("d(acsc(-asec(-x^x)^sec(-x^x));x)", "--asec(-x^x)^sec(-x^x)*(-x^x*(1/x*x+ln(x))/((-x^x)^2*(1-1/(-x^x)^2)√2)/asec(-x^x)*sec(-x^x)+ln(asec(-x^x))*-x^x*(1/x*x+ln(x))*sec(-x^x)*tan(-x^x))/((-asec(-x^x)^sec(-x^x))^2*(1-1/(-asec(-x^x)^sec(-x^x))^2)√2)");
            Calculate("s(d(acsc(-asec(-x^x)^sec(-x^x));x))", "asec(-x^x)^sec(-x^x)*(-ln(asec(-x^x))*(ln(x)+1)*sec(-x^x)*tan(-x^x)*x^x-(ln(x)+1)*sec(-x^x)*x^x/((-1/(-x^x)^2+1)√2*asec(-x^x)*(-x^x)^2))/((-1/(-asec(-x^x)^sec(-x^x))^2+1)√2*(-asec(-x^x)^sec(-x^x))^2)");

            // 13 digits for the integrals below. Their expected values are the exact integrals cut
            // to that precision: x from 0 to 1 gives 0.5, and x^2 gives 1/3 = 0.3333333333333.
            _outputDigits = 13;
            _outputValueBase = 10;

            // Numerical Integration

            Calculate("ids(x;0;1;x)", "0.5");
            Calculate("ida(x;0;1;x)", "0.5");
            Calculate("ids(x^2;0;1;x)", "0.3333333333333");
            Calculate("ida(x^2;0;1;x)", "0.3333333333333");
            Calculate("ida(x^3;0;1;x)", "0.25");
            Calculate("ida(x^4;0;1;x)", "0.2");
            Calculate("id(0.0003*x^3+0.0005*x^2-3;-1000;1000;x)", "327333.3333333");
            Calculate("id(x^x;0;1;x)", "0.7834305107121");
            // "a√b" is the b-th root of a, so 25√2 = 5. In the integrals "x√2" is therefore √x,
            // whose integral on [0,1] is 2/3.
            Calculate("25√2", "5");
            Calculate("id(log(x;x);0;1;x)", "1");
            Calculate("id(log(x;x);0.1;1;x)", "0.9");
            Calculate("id(x√2;0;1;x)", "0.6666666666667");
            Calculate("id(x√2;0;100000;x)", "21081851.06779");
            // The upper bound 1e-16 prints as "1*10^-16". The integral of √x up to it, 2/3 ×
            // (10^-16)^1.5, is 6.666666666667 × 10^-25.
            Calculate("id(x√2;0;0.0000000000000001;x)", "id(x√2;0;1*10^-16;x)", "6.666666666667*10^-25");
            Calculate("id(x^13;0;1;x)", "0.07142857142857");
            Calculate("id(x^22;0;1;x)", "0.04347826086956");
            Calculate("ids(abs(x^3);-2;2;x)", "8");

            // Settings reasserted before the trigonometric integrals, which start in radians.
            _calculateVariables = true;
            _outputDigits = 13;
            _outputValueBase = 10;

            _angleMeasure = AngleMeasure.Radian;

            // ida on abs(x^3) over [-2;2] is expected to differ from the exact 8 in the ninth
            // digit, while ids gives 8. sin over a full period leaves a residue near 10^-15
            // instead of 0.
            Calculate("ida(abs(x^3);-2;2;x)", "8.000000096811");
            Calculate("ids(sin(x);0;pi;x)", "2");
            Calculate("ida(sin(x);0;pi;x)", "2");
            Calculate("id(sin(x);0;2*pi;x)", "-1.234789795075*10^-15");

            _angleMeasure = AngleMeasure.Degree;

            // In degrees, the integral of sin from 0 to 180 is 2 × 180/π ≈ 114.5915590262.
            Calculate("ids(sin(x);0;180;x)", "114.5915590262");
            Calculate("ida(sin(x);0;180;x)", "114.5915590262");
            Calculate("id(sin(x);0;360;x)", "-4.355282684683*10^-14");

            // Hexadecimal output of the earlier integrals: 0.5 is "0.8#16" and 1/3 the repeating
            // "0.5555555555#16". Input constants and exponents are shown converted too, such as 13
            // as "D#16".
            _outputValueBase = 16;

            Calculate("id(x;0;1;x)", "id(x;0#16;1#16;x)", "0.8#16");
            Calculate("id(x^2;0;1;x)", "id(x^2#16;0#16;1#16;x)", "0.5555555555#16");
            Calculate("id(0.0003*x^3+0.0005*x^2-3;-1000;1000;x)", "id(0.0013A92A3055#16*x^3#16+0.0020C49BA5E3#16*x^2#16-3#16;-3E8#16;3E8#16;x)", "4FEA5.55555#16");
            Calculate("id(x^x;0;1;x)", "id(x^x;0#16;1#16;x)", "0.C88EE6E633#16");
            Calculate("id(x√2;0;0.0000000000000001;x)", "id(x√2#16;0#16;7.34ACA5F62#16*16^-14;x)", "C.E52C66706#16*16^-21");
            Calculate("id(x^13;0;1;x)", "id(x^D#16;0#16;1#16;x)", "0.1249249249#16");
            Calculate("id(x^22;0;1;x)", "id(x^16#16;0#16;1#16;x)", "0.0B21642C859#16");

            // Octal: 0.5 is "0.4#8", 1/3 repeats "25", and 1000 is "1750#8" (512 + 7·64 + 5·8).
            _outputValueBase = 8;

            Calculate("id(x;0;1;x)", "id(x;0#8;1#8;x)", "0.4#8");
            Calculate("id(x^2;0;1;x)", "id(x^2#8;0#8;1#8;x)", "0.25252525252525#8");
            Calculate("id(0.0003*x^3+0.0005*x^2-3;-1000;1000;x)", "id(0.00011651124301252#8*x^3#8+0.00020304467227433#8*x^2#8-3#8;-1750#8;1750#8;x)", "1177245.2525253#8");
            Calculate("id(x^x;0;1;x)", "id(x^x;0#8;1#8;x)", "0.62107346714312#8");
            Calculate("id(x√2;0;0.0000000000000001;x)", "id(x√2#8;0#8;1.6322545137304#8*8^-18;x)", "1.4712261463406#8*8^-27");
            Calculate("id(x^13;0;1;x)", "id(x^15#8;0#8;1#8;x)", "0.044444444444444#8");
            Calculate("id(x^22;0;1;x)", "id(x^26#8;0#8;1#8;x)", "0.026205441310262#8");

            // Binary with 12 digits: 0.5 is "0.1#2" and 13 is "1101#2".
            _outputDigits = 12;
            _outputValueBase = 2;

            Calculate("id(x;0;1;x)", "id(x;0#2;1#2;x)", "0.1#2");
            Calculate("id(x^2;0;1;x)", "id(x^10#2;0#2;1#2;x)", "0.010101010101010101010101010101010101011#2");
            Calculate("id(0.0003*x^3+0.0005*x^2-3;-1000;1000;x)", "id(1.00111010100100101010001100000101010101#2*2^-12*x^11#2+1.00000110001001001101110100101111000111#2*2^-11*x^10#2-11#2;-1111101000#2;1111101000#2;x)", "1001111111010100101.0101010101010101011#2");
            Calculate("id(x^x;0;1;x)", "id(x^x;0#2;1#2;x)", "0.11001000100011101110011011100110001101#2");
            Calculate("id(x√2;0;0.0000000000000001;x)", "id(x√10#2;0#2;1.11001101001010110010100101111101100011#2*2^-54;x)", "1.10011100101001011000110011001110000011#2*2^-81");
            Calculate("id(x^13;0;1;x)", "id(x^1101#2;0#2;1#2;x)", "0.000100100100100100100100100100100100100101#2");
            Calculate("id(x^22;0;1;x)", "id(x^10110#2;0#2;1#2;x)", "0.0000101100100001011001000010110010000101101#2");

            // One integral printed in all four bases with 11 digits.
            _outputDigits = 11;
            _outputValueBase = 10;

            Calculate("id(x√x;0;1;x)", "0.3534968007");

            _outputValueBase = 16;

            Calculate("id(x√x;0;1;x)", "id(x√x;0#16;1#16;x)", "0.5A7EC42E4#16");

            _outputValueBase = 8;

            Calculate("id(x√x;0;1;x)", "id(x√x;0#8;1#8;x)", "0.264773041344#8");

            _outputValueBase = 2;

            Calculate("id(x√x;0;1;x)", "id(x√x;0#2;1#2;x)", "0.0101101001111110110001000010111001001#2");

            _outputValueBase = 10;

            // Simplification

            Simplify("0+x", "x");
            // Simplify calls the "s" function directly and prints plain text. Its term order
            // differs from Calculate on "s(...)": here "x-1" gives "x+-1", while the Calculate
            // case just below gives "x-1".
            Simplify("x+0", "x");
            Simplify("1+x", "x+1");
            Simplify("x+1", "x+1");
            Simplify("0-x", "-x");
            Simplify("x-0", "x");
            Simplify("1-x", "-x+1");
            Simplify("x-1", "x+-1");
            Calculate("s(x-1)", "x-1");
            Simplify("x-(x/x)", "x+-1");
            Calculate("s(x-(x/x))", "s(x-x/x)", "x-1");

            // Products: zero factors collapse, unit factors vanish and signs move to the front, so
            // "x*-2+x*-3" collapses to "-x*5".
            Simplify("0*x", "0");
            Simplify("x*0", "0");
            Simplify("1*x", "x");
            Simplify("x*1", "x");
            Simplify("+1*x", "x");
            Simplify("-1*x", "-x");
            Simplify("(+1)*x", "x");
            Simplify("(-1)*x", "-x");
            Simplify("(+y/y)*x", "x");
            Simplify("(-y/y)*x", "-x");
            Simplify("x*+1", "x");
            Simplify("x*-1", "-x");
            Simplify("x*+2", "x*2");
            Simplify("2*x", "x*2");
            Simplify("x*-2", "-x*2");
            Simplify("x*-2+x*-3", "-x*5");
            Simplify("x*-2-x*-3", "x");
            Simplify("x*+2-x*-3", "x*5");
            Simplify("x*-y", "-x*y");
            Simplify("x*-y*2", "-x*y*2");
            Simplify("x*-y+x*-y*2", "-x*y*3");
            Simplify("x*-y-x*-y*2", "x*y");

            Simplify("0/x", "0");
            // Division by a literal zero reports ErrorDevideByZero at the "/". A denominator that
            // only simplifies to zero reports ErrorInfinityNaN with a null name.
            CalculateWithError("s(x/0)", E(ErrorType.MathError, "/", 3, Resources.ErrorDevideByZero));
            CalculateWithError("s(x/(x^2-x^2))", E(ErrorType.MathError, null, 0, Resources.ErrorInfinityNaN));

            Simplify("1/x", "1/x");
            Simplify("x/1", "x");
            Simplify("x/-1", "-x");
            // Division by a number becomes multiplication by its reciprocal: "x/-2" gives
            // "-x*0.5", and "x/-2+x/-5" gives -x × (0.5 + 0.2) = "-x*0.7".
            Simplify("2/x", "1/x*2");
            Simplify("x/-2", "-x*0.5");
            Simplify("x/-2+x/-5", "-x*0.7");
            Simplify("x/-2-x/-5", "-x*0.3");
            Simplify("x/-y", "-x/y");
            Simplify("x/-y/2", "-x/y*0.5");
            Simplify("x/-y+x/-y/2", "-x/y*1.5");
            Simplify("x/-y-x/-y/2", "-x/y*0.5");
            Simplify("x*-y/-z-x*y/z*2", "-x*y/z");
            Simplify("4*x/y/z+x/y/z", "x/(y*z)*5");
            Simplify("4*x/y/z*x/x+x/y/z", "x/(y*z)*5");
            Calculate("s(4*x/y/z*x/x+x/y/z)", "5*x/(y*z)");

            // Powers and quotients: exponent 0 gives 1, exponent 1 drops, and negative exponents
            // move into a denominator, so "x^-1" gives "1/x".
            Simplify("x^0", "1");
            Simplify("1^x", "1");
            Simplify("x^1", "x");
            Simplify("x/x", "1");
            Simplify("1/x*x*a", "a");
            Simplify("1/(x*y*x)", "1/(x^2*y)");

            Simplify("a", "a");
            Simplify("1/x", "1/x");
            Simplify("a/x", "a/x");
            Simplify("a*1/x", "a/x");
            Simplify("x^-1", "1/x");
            Simplify("a*x^-1", "a/x");
            Simplify("a^2", "a^2");
            Simplify("1/x^2", "1/x^2");
            Simplify("a^2/x^2", "a^2/x^2");
            Simplify("a^2*1/x^2", "a^2/x^2");
            // "x^2^-1" becomes the fraction exponent "x^(1/2)". Adding "x^(1/2)" does not merge in
            // Simplify output, while Calculate on "s(...)" gives "2*x^0.5".
            Simplify("x^2^-1", "x^(1/2)");
            Simplify("x^2^-1+x^(1/2)", "x^0.5+x^(1/2)");
            Calculate("s(x^2^-1+x^(1/2))", "2*x^0.5");
            Simplify("a^2*x^-2", "a^2/x^2");
            Simplify("a^2*x^-2^2", "a^2*x^(-2^2)");
            // Factors sort by name, and denominators collect into one bracket, so "1/y/x" gives
            // "1/(x*y)".
            Simplify("b*a", "a*b");
            Simplify("1/y/x", "1/(x*y)");
            Simplify("b*a/(y*x)", "a*b/(x*y)");
            Simplify("a*1/y*b*1/x", "a*b/(x*y)");
            Simplify("y^-2*x^-1", "1/(x*y^2)");
            Simplify("a*x^-1*b*y^-1", "a*b/(x*y)");
            Simplify("b*a*a*b^2", "a^2*b^3");
            Simplify("1/y/x/y*1/x/x", "1/(x^3*y^2)");
            Simplify("1/x*b*a*a/(y^2*x)*b*b", "a^2*b^3/(x^2*y^2)");
            Simplify("a^2*1/y^2*b^2*1/x^2", "a^2*b^2/(x^2*y^2)");
            Simplify("y^-2*x^-3", "1/(x^3*y^2)");
            Simplify("a^2*x^-1^2*b^2*y^-2*b", "a^2*b^3/(x*y^2)");
            Simplify("x-x-x*-3", "x*3");
            Simplify("1/x^2*x^-3", "1/x^5");
            Simplify("1/x^5+x^-5", "1/x^5*2");
            Calculate("s(1/x^5+x^-5)", "2/x^5");
            Simplify("2/x^5+2*x^-5", "1/x^5*4");
            Calculate("s(2/x^5+2*x^-5)", "4/x^5");
            Simplify("2*x^5+x^5*2", "x^5*4");
            Calculate("s(2*x^5+x^5*2)", "4*x^5");
            // An exponent that reduces to zero only after simplifying, y/y^2*y-1, still cancels
            // the whole term.
            Calculate("s(-2*x^(y/y^2*y-1)+2)", "0");
            Simplify("2-2*x^(y/y^2*y-1)", "0");
            Calculate("s(2-2*x^(y/y^2*y-1))", "0");
            Calculate("s(x^(2*x^0-2*x^(y/y^2*y-1)))", "1");
            Simplify("a*a/i*c/x*x*z+a*a/i*c/x*x*z", "a^2*c*z/i*2");
            Calculate("s(a*a/i*c/x*x*z+a*a/i*c/x*x*z)", "2*a^2*c*z/i");

            Simplify("x*-2", "-x*2");

            // Three factors of -1 leave one minus inside the sine, and "+0" disappears.
            Simplify("sin(x*-1*-1*-1)+0", "sin(-x)");
            Calculate("s(x*-1)", "-x");
            Simplify("x*-1-c/c", "-x+-1");
            Calculate("s(x*-1-c/c)", "-x-1");
            Simplify("x*-2+0", "-x*2");
            Simplify("x*-1+x*-1+x*-1", "-x*3");
            Calculate("s(x*-1)", "-x");
            Simplify("x*-1+0-x", "-x*2");
            Simplify("x*-5+0-x*5", "-x*10");
            Simplify("x^-1*1/x", "1/x^2");
            Simplify("x^-5*1/x^5", "1/x^10");
            Simplify("x^-1+1/x", "1/x*2");
            Simplify("x^-5+1/x^5", "1/x^5*2");
            Simplify("x^0", "1");
            Simplify("sin(x*1)+0", "sin(x)");
            Simplify("x^-2+2/x", "1/x*2+1/x^2");
            Simplify("x*-1+0", "-x");
            Simplify("x-x", "0");
            Simplify("x*-1+2*x", "x");
            Simplify("-x+2*x", "x");
            Simplify("-x*-1+2*x", "x*3");
            // Constant sums fold completely, and like terms merge with counted coefficients. Mixed
            // terms sort with the constant last, so "x+3+x" gives "x*2+3".
            Simplify("2+2+2", "6");
            Simplify("-4-3+2-1", "-6");
            Simplify("x+x", "x*2");
            Simplify("x+3+x", "x*2+3");
            Simplify("x^-1*x^1/1", "1");
            Simplify("x^2*x^1/1", "x^3");
            Simplify("x+x-x-x-x+y+y-y-y-y-y", "-x-y*2");
            Simplify("x+x-x-x-x+y*z+y*z-y*z-y*z-y*z", "-x-y*z");
            Simplify("b+2*b+x+x-x-x-x+y*z+y*z-y*z-y*z-y*z-y*z+a", "a+b*3-x-y*z*2");
            Calculate("s(b+2*b+x+x-x-x-x+y*z+y*z-y*z-y*z-y*z-y*z+a)", "a+3*b-x-2*y*z");
            // Sine arguments are simplified before terms are compared, so both terms become
            // sin(x+1)/cos(y) and add up to a factor 2.
            Simplify("sin(2*x+x^(2*x^0-2*x^(y/y^2*y-1))-x)/cos(y)+sin(x*x*x^-2+x)/cos(y)", "sin(x+1)/cos(y)*2");
            Simplify("(2^2)^x/4^x*2", "(2^2)^x/4^x*2");
            Calculate("s(log(16;2*((x^2/x^2*2)^(2*x^2/x^2))^x/4^x))", "log(16;2*4^x/4^x)");

            // "-x*-2" is rewritten, but "(-x)^2" is left as it is.
            Calculate("s(-x*-2)", "2*x");
            Calculate("s((-x)^2)", "(-x)^2");

            Calculate("s(x+x)", "2*x");
            Calculate("s(2*x+x)", "3*x");
            Calculate("s(x+3*x)", "4*x");
            Calculate("s(2*x+3*x)", "5*x");
            Calculate("s(2*x+x*3)", "5*x");
            Calculate("s(x-x)", "0");
            Calculate("s(2*x-x)", "x");
            Calculate("s(x-3*x)", "-2*x");
            Calculate("s(2*x-3*x)", "-x");
            Calculate("s(-x+x)", "0");
            Calculate("s(-2*x+x)", "-x");
            Calculate("s(-x+3*x)", "2*x");
            Calculate("s(-2*x+3*x)", "x");
            Calculate("s(-x-x)", "-2*x");
            Calculate("s(-2*x-x)", "-3*x");
            Calculate("s(-x-3*x)", "-4*x");
            Calculate("s(-2*x-3*x)", "-5*x");
            Calculate("s(x*y+x*y)", "2*x*y");
            Calculate("s(2*x*y+x*y)", "3*x*y");
            Calculate("s(x*y+3*x*y)", "4*x*y");
            Calculate("s(2*x*y+y*3*x)", "5*x*y");
            Calculate("s(x*2*x*y)", "2*x^2*y");
            Calculate("s(x*2*x*y+x*2*x*y)", "4*x^2*y");
            Calculate("s(x*2*x*y+2*y*x^2)", "4*x^2*y");
            Calculate("s(x*2*x*y+y*3*x^2)", "5*x^2*y");
            Calculate("s(z*x*2*x*1/z*y*z^3+z*y*3*x^2*z*z*2)", "8*x^2*y*z^3");
            Calculate("s(z*x*2*x*z^(-1)*y*z^3+z*y*3*x^2*z*z*2)", "s(z*x*2*x*z^-1*y*z^3+z*y*3*x^2*z*z*2)", "8*x^2*y*z^3");

            // Subtracted brackets pass their sign through nested levels, so "-(k+l-(-m+n-o))"
            // gives "-k-l-m+n-o".
            Calculate("s(i+j-(k+l-m))", "i+j-k-l+m");
            Calculate("s(i+j-(k+l-(-m+n-o)))", "i+j-k-l-m+n-o");
            Calculate("s(i+(j-k)-(-(l))-(-(m+n)-o))", "s(i+j-k--l-(-(m+n)-o))", "i+j-k+l+m+n+o");
            Calculate("s(-(i+j-k)-(l-m+n))", "-i-j+k-l+m-n");
            Calculate("s(i+j*(k+k+k)-(-l-m+1-(2+3))+n)", "i+3*j*k+l+m+n+4");
            Calculate("s(i+j*(k+k+k)-(-l-m+1-(2+3))+n+j*(k-k))", "i+3*j*k+l+m+n+4");

            // Bracketed sums are summed inside and equal products merge: (2j)·(3k) twice gives
            // 12*j*k.
            Calculate("s((j+j)*(k+k+k)+(j+j)*(k+k+k))", "12*j*k");
            Calculate("s((j+j/j*j)*(k^2+k+k)+4*j*(k^2+k+k))", "6*j*(k^2+2*k)");
            Calculate("s(j+j*x^-1*x)", "2*j");
            Calculate("s(j+sin(2*x^2)/sin(x*x+x*x)*j)", "2*j");
            Calculate("s((j+sin(2*x^2)/sin(x*x+x*x)*j)*(k^2+k+k)+4*j*(k^2+k+k))", "6*j*(k^2+2*k)");
            Calculate("s(x^(-(x/x)))", "s(x^(-x/x))", "1/x");
            Calculate("s(sin((x^2-x^(-(x/x))*x^3+1)^x*x+x)+sin(x*2))", "s(sin((x^2-x^(-x/x)*x^3+1)^x*x+x)+sin(x*2))", "2*sin(2*x)");
            Calculate("s(sin((x^2-x^(-(x/x))*x^3+1+(x-x))^x*x+x)+sin(x*2))", "s(sin((x^2-x^(-x/x)*x^3+1+x-x)^x*x+x)+sin(x*2))", "2*sin(2*x)");
            Calculate("s(k*k^(2+2))", "k^5");
            Calculate("s(k*i*k^(2+2)+k^-2*i^-1*k*i^2*k^6)", "2*i*k^5");
            Calculate("s(j*(k+k+k)+j*(3*k))", "s(j*(k+k+k)+j*3*k)", "6*j*k");
            Calculate("s(i+j*(k+k+k)-(-l-m+1-(2+3))+n+j*(3*k))", "s(i+j*(k+k+k)-(-l-m+1-(2+3))+n+j*3*k)", "i+6*j*k+l+m+n+4");

            Calculate("s(-(i+j-i)-(j-i+i))", "-2*j");

            Calculate("s(a+b*(2*i+3*j+2*j)+b*(-j+7*j+2*i-j))", "a+2*b*(2*i+5*j)");

            // Quotients cancel across numerator and denominator, and polynomials order by rising
            // power with the constant last.
            Calculate("s((x+2*x)/x)", "3");
            Calculate("s(x^4+x^1+x^3+x^2-3)", "x+x^2+x^3+x^4-3");
            Calculate("s(x^4+x^1+x^3+x^2+3)", "x+x^2+x^3+x^4+3");
            Calculate("s(i*j/(k*l/m))", "i*j*m/(k*l)");
            Calculate("s(i*j/(k*l/(1/m*n/o)))", "i*j*n/(k*l*m*o)");
            Calculate("s(i*(j/k)/(1/(l))/(1/(m*n)/o))", "s(i*j/k/(1/l)/(1/(m*n)/o))", "i*j*l*m*n*o/k");
            Calculate("s(1/(i*j/k)/(l/m*n))", "k*m/(i*j*l*n)");
            Calculate("s(1/(i*j/i)/(j/i*i))", "1/j^2");

            Calculate("s(2*x)", "2*x");
            Calculate("s(x*x)", "x^2");
            Calculate("s(x^2*x)", "x^3");
            Calculate("s(x*x^3)", "x^4");
            Calculate("s(x^2*x^3)", "x^5");

            Calculate("s(-x^2)", "-x^2");

            Calculate("s(x/x)", "1");
            Calculate("s(x^2/x)", "x");
            Calculate("s(x/x^3)", "1/x^2");
            Calculate("s(x^2/x^3)", "1/x");
            Calculate("s(1/x*x)", "1");
            Calculate("s(1/x^2*x)", "1/x");
            Calculate("s(1/x*x^3)", "x^2");
            Calculate("s(1/x^2*x^3)", "x");
            Calculate("s(1/x/x)", "1/x^2");
            Calculate("s(1/x^2/x)", "1/x^3");
            Calculate("s(1/x/x^3)", "1/x^4");
            Calculate("s(1/x^2/x^3)", "1/x^5");

            Calculate("s(x^(-1)/x)", "s(x^-1/x)", "1/x^2");
            Calculate("s(x^(-2)/x)", "s(x^-2/x)", "1/x^3");
            Calculate("s(x^(-1)/x^3)", "s(x^-1/x^3)", "1/x^4");
            Calculate("s(x^(-2)/x^3)", "s(x^-2/x^3)", "1/x^5");

            Calculate("s(1/(1/x))", "x");
            Calculate("s(1/(1/(1/x)))", "1/x");
            Calculate("s(1/(x/x))", "1");
            Calculate("s(1/(x/(x/x)))", "1/x");
            Calculate("s(1/1/x)", "1/x");
            Calculate("s(1/1/1/x)", "1/x");
            Calculate("s(1/x/x)", "1/x^2");
            Calculate("s(1/x/x/x)", "1/x^3");
            Calculate("s(1/x^(-2)/x^3)", "s(1/x^-2/x^3)", "1/x");
            Calculate("s(1/x^(-2)*1/x^-3)", "s(1/x^-2*1/x^-3)", "x^5");
            Calculate("s((x+2)*(x+2)^3)", "(x+2)^4");
            Calculate("s((x+2)^2*(x+2)^3)", "(x+2)^5");
            Calculate("s(1/(x+2)^2*(x+2)^3)", "x+2");
            Calculate("s(1/(x+x*x/x*x)^2*(x*x*x/x+x)^3)", "x+x^2");

            Calculate("s(d((x^2)^(x^2);x))", "s(d((x^2)^x^2;x))", "(2*ln(x^2)*x+2*x)*(x^2)^x^2");
            Calculate("s(d((x^x)^(x^x);x))", "s(d((x^x)^x^x;x))", "((ln(x)+1)*ln(x^x)*x^x+(ln(x)+1)*x^x)*(x^x)^x^x");
            Calculate("s(d(x^x;x))", "(ln(x)+1)*x^x");

            // Sine arguments that simplify to the same term combine, so sin(x+x)+sin(x*2) is
            // 2*sin(2*x) and their quotient is 1.
            Calculate("s(sin(x+x)+sin(x*2))", "2*sin(2*x)");
            Calculate("s(sin(x+x)-sin(x*2))", "0");
            Calculate("s(sin(x+x)*sin(x*2))", "sin(2*x)^2");
            Calculate("s(sin(x+x)/sin(x*2))", "1");
            Calculate("s(sin(x+x+x)/sin(x*3))", "1");

            Calculate("s(sin(x-x)+sin(x/2-0.5*x))", "0");
            Calculate("s(sin(x-x)-sin(x/2-0.5*x))", "0");
            Calculate("s(sin(x-x)*sin(x/2-0.5*x))", "0");
            Calculate("s(sin(x-x-x)+sin(x/2-1.5*x))", "2*sin(-x)");
            Calculate("s(sin(x-x-x)-sin(x/2-1.5*x))", "0");
            Calculate("s(sin(x-x-x)*sin(x/2-1.5*x))", "sin(-x)^2");
            Calculate("s(sin(x-x-x)/sin(x/2-1.5*x))", "1");

            Calculate("s(sin(x*x)+sin(x^2))", "2*sin(x^2)");
            Calculate("s(sin(x*x)-sin(x^2))", "0");
            Calculate("s(sin(x*x)*sin(x^2))", "sin(x^2)^2");
            Calculate("s(sin(x*x)/sin(x^2))", "1");
            Calculate("s(sin(x*x*x)/sin(x^3))", "1");
            Calculate("s(sin(x*x/x)/sin(x^-1*x^2))", "1");

            // Polynoms

            Calculate("s(2*b+x^3+z*i*3+a+x^2+j^2+h^3+x^4+3)", "a+2*b+h^3+3*i*z+j^2+x^2+x^3+x^4+3");
            // Polynomial terms order by variable name with the constant last; a*sin(x) sorts after
            // a.
            Calculate("s(2*b+x^3+z*i*3+a*sin(x)+a+x^2+j^2+a*sin(x)+h^3+x^4+3)", "a+2*a*sin(x)+2*b+h^3+3*i*z+j^2+x^2+x^3+x^4+3");
            // Like terms in several spellings merge with summed coefficients: 1 + 1 + 2 + 2 + 2 +
            // 2·3 = 14.
            Calculate("s(a*sin(x)+a*sin(x)+a*2*sin(x)+a*sin(x)*2+2*a*sin(x)+2*a*sin(x)*3)", "14*a*sin(x)");

            // Pseudo-Spline-Function and others

            Calculate("s((sin(x*x)*y+{y}t)/(y^2*t/y+y*sin((x^3)/x)))", "s((sin(x*x)*y+y*t)/(y^2*t/y+y*sin(x^3/x)))", "1");
            Calculate("s(sin(x^2)/sin(x*x))", "1");
            Calculate("s((2*t-t)/t)", "1");
            Calculate("s(    (sin(x-x-x)*45/sin(2*x-3*x)/sin(x/2-1.5*x)*sin(-x))    /   (5*sin(x-x-x)/sin(x/2-1.5*x)*9)  )", "s(sin(x-x-x)*45/sin(2*x-3*x)/sin(x/2-1.5*x)*sin(-x)/(5*sin(x-x-x)/sin(x/2-1.5*x)*9))", "1");

            // Simplify and calculate same terms multiple times for match divide zero errors (type 0/0, by using calculation states. only simplifying the term leads to 1 not Error)
            Simplify("sin(x-x)/sin(x-x)", "1");
            // Calculate must still report the zero divisor. The CalculateWithError repeat pins the
            // single error to the "/" inside s at position 10.
            Calculate("s(sin(x-x)/sin(x-x))", "Error");
            CalculateWithError("s(sin(x-x)/sin(x-x))", E(ErrorType.MathError, "/", 10, Resources.ErrorDevideByZero));

            // Simplify and calculate same terms multiple times for match divide zero errors (type 0/0, by using calculation states. only simplifying the term leads to 1 not Error)
            Simplify("sin(x-x)/sin(x/x-1)", "1");
            Calculate("s(sin(x-x)/sin(x/x-1))", "Error");
            CalculateWithError("s(sin(x-x)/sin(x/x-1))", E(ErrorType.MathError, "/", 10, Resources.ErrorDevideByZero));

            // Both sine arguments reduce to zero here, yet the expected results differ: the
            // 3*x-3*x numerator gives "1", while the x-x numerator over the same denominator gives
            // "0" with no error.
            Simplify("sin(3*x-3*x)/sin(x/2-0.5*x)", "1");
            Calculate("s(sin(3*x-3*x)/sin(x/2-0.5*x))", "1");

            Simplify("sin(x-x)/sin(x/2-0.5*x)", "1");
            Calculate("s(sin(x-x)/sin(x/2-0.5*x))", "0");
            CalculateWithError("s(sin(x-x)/sin(x/2-0.5*x))"); // No double errors
        }

        /// <summary>
        /// Parses value in fromBase with Base.DoubleFromBase, ignores the exactness flag and checks
        /// the resulting double like the numeric overload.
        /// </summary>
        static void DoubleToBase(string value, int fromBase, int toBase, int digits, string expected, int expectedExponent)
        {
            bool isExact;
            DoubleToBase(Base.DoubleFromBase(value, fromBase, out isExact), toBase, digits, expected, expectedExponent);
        }

        /// <summary>
        /// Formats value with Base.DoubleToBase, which returns the digit text and reports the
        /// exponent separately. Both must match expected and expectedExponent.
        /// </summary>
        static void DoubleToBase(double value, int toBase, int digits, string expected, int expectedExponent)
        {
            int exponent;

            string result = Base.DoubleToBase(value, toBase, digits, out exponent);

            // The index in the digit alphabet is the numeric value of the final character, up to F
            // for base 16; any other final character gives -1.
            int resultLastChar = "0123456789ABCDEF".IndexOf(result[result.Length - 1]);

            int expectedLastChar = "0123456789ABCDEF".IndexOf(expected[expected.Length - 1]);

            // Accepts a result whose last digit is exactly one above the expected last digit at
            // the same length and exponent, for example expected "1.234" and result "1.235". This
            // absorbs a last-digit rounding difference.
            if (expected.Length == result.Length && expectedLastChar == resultLastChar - 1 && expectedExponent == exponent)
            {
                return;
            }

            // Otherwise text and exponent must both match. The failure message joins each pair
            // with "E", for example "1.235E-11".
            if (!Base.XEquals(expected, result) || expectedExponent != exponent)
            {
                TestException.Throw("DoubleToBase Value (Digits: " + digits + ")", expected + "E" + expectedExponent, result + "E" + exponent);
            }
        }

        /// <summary>
        /// '|' in each argument marks the cursor. The term must contain one, since IndexOf would
        /// return -1 and Remove would throw.
        /// </summary>
        static void MoveLeftRight(string term, string expectedMoveLeft, string expectedMoveRight)
        {
            int index = term.IndexOf('|');

            // Removing the marker leaves the plain term. The index still points at the same place,
            // because nothing before the marker moved.
            term = term.Remove(term.IndexOf('|'), 1);

            Editor editor = new Editor();

            editor.Insert(term);
            // The cursor is set after Insert, so the index refers to text already in the editor.
            editor.CursorIndex = index;

            editor.MoveLeft();

            // Reinserting '|' at the new CursorIndex in editor.Term gives the same notation as the
            // expected strings.
            string result = editor.Term.Insert(editor.CursorIndex, "|");

            if (!Base.XEquals(expectedMoveLeft, result))
            {
                TestException.Throw("MoveLeft", expectedMoveLeft, result);
            }

            // A fresh editor, so the right move starts from the original position rather than from
            // where MoveLeft left the cursor.
            editor = new Editor();

            editor.Insert(term);
            editor.CursorIndex = index;

            editor.MoveRight();

            result = editor.Term.Insert(editor.CursorIndex, "|");

            if (!Base.XEquals(expectedMoveRight, result))
            {
                TestException.Throw("MoveRight", expectedMoveRight, result);
            }
        }

        /// <summary>
        /// Loads term into a fresh editor and compares its marked-up form with expected.
        /// </summary>
        static void GetTermWithPlaceholders(string term, string expected)
        {
            Editor editor = new Editor();

            editor.Insert(term);

            string result = editor.GetTermWithPlaceholders();

            if (!Base.XEquals(expected, result))
            {
                TestException.Throw("GetTermWithPlaceholders", expected, result);
            }
        }

        /// <summary>
        /// Copies the static settings like Calculate, parses term, passes the tree to the Simplify
        /// method of the "s" entry in calculator.Functions and prints the result as plain text.
        /// calculator.Calculate is never called, so expected strings here can differ from Calculate
        /// on "s(...)".
        /// </summary>
        static void Simplify(string term, string expected)
        {
            Calculator calculator = new Calculator();
            calculator.CalculateVariables = _calculateVariables;
            calculator.AngleMeasure = _angleMeasure;
            calculator.OutputDigits = _outputDigits;
            calculator.OutputDigits2 = _outputDigits;
            calculator.OutputDigitsCalculation = _outputDigits;
            calculator.OutputValueBase = _outputValueBase;

            Tree tree = calculator.CreateCalculationTree(term);
            calculator.CreateTermString(tree, OutputType.Mathematica);

            // The cast throws InvalidCastException if the "s" entry is not a
            // Functions.Simplification.
            Tree simplified = ((Functions.Simplification)calculator.Functions["s"]).Simplify(tree);
            calculator.CreateTermString(simplified, OutputType.Mathematica);

            string result = calculator.CreateTermString(simplified, OutputType.String);

            if (!Base.XEquals(expected, result))
            {
                TestException.Throw("Simplify: " + term, expected, result);
            }
        }

        /// <summary>
        /// The one-argument form expects the input to print unchanged and to evaluate to itself.
        /// The two-argument forms expect unchanged printing and the given result, and the
        /// three-argument forms set both.
        /// </summary>
        static void Calculate(string term)
        {
            Calculate(term, term, term, OutputType.String);
        }

        static void Calculate(string term, string expectedCalculation)
        {
            Calculate(term, term, expectedCalculation, OutputType.String);
        }

        static void Calculate(string term, string expectedOutput, string expectedCalculation)
        {
            Calculate(term, expectedOutput, expectedCalculation, OutputType.String);
        }

        /// <summary>
        /// Same three shapes with String2D output.
        /// </summary>
        static void Calculate2D(string term)
        {
            Calculate(term, term, term, OutputType.String2D);
        }

        static void Calculate2D(string term, string expectedCalculation)
        {
            Calculate(term, term, expectedCalculation, OutputType.String2D);
        }

        static void Calculate2D(string term, string expectedOutput, string expectedCalculation)
        {
            Calculate(term, expectedOutput, expectedCalculation, OutputType.String2D);
        }

        /// <summary>
        /// Same three shapes with Mathematica output.
        /// </summary>
        static void CalculateM(string term)
        {
            Calculate(term, term, term, OutputType.Mathematica);
        }

        static void CalculateM(string term, string expectedCalculation)
        {
            Calculate(term, term, expectedCalculation, OutputType.Mathematica);
        }

        static void CalculateM(string term, string expectedOutput, string expectedCalculation)
        {
            Calculate(term, expectedOutput, expectedCalculation, OutputType.Mathematica);
        }

        /// <summary>
        /// Parses term twice into two trees with one Calculator, prints both, then evaluates both.
        /// Each print is checked against expectedOutput and each result against
        /// expectedCalculation. Evaluating the second tree after the first exposes any state the
        /// Calculator keeps between calls, and each failure names the stage that differed.
        /// </summary>
        static void Calculate(string term, string expectedOutput, string expectedCalculation, OutputType outputType)
        {
            Calculator calculator = new Calculator();
            // The three digit properties all receive _outputDigits.
            calculator.CalculateVariables = _calculateVariables;
            calculator.AngleMeasure = _angleMeasure;
            calculator.OutputDigits = _outputDigits;
            calculator.OutputDigits2 = _outputDigits;
            calculator.OutputDigitsCalculation = _outputDigits;
            calculator.OutputValueBase = _outputValueBase;

            Tree tree = calculator.CreateCalculationTree(term);

            string result = calculator.CreateTermString(tree, outputType);

            if (!Base.XEquals(expectedOutput, result))
            {
                TestException.Throw("Output", expectedOutput, result);
            }

            // The second tree is parsed and printed before either tree is evaluated; only its
            // calculation runs after the first one.
            Tree tree2 = calculator.CreateCalculationTree(term);

            string result2 = calculator.CreateTermString(tree2, outputType);

            if (!Base.XEquals(expectedOutput, result2))
            {
                TestException.Throw("Output 2", expectedOutput, result2);
            }

            Tree calculation = calculator.Calculate(tree);

            CheckTreeForSameItems1(tree, calculation);

            result = calculator.CreateTermString(calculation, outputType);

            if (!Base.XEquals(expectedCalculation, result))
            {
                TestException.Throw("Calculated Output", expectedCalculation, result);
            }

            Tree calculation2 = calculator.Calculate(tree2);

            CheckTreeForSameItems1(tree2, calculation2);

            result2 = calculator.CreateTermString(calculation2, outputType);

            if (!Base.XEquals(expectedCalculation, result2))
            {
                TestException.Throw("Calculated Output 2", expectedCalculation, result2);
            }
        }

        /// <summary>
        /// Uses a Calculator with default settings except CalculateVariables, which is switched
        /// off, so none of the static fields apply. Errors gathered by Calculate and
        /// FindInvalidValues must match expectedErrors in count and, by index, in Type, Name,
        /// Position and Text. With no expected errors it passes only when calculator.Errors is
        /// empty.
        /// </summary>
        static void CalculateWithError(string term, params Error[] expectedErrors)
        {
            Calculator calculator = new Calculator();
            calculator.CalculateVariables = false;

            Tree tree = calculator.CreateCalculationTree(term);

            Tree calculation = calculator.Calculate(tree);

            // FindInvalidValues runs on the result before the count check, so any errors it adds
            // are counted too.
            calculator.FindInvalidValues(calculation);

            CheckTreeForSameItems1(tree, calculation);

            // The count is checked first, so the loop below can index expectedErrors for every
            // collected error.
            if (expectedErrors.Length != calculator.Errors.Count)
            {
                TestException.Throw("Error Count", expectedErrors.Length.XToString(), calculator.Errors.Count.XToString());
            }

            for (int index = 0; index < calculator.Errors.Count; index++)
            {
                Error error = calculator.Errors[index];
                Error expectedError = expectedErrors[index];

                if (expectedError.Type != error.Type || !Base.XEquals(expectedError.Name, error.Name) || expectedError.Position != error.Position || !Base.XEquals(expectedError.Text, error.Text))
                {
                    TestException.Throw("Error[" + index + "]", expectedError.ToErrorString(), error.ToErrorString());
                }
            }
        }

        static void CheckTreeForSameItems1(Tree tree1, Tree tree2)
        {
        }

        /// <summary>
        /// Walks every node of tree2 and throws if one is tree1 itself or shares tree1's Term. Only
        /// the root of tree1 is compared, not its children.
        /// </summary>
        static void CheckTreeForSameItems2(Tree tree1, Tree tree2)
        {
            if (tree1 == tree2)
            {
                TestException.Throw("Tree 1 and Tree 2 have a same reference");
            }

            if (tree1.Term == tree2.Term)
            {
                TestException.Throw("Tree 1 and Tree 2 have a same term reference");
            }

            for (int index = 0; index < tree2.Count; index++)
            {
                CheckTreeForSameItems2(tree1, tree2[index]);
            }
        }

        /// <summary>
        /// Shorthand the error cases use to build an expected Error.
        /// </summary>
        static Error E(ErrorType type, string name, int position, string text)
        {
            return new Error(type, name, position, text);
        }
    }
}
