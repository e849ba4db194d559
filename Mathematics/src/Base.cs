/*
 * Converts doubles to and from digit strings in bases up to 16, shows a double's raw mantissa
 * bits, and adds string, char and number helpers. DoubleToBase collects up to about sixteen
 * decimal digits' worth of base digits, rounds them to the requested precision, and then places
 * the point or reports a separate exponent. XToString(double) builds a base-10 string from that
 * exponent, and the rounding step in DoubleToBase calls the char overloads of XIndexOf and
 * XToString.
 */
namespace Mathematics
{
    public static class Base
    {
        public static string DoubleToBase(double value, int toBase, int digits, out int exponent)
        {
            // t is how many base digits match 16 decimal digits, truncated: 16 for base 10, 53 for
            // base 2, 13 for base 16; digits is converted the same way and capped at t.
            int t = (int)System.Math.Floor(16 * System.Math.Log10(10) / System.Math.Log10(toBase));
            digits = (int)System.Math.Floor(digits * System.Math.Log10(10) / System.Math.Log10(toBase));
            digits = System.Math.Min(digits, t);
            int minExp = -8;
            string digitsArray = "0123456789ABCDEF";
            exponent = 0;
            if (double.IsNaN(value)) { return "NaN"; }
            if (double.IsInfinity(value)) { return "Infinity"; }
            if (value == 0) { return "0"; }
            string s = (System.Math.Sign(value) < 0) ? "-" : "";
            value = System.Math.Abs(value);
            int magnitude = (int)System.Math.Floor(System.Math.Log(value, toBase));
            // Raising magnitude here leaves space for the fraction loop to find the leading digit
            // and count the zeros before it itself.
            if (magnitude < -1) { magnitude++; }
            string subs = "";
            double curr;
            if (magnitude >= 0)
            {
                curr = value;
                // Above t integer digits, the value is scaled down so the cast to int below only
                // sees about t digits; magnitude keeps the dropped power.
                magnitude = System.Math.Max(0, magnitude - t);
                if (magnitude > 0) { curr *= System.Math.Pow(toBase, -magnitude); }
                while ((int)curr != 0)
                {
                    subs = digitsArray[(int)(curr % toBase)] + subs;
                    curr /= toBase;
                }
                subs = subs.TrimStart();
                // magnitude becomes the power of the leading digit, e.g. 123.45 gives "123" and
                // 0+3-1=2.
                magnitude += subs.Length - 1;
            }
            if (magnitude < t)
            {
                double temp = value - (long)value;
                if (magnitude < 0)
                {
                    // Very small values are scaled up so the digit loop does not spend its fixed
                    // budget on zeros.
                    if (magnitude < minExp) { temp *= System.Math.Pow(toBase, -magnitude - 1); }
                    else { magnitude = -1; }
                }
                // Each leading zero digit lowers magnitude until the first non-zero digit: 0.05
                // starts at -1, reads 0 then 5, and ends at -2.
                bool firstTime = magnitude < 0;
                // Digits are produced until the string holds t-minExp+2 characters, 26 in base 10.
                while (subs.Length < t - minExp + 2)
                {
                    temp *= toBase;
                    int j = (int)temp;
                    subs += digitsArray[j];
                    if (firstTime)
                    {
                        if (j != 0) { firstTime = false; }
                        else { magnitude--; }
                    }
                    temp -= (long)temp;
                }
            }
            // Zeros are trimmed at both ends, so magnitude alone records where the digits sit.
            subs = subs.Trim(digitsArray[0]);
            int k = subs.Length;
            if (k > digits)
            {
                int carry = 0;
                while (true)
                {
                    k--;
                    // Scanning from the last digit, a digit plus carry below half the base rounds
                    // down; reaching position digits that way cuts the string there.
                    if (k >= 0 && digitsArray.XIndexOf(subs[k]) + carry < toBase / 2)
                    {
                        if (k == digits)
                        {
                            subs = subs.Remove(k);
                            subs = subs.Trim(digitsArray[0]);
                            break;
                        }
                        carry = 0;
                    }
                    else
                    {
                        carry = 1;
                    }
                    if (k < 0)
                    {
                        // Every digit carried over, as in 999 at two digits, so the string becomes
                        // "1" one power higher, i.e. 1000.
                        subs = subs.Insert(0, digitsArray[1].XToString());
                        magnitude++;
                        break;
                    }
                    int t2 = digitsArray.XIndexOf(subs[k]);
                    // The first digit inside the precision that can take the carry is raised and
                    // the rest dropped: 1996 at three digits becomes "2", meaning 2000.
                    if (t2 + 1 < toBase && k < digits)
                    {
                        subs = subs.Remove(k);
                        subs = subs.Insert(k, digitsArray[t2 + 1].XToString());
                        break;
                    }
                    subs = subs.Remove(k);
                }
            }
            if (magnitude >= 0)
            {
                // Integers that fit the precision are padded with zeros, so "2" at magnitude 3
                // prints as "2000" instead of using an exponent.
                if (subs.Length < digits && magnitude + 1 <= digits)
                {
                    while (subs.Length <= magnitude) { subs += (digitsArray[0]); }
                }
                if (magnitude + 1 < subs.Length)
                {
                    subs = subs.Insert(magnitude + 1, ".");
                }
                else if (magnitude + 1 > subs.Length)
                {
                    exponent = magnitude;
                    if (subs.Length > 1) { subs = subs.Insert(1, "."); }
                }
            }
            else if (magnitude < 0)
            {
                if (magnitude >= minExp)
                {
                    // Down to minExp, leading zeros are written out: "5" at -2 becomes "005", then
                    // "0.05".
                    for (int i = magnitude; i < 0; i++) { subs = digitsArray[0] + subs; }
                }
                else
                {
                    exponent = magnitude;
                }
                if (subs.Length > 1) { subs = subs.Insert(1, "."); }
            }
            return s + subs;
        }

        public static string WriteBits(double value)
        {
            // The exponent field is read and the 52-bit mantissa kept, with the implicit leading 1
            // restored for normal numbers.
            long ul = System.BitConverter.DoubleToInt64Bits(value);
            int pe = (int)((ul & (2047L << 52)) >> 52);
            ul &= (1L << 52) - 1L;
            if (pe == 0) { pe++; }
            else { ul |= 1L << 52; }
            pe -= 1023 + 52;
            // Only zeros reach this with an empty mantissa, because the implicit bit is set for
            // every other value.
            if (ul == 0) { return "0"; }
            string result = "";
            for (int i = 0; i < 64; i++)
            {
                result = ((ul >> i) & 1L) + result;
                // The space splits the output into 12 high bits and the 52 stored mantissa bits.
                if (i == 51) { result = " " + result; }
            }
            return result;
        }

        public static double DoubleFromBase(string value, int fromBase, out bool hasError)
        {
            double ret = 0;
            hasError = false;
            // p starts as the count of digits before the first point, so each digit is weighted by
            // the base raised to p after p is decreased: "1A.8" in base 16 gives 16+10+0.5=26.5.
            int p = value.Split("."[0])[0].Length;
            for (int i = 0; i < value.Length; i++)
            {
                if (!XEquals(value[i], "."[0]))
                {
                    p--;
                    // Characters outside the table give -1 and still change the sum, and lowercase
                    // letters are among them; hasError reports these as well as digits too large
                    // for the base.
                    int h = "0123456789ABCDEF".IndexOf(value[i]);
                    ret += h * System.Math.Pow(fromBase, p);
                    if (h < 0 || h >= fromBase) { hasError = true; }
                }
            }
            return ret;
        }

        public static double Distance(double x1, double y1, double x2, double y2)
        {
            return System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        // extensions
        public static int XIndexOf(this string s, string value)
        {
            return s.IndexOf(value, Resources.StringComparisonType);
        }

        public static int XIndexOf(this string s, string value, int startIndex)
        {
            return s.IndexOf(value, startIndex, Resources.StringComparisonType);
        }

        public static int XIndexOf(this string s, char value)
        {
            return s.IndexOf(value);
        }

        public static bool XContains(this string s, string value)
        {
            return s.IndexOf(value, Resources.StringComparisonType) > -1;
        }

        public static bool XContains(this string s, char value)
        {
            return s.IndexOf(value) > -1;
        }

        public static bool XEquals(string a, string b)
        {
            return string.Equals(a, b, Resources.StringComparisonType);
        }

        public static bool XEquals(char a, char b)
        {
            return a == b;
        }

        public static string XToString(this string s)
        {
            return s.ToString(Resources.CultureInfo);
        }

        public static string XToString(this char c)
        {
            return c.ToString(Resources.CultureInfo);
        }

        public static string XToString(this int value)
        {
            return value.ToString(Resources.CultureInfo);
        }

        public static string XToString(this double value)
        {
            int exponent;
            string result = DoubleToBase(value, 10, Resources.MaxDigits, out exponent);
            // A non-zero exponent is added as text, e.g. "1.5*10^20".
            if (exponent != 0) { result += "*" + 10 + "^" + exponent; }
            return result;
        }
    }
}
