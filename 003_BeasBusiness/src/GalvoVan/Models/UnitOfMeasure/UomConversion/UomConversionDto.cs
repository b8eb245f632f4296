using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.UnitOfMeasure.UomConversion;

/// <summary>
/// Outward conversion row including its key type and audit stamps.
/// </summary>
public class UomConversionDto
{
    public required string FromUomCode { get; set; }
    public required string ToUomCode { get; set; }
    public required string ConversionType { get; set; }
    public string? Formula { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>The result of checking a formula.</summary>
public class UomConversionFormulaCheck
{
    /// <summary>
    /// Shared limit used by the domain check and matching the database column width.
    /// </summary>
    public const int MaxLength = 200;

    public bool IsValid { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Location in the formula where checking failed, when known.
    /// </summary>
    public int? Position { get; set; }
    public List<string> Variables { get; set; } = new();
    public string? InverseFormula { get; set; }
}

/// <summary>
/// Body of a formula check call; a null formula is allowed here.
/// </summary>
public class UomConversionFormulaCheckRequest
{
    public string? Formula { get; set; }
}

/// <summary>An evaluation request: the formula plus test values for length, width, height, density and quantity.</summary>
public class UomConversionEvaluateRequest
{
    public string? Formula { get; set; }
    /// <summary>
    /// Defaults to 1 so an evaluation with no quantity returns the factor for a single unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1m;
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public decimal? Density { get; set; }
}

/// <summary>The result of evaluating a formula against test values.</summary>
public class UomConversionEvaluateResult
{
    public bool IsValid { get; set; }
    public string? Error { get; set; }
    public int? Position { get; set; }
    public decimal? Factor { get; set; }
    public decimal? Quantity { get; set; }
}

/// <summary>The saved conversion, plus what happened to its inverse counterpart.</summary>
public class UomConversionSaveResult
{
    public required UomConversionDto Conversion { get; set; }
    /// <summary>
    /// Text describing what was done to the reverse direction on save.
    /// </summary>
    public required string InverseOutcome { get; set; }
}

/// <summary>The outcome of deleting a conversion, including its inverse counterpart.</summary>
public class UomConversionDeleteResult
{
    public required string InverseOutcome { get; set; }
}
