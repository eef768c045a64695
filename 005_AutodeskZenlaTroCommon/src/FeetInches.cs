/*
 * Formats a length in inches as a feet-and-inches string such as 2'-6 5/16", rounding the leftover
 * inches to the nearest 1/2^precision and reducing the fraction. A loop carries a fraction that
 * rounds to a whole inch, and twelve inches to a foot, before the string is built from the
 * non-zero parts.
 */
namespace Autodesk.ZenlaTro.Common
{
    public static class FeetInches
    {
        public static string FeetInchesFromDouble(double value, int precision)
        {
            if (value < kEpsilon && value > -kEpsilon)
                return "0\"";

            int feet = (int)(value / 12);
            double inchesD = value - (12 * feet);
            int inches;
            int decNumerator;
            int decDenominator;
            // fix round up of inches to 12.
            while (true)
            {
                inches = (int)inchesD;

                // The denominator is 2^precision, so precision 0 gives whole inches. Example: 30.3
                // at precision 4 gives feet 2, inches 6 and numerator (int)(0.3*16+0.5) = 5, which
                // prints 2'-6 5/16".
                decDenominator = 1 << precision;
                decNumerator = (int)((inchesD - inches) * decDenominator + 0.5);
                if (decNumerator == decDenominator)
                {
                    decNumerator = 0;
                    ++inches;
                }

                // optimize fractions
                if (decNumerator != 0)
                {
                    // The guard above is required because 0 has no set bit and the halving would
                    // never stop; 8/16 halves to 1/2.
                    while ((decNumerator & 1) == 0)
                    {
                        decNumerator >>= 1;
                        decDenominator >>= 1;
                    }
                }

                // The loop runs at most twice because a carry sets inchesD to 0. Example: 35.99 at
                // precision 4 rounds to 12 inches, becomes 3 feet and prints 3'.
                if (inches != 12)
                    break;

                ++feet;
                inchesD = 0;
            }

            // A remainder that rounds away to nothing leaves no inch part after the feet.
            if (inches == 0 && decNumerator == 0 && feet > 0)
                inchesD = 0;

            string sRet = string.Empty;

            if (feet > 0)
            {
                sRet += string.Format("{0}'", feet);
                if (inchesD > 0)
                    sRet += "-";
            }

            if (inches > 0)
            {
                sRet += inches.ToString();
                if (decNumerator > 0)
                    sRet += " ";
            }
            else if (feet > 0 && decNumerator > 0)
            {
                sRet += "0 ";
            }
            else if (inchesD > 0 && decNumerator == 0)
            {
                // With no feet and a remainder too small to show, such as 0.001, the result is 0".
                sRet += "0";
            }

            if (decNumerator > 0)
                sRet += string.Format("{0}/{1}", decNumerator, decDenominator);

            if (inchesD > 0)
                sRet += "\"";

            return sRet;

        }
        // minimum value of double
        private static readonly double kEpsilon = 1e-8;
    }
}
