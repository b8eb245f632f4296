using BeasBusiness.Others.Exceptions;
using System.Text.RegularExpressions;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

/// <summary>
/// The translated refusals of time receipt booking. Every key lives in the
/// TIME_RECEIPTS domain and the English text is passed along with it.
/// </summary>
internal static partial class TimeReceiptRefusals
{
    private const string Prefix = "TIME_RECEIPTS.";

    // The engine refusal codes that are translated.
    private const string EnginePostingFailed = "1500";
    private const string EngineGroupResource = "1195";
    private const string EngineBookingLocked = "1801";

    /// <summary>A barcode that more than one operation registered.</summary>
    public static LocalizedValidationException BarcodeAmbiguous(string barcode)
    {
        return Refusal(
            "BARCODE_AMBIGUOUS",
            "Barcode " + barcode + " belongs to more than one work order operation. Choose the operation by work order, position and operation instead.",
            new Dictionary<string, object>
            {
                ["barcode"] = barcode
            });
    }

    /// <summary>The refusal of booking on a resource group.</summary>
    public static LocalizedValidationException GroupResource()
    {
        return Refusal(
            "GROUP_RESOURCE",
            "A time receipt cannot be booked on a resource group. Choose a single resource.");
    }

    /// <summary>
    /// Translates an engine refusal, or returns null for one that is not
    /// recognised.
    /// </summary>
    public static LocalizedValidationException FromEngine(string engineMessage)
    {
        // Checked before the bracketed code, so an unknown-person message is translated even when
        // it also carries a code.
        var unknownPerson = UnknownPersonPattern().Match(engineMessage);
        if (unknownPerson.Success)
        {
            // The pattern captures everything to the end, so the leading space after the colon is
            // trimmed off; an empty name still yields a refusal.
            var person = unknownPerson.Groups["person"].Value.Trim();
            return Refusal(
                "PERSON_NOT_FOUND",
                "Person " + person + " does not exist.",
                new Dictionary<string, object>
                {
                    ["person"] = person
                });
        }

        // The code must sit in brackets, optionally with a line number: "(1801 Line 3)" gives
        // 1801, while a bare 1801 does not match.
        var engine = EngineRefusalPattern().Match(engineMessage);
        if (!engine.Success)
        {
            // Null tells the caller the message is not one of ours, so it can surface the engine
            // text as it is.
            return null;
        }

        switch (engine.Groups["code"].Value)
        {
            case EnginePostingFailed:
                return Refusal(
                    "POSTING_FAILED",
                    "The time receipt was not booked, because its goods issue or goods receipt could not be posted. Check that the assembly has a price, that its components have an item cost, and that the stock can be issued.");

            case EngineGroupResource:
                // Reuses the same refusal raised before the engine is called, so both paths show
                // one translation.
                return GroupResource();

            case EngineBookingLocked:
                return Refusal(
                    "BOOKING_LOCKED",
                    "The work order, its position or the operation is locked or already closed for bookings.");

            default:
                return null;
        }
    }

    private static LocalizedValidationException Refusal(
        string key,
        string english,
        Dictionary<string, object> parameters = null)
    {
        // Every key gets the TIME_RECEIPTS prefix, e.g. "GROUP_RESOURCE" becomes
        // "TIME_RECEIPTS.GROUP_RESOURCE".
        return new LocalizedValidationException(Prefix + key, english, parameters);
    }

    // The code in brackets, such as "(1500)", optionally followed by "Line n".
    [GeneratedRegex(@"\((?<code>\d+)(?:\s+Line\s+\d+)?\)")]
    private static partial Regex EngineRefusalPattern();

    /// <summary>
    /// Anchored to the end of the input, so the person is the rest of the message.
    /// </summary>
    [GeneratedRegex(@"Employee no\. not found:(?<person>.*)$")]
    private static partial Regex UnknownPersonPattern();
}
