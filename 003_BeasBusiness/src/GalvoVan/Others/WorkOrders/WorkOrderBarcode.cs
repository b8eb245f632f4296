/*
 * Encodes a work-order position as a fixed-width key made of six characters for the document entry
 * followed by three for the line number. Each part stays plain zero-padded decimal up to its limit
 * and switches to base-36 digits (0–9, A–Z) above it. An offset makes the first alphanumeric value
 * start at A.
 */
namespace BeasBusiness.Others.WorkOrders
{
    /// <summary>
    /// Computes the 9-character code that identifies one work-order position in the
    /// barcode labels printed for it (DocEntry + LineNumber).
    /// </summary>
    public static class WorkOrderBarcode
    {
        private const int AlphaNumericFrom = 1000000;
        private const int Base36Msd = 60466176; // 36^5
        private const int DocumentAlphaOffset = 603661760; // maps AlphaNumericFrom onto "A00000"

        private const int LineNumberDecimalMax = 999;
        private const int LineAlphaOffset = 11960; // maps 1000 onto "A00"

        /// <summary>Builds the position's 9-character barcode key.</summary>
        public static string For(int docEntry, int lineNumber)
        {
            return EncodeDocEntry(docEntry) + EncodeLineNumber(lineNumber);
        }

        private static string EncodeDocEntry(int docEntry)
        {
            if (docEntry < AlphaNumericFrom)
            {
                return docEntry.ToString().PadLeft(6, '0');
            }

            long value = docEntry + DocumentAlphaOffset;
            var divisor = (long)Base36Msd;
            Span<char> chars = stackalloc char[6];
            // Peels off digits from the 36^5 place downward, subtracting each digit's share before
            // dividing the divisor by 36.
            for (var i = 0; i < 6; i++)
            {
                var digit = value / divisor;
                chars[i] = Base36Digit(digit);
                value -= digit * divisor;
                divisor /= 36;
            }

            return new string(chars);
        }

        private static string EncodeLineNumber(int lineNumber)
        {
            if (lineNumber <= LineNumberDecimalMax)
            {
                return lineNumber.ToString().PadLeft(3, '0');
            }

            long value = lineNumber + LineAlphaOffset;
            var block = value / (36L * 36);
            var mid = (value - block * 1296) / 36;
            var low = value - block * 1296 - mid * 36;
            Span<char> chars = stackalloc char[3];
            chars[0] = Base36Digit(block);
            chars[1] = Base36Digit(mid);
            chars[2] = Base36Digit(low);
            return new string(chars);
        }

        private static char Base36Digit(long value)
        {
            // Values above 9 are offset from '7' so that 10 lands on 'A'.
            return value <= 9 ? (char)('0' + value) : (char)('7' + value);
        }
    }
}
