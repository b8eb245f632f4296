/*
 * Holds a valuation key's editable fields and checks them before a write. Validate gathers every
 * failed rule into one list and throws a single ValidationException whose message joins them with
 * spaces, so the caller sees every problem at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcValuation;

internal class QcValuationDomain
{
    /// <summary>The user-defined valuation id — the table's primary key; required, <c>string(20)</c>.</summary>
    public required string ValuationId { get; set; }

    /// <summary>Nullable, <c>string(255)</c>.</summary>
    public string? Description { get; set; }

    /// <summary>Nullable, <c>string(20)</c>.</summary>
    public string? GroupId { get; set; }

    /// <summary>Nullable, <c>string(50)</c>.</summary>
    public string? Bitmap { get; set; }

    /// <summary>Nullable.</summary>
    public int? ColorId { get; set; }

    /// <summary>Default false.</summary>
    public bool InOrder { get; set; }

    /// <summary>Default false.</summary>
    public bool InMeasuring { get; set; }

    /// <summary>Default false.</summary>
    public bool InMeasuringPos { get; set; }

    /// <summary>Nullable; datetime.</summary>
    public DateTime? FromDate { get; set; }

    /// <summary>Nullable; datetime.</summary>
    public DateTime? ToDate { get; set; }

    public void Validate()
    {
        List<string> errors = [];

        // A whitespace-only id counts as missing; a null id is reported here and skips the length
        // check below.
        if (string.IsNullOrWhiteSpace(ValuationId))
            errors.Add("Valuation ID is required.");
        if (ValuationId is not null && ValuationId.Length > 20)
            errors.Add("Valuation ID must not exceed 20 characters.");

        if (Description is not null && Description.Length > 255)
            errors.Add("Description must not exceed 255 characters.");

        if (GroupId is not null && GroupId.Length > 20)
            errors.Add("Group ID must not exceed 20 characters.");
        if (Bitmap is not null && Bitmap.Length > 50)
            errors.Add("Bitmap must not exceed 50 characters.");

        // Checked only when both ends are set, so an open-ended window passes; equal dates also
        // pass, since only a strictly later FromDate fails.
        if (FromDate is not null && ToDate is not null && FromDate.Value > ToDate.Value)
            errors.Add("From Date must not be later than To Date.");

        // For example, a 25-character id plus a 60-character Bitmap yields one exception carrying
        // both messages.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
