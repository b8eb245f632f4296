namespace BeasBusiness.Models.System.Metadata;

/// <summary>
/// One field's constraints for client-side validation. Every value is
/// derived on the server from the EF Core model or the DataAnnotations, so
/// a client never applies a rule the API would not enforce itself.
/// </summary>
public class FieldConstraintsDto
{
    /// <summary>
    /// <c>string</c>, <c>number</c> or <c>boolean</c> — drives both the
    /// kind of validation and which HTML <c>&lt;input&gt;</c> type wraps
    /// the control.
    /// </summary>
    public string Type { get; set; } = "string";

    /// <summary>
    /// True means the field must be filled before the client submits.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// Character-field limits — <c>MaxLength</c>/<c>MinLength</c>
    /// annotations win, else the provider column's <c>CHARACTER_MAXIMUM_LENGTH</c>.
    /// </summary>
    public int? MaxLength { get; set; }

    public int? MinLength { get; set; }
    /// <summary>
    /// Numeric bounds are held as doubles, so very large decimal limits can lose precision.
    /// </summary>
    public double? Min { get; set; }
    public double? Max { get; set; }

    /// <summary>
    /// Scale is the number of digits allowed after the decimal point.
    /// </summary>
    public int? Scale { get; set; }

    public string? Pattern { get; set; }
}
