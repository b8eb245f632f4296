namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Encodes a production order document entry and line number into the code read by the barcode scanners:
/// six characters for the doc entry, followed by three for the line number. Values that no longer fit in
/// decimal digits continue in base 36, starting at "A00000" and "A00" respectively.
/// </summary>
public static class WorkOrderBarcode
{
    private const int AlphaNumericFrom = 1_000_000;
    private const int LineNumberDecimalMax = 999;

    // 36^5, the place value of the leading one of the six base-36 digits.
    private const int Base36Msd = 60_466_176;
    /// <summary>
    /// The offset makes 1,000,000 encode as "A00000", i.e. 10·36^5 in base 36, and each higher
    /// entry follows in sequence.
    /// </summary>
    private const int DocumentAlphaOffset = 10 * Base36Msd - AlphaNumericFrom;
    /// <summary>
    /// The offset makes line 1000 encode as "A00" (10·36²), so base-36 codes continue directly
    /// after "999".
    /// </summary>
    private const int LineAlphaOffset = 10 * 1_296 - (LineNumberDecimalMax + 1);

    public static string For(int docEntry, int lineNumber) => EncodeDocEntry(docEntry) + EncodeLineNumber(lineNumber);

    private static string EncodeDocEntry(int docEntry)
    {
        // Below one million the entry fits six decimal digits and is zero-padded, e.g. 4711
        // becomes "004711".
        if (docEntry < AlphaNumericFrom) return docEntry.ToString().PadLeft(6, '0');

        long remaining = docEntry + DocumentAlphaOffset;
        long divisor = Base36Msd;

        Span<char> digits = stackalloc char[6];
        for (var position = 0; position < 6; position++)
        {
            long quotient = remaining / divisor;
            digits[position] = Base36Digit(quotient);
            remaining -= quotient * divisor;
            divisor /= 36;
        }

        return new string(digits);
    }

    private static string EncodeLineNumber(int lineNumber)
    {
        // Line 7 becomes "007". Numbers up to 999 stay decimal.
        if (lineNumber <= LineNumberDecimalMax) return lineNumber.ToString().PadLeft(3, '0');

        long remaining = lineNumber + LineAlphaOffset;
        long msd = remaining / 1_296;
        long secondDigit = (remaining - msd * 1_296) / 36;
        long lsd = remaining - msd * 1_296 - secondDigit * 36;

        Span<char> digits = [Base36Digit(msd), Base36Digit(secondDigit), Base36Digit(lsd)];
        return new string(digits);
    }

    /// <summary>
    /// '7' + 10 is 'A', so 10 to 35 map to uppercase 'A' to 'Z'.
    /// </summary>
    private static char Base36Digit(long value) => value <= 9 ? (char)('0' + value) : (char)('7' + value);
}
