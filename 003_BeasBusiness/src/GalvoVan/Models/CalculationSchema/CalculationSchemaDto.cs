using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// A pre-calculation overhead calculation schema (STANDARD_CALS_SETUP).
///
/// Besides the three search-relevant texts, the schema holds the application fields and the
/// user formulas.
/// </summary>
public class CalculationSchemaDto
{
    /// <summary>
    /// MinLength rejects an empty code at binding; blank-only codes are rejected by domain
    /// validation.
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }

    public string? Description { get; set; }

    public string? Info { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public bool CalculateSubassembly { get; set; }

    public bool SchemaBySubassembly { get; set; }

    public bool LockChange { get; set; }

    public bool DisableSchemaView { get; set; }

    public bool CalculateAutomatic { get; set; }

    public bool NoBestOffers { get; set; }

    public bool UseActualPrice { get; set; }

    /// <summary>
    /// True for the schema marked as standard.
    /// </summary>
    public bool IsStandard { get; set; }

    /// <summary>
    /// Left null, the stored user formulas stay untouched; when sent, all 25 rows must be present.
    /// </summary>
    public List<CalculationSchemaUserFormulaDto>? UserFormulas { get; set; }

    /// <summary>
    /// Audit stamps are filled by the service; values sent by the client are not used for
    /// validation.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
