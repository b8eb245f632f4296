using System;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;

/// <summary>
/// Encodes a (DocEntry, LineNumber) pair into the compact alphanumeric
/// portion of a WorkOrderPosition printable / QR barcode.
///
///   DocNumber (DocEntry), 6 chars:
///   0 .. 999,999      6-digit zero-pad decimal
///   1,000,000 ..      uppercase base-36, offset so that the first
///                     value encodes as "A00000" and doesn't collide
///                     with the decimal range
///
///   LineNumber (per doc), 3 chars:
///   0 .. 999      3-digit zero-pad decimal
///   1000 ..       uppercase base-36, offset so that the first
///                 value encodes as "A00" and doesn't collide with
///                 the decimal range
/// </summary>
public static class WorkOrderPositionBarcode
{
    /// <summary>
    /// Below this bound, doc numbers are written as six plain decimal digits.
    /// </summary>
    private const int DocNumberDecimalLimit = 1_000_000;

    // Base-36 value of "A00000"; the alpha block starts there.
    private const int DocNumberAlphaBase = 604661760; // 10 * 36^5
    private const int DocNumberHighestPower = 60466176; // 36^5
    private const int DocNumberDigits = 6;

    private const int LineNumberDecimalLimit = 999;

    // First alpha line (1000) encodes as "A00".
    private const int LineNumberAlphaOffset = 11_960; // 10 * 36^2 - 1000

    /// <summary>
    /// The result is always nine characters for doc entries up to 999,999 and line numbers up to
    /// 999. Above that, the alpha forms keep the same widths.
    /// </summary>
    public static string Generate(int docEntry, int lineNumber)
        => EncodeDocNumber(docEntry) + EncodeLineNumber(lineNumber);

    private static string EncodeDocNumber(int docEntry)
    {
        if (docEntry < DocNumberDecimalLimit)
            return docEntry.ToString().PadLeft(DocNumberDigits, '0');

        // Rebases so that docEntry 1,000,000 maps to 604,661,760 (10 * 36^5). That value encodes
        // as "A00000". The sum is done in long so adding the base cannot overflow int.
        long shifted = DocNumberAlphaBase - DocNumberDecimalLimit + (long) docEntry;
        long power = DocNumberHighestPower;
        var chars = new char[DocNumberDigits];
        // Emits digits from most to least significant, dividing by 36^5 down to 36^0. For example,
        // 1,000,035 gives "A0000Z".
        for (int i = 0; i < DocNumberDigits; i++)
        {
            long div = shifted / power;
            chars[i] = Base36Digit((int) div);
            shifted -= div * power;
            power /= 36;
        }
        return new string(chars);
    }

    private static string EncodeLineNumber(int lineNumber)
    {
        // Unlike the doc number, this bound is inclusive, so 999 still pads to "999".
        if (lineNumber <= LineNumberDecimalLimit)
            return lineNumber.ToString().PadLeft(3, '0');

        // Line 1000 becomes 12,960, which is 10 * 36^2. It splits into d1 = 10, d2 = 0 and d3 = 0,
        // giving "A00". Line 1036 gives "A10".
        int shifted = lineNumber + LineNumberAlphaOffset;
        int d1 = shifted / (36 * 36);
        int rem = shifted - d1 * (36 * 36);
        int d2 = rem / 36;
        int d3 = shifted - d1 * (36 * 36) - d2 * 36;
        char first = d1 > 9 ? (char) ('A' + (d1 - 10)) : (char) ('1' + d1);
        return new string([first, Base36Digit(d2), Base36Digit(d3)]).ToUpperInvariant();
    }

    // Uppercase letters.
    private static char Base36Digit(int value)
        => value <= 9 ? (char) ('0' + value) : (char) ('A' + (value - 10));
}
