namespace BeasBusiness.Models.QcTemplate;

/// <summary>
/// The read shape for the template key table's master-data fields, together with the bitmap and colour of its group.
/// </summary>
public class QcTemplateDto
{
    /// <summary>The user-defined template code — the table's primary key.</summary>
    public required string Code { get; set; }

    /// <summary>Free text — see <c>QcTemplateDB</c>.</summary>
    public string? Description { get; set; }

    /// <summary>Bitmap as stored — nullable.</summary>
    public string? Bitmap { get; set; }

    /// <summary>Colour code as stored — nullable.</summary>
    public int? ColorId { get; set; }

    /// <summary>Group reference as stored — nullable.</summary>
    public string? GroupId { get; set; }

    /// <summary>The referenced group's bitmap — nullable.</summary>
    public string? GroupBitmap { get; set; }

    /// <summary>The referenced group's colour code — nullable.</summary>
    public int? GroupColorId { get; set; }

    /// <summary>Whether the referenced group exists — nullable.</summary>
    public bool? GroupExists { get; set; }

    /// <summary>One-character flag as stored — nullable.</summary>
    public string? Relevant { get; set; }

    /// <summary>Free text as stored — nullable.</summary>
    public string? MeId { get; set; }

    /// <summary>Print flag as stored — nullable.</summary>
    public string? PrintFlag { get; set; }

    /// <summary>Measurement type as stored — nullable.</summary>
    public string? Type { get; set; }

    /// <summary>Tool reference as stored — nullable.</summary>
    public string? ToolId { get; set; }

    /// <summary>Measurement type parameter as stored — nullable.</summary>
    public string? TypeValue { get; set; }

    /// <summary>Rule-based evaluation reference as stored — nullable.</summary>
    public string? RuleId { get; set; }

    /// <summary>Integer flag as stored — nullable.</summary>
    public int? OnlyAllPoReceipt { get; set; }

    /// <summary>Integer flag as stored — nullable.</summary>
    public int? OnlyAllMeasuredPosition { get; set; }

    /// <summary>Integer flag as stored — nullable.</summary>
    public int? AllwaysAfterError { get; set; }

    /// <summary>Integer flag as stored — nullable.</summary>
    public int? ManualRelease { get; set; }

    /// <summary>Business partner reference as stored — nullable.</summary>
    public string? CardCode { get; set; }

    /// <summary>Integer flag as stored — nullable.</summary>
    public int? ReleaseAutomatic { get; set; }

    /// <summary>User-defined text fields — nullable.</summary>
    public string? UDF1 { get; set; }

    /// <summary>User-defined text fields — nullable.</summary>
    public string? UDF2 { get; set; }

    /// <summary>User-defined text fields — nullable.</summary>
    public string? UDF3 { get; set; }

    /// <summary>User-defined text fields — nullable.</summary>
    public string? UDF4 { get; set; }

    /// <summary>Script as stored — nullable; null/empty means no prescribed script.</summary>
    public string? Script { get; set; }

    /// <summary>SQL as stored — nullable.</summary>
    public string? QCPickList { get; set; }

    /// <summary>Audit trail as stored — see <c>QcTemplateDB</c>.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Audit trail as stored.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Audit trail as stored — see <c>QcTemplateDB</c>.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Audit trail as stored.</summary>
    public string? ModifiedUser { get; set; }
}
