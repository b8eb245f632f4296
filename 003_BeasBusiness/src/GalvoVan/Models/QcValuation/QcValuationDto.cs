namespace BeasBusiness.Models.QcValuation;

/// <summary>
/// The read shape for the valuation key table, together with the bitmap and colour of its group.
/// </summary>
public class QcValuationDto
{
    /// <summary>The user-defined valuation id — the table's primary key.</summary>
    public required string ValuationId { get; set; }

    /// <summary>Free text, <c>string(255)</c> — nullable.</summary>
    public string? Description { get; set; }

    /// <summary>Group reference as stored — nullable.</summary>
    public string? GroupId { get; set; }

    /// <summary>The referenced group's bitmap — nullable.</summary>
    public string? GroupBitmap { get; set; }

    /// <summary>The referenced group's colour code — nullable.</summary>
    public int? GroupColorId { get; set; }

    /// <summary>Whether the referenced group exists — nullable.</summary>
    public bool? GroupExists { get; set; }

    /// <summary>Bitmap reference as stored — nullable.</summary>
    public string? Bitmap { get; set; }

    /// <summary>Colour code as stored — nullable.</summary>
    public int? ColorId { get; set; }

    /// <summary>Flag as a boolean.</summary>
    public bool InOrder { get; set; }

    /// <summary>Flag as a boolean.</summary>
    public bool InMeasuring { get; set; }

    /// <summary>Flag as a boolean.</summary>
    public bool InMeasuringPos { get; set; }

    /// <summary>Validity window as stored.</summary>
    public DateTime? FromDate { get; set; }

    /// <summary>Validity window as stored.</summary>
    public DateTime? ToDate { get; set; }

    /// <summary>Audit trail as stored — see <c>QcValuationDB</c>.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Audit trail as stored.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Audit trail as stored — see <c>QcValuationDB</c>.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Audit trail as stored.</summary>
    public string? ModifiedUser { get; set; }
}
