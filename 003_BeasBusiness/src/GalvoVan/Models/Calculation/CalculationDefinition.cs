/*
 * Plain data holders for material batch calculations, with no logic. A definition and a run query
 * carry the same schema, valuation, warehouse, version and variant choices; the query adds an item
 * code. A result pairs a batch calculation id with a text body. Every string starts non-null, and
 * all of them except CurrentUser start empty.
 */
namespace BeasBusiness.Models.Calculation;

/// <summary>
/// Input for defining / valuing a material batch calculation.
/// </summary>
public class CalculationDefinition
{
    public int BatchCalculationId { get; set; }
    public string CalculationSchema { get; set; } = string.Empty;
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
    public string Warehouse { get; set; } = string.Empty;
    public string IVersion { get; set; } = string.Empty;
    public string Variant { get; set; } = string.Empty;
    public bool OneStep { get; set; }
    public string ProductConfiguration { get; set; } = string.Empty;
}

public class CalculationRunResult
{
    public int BatchCalculationId { get; set; }
    public string Body { get; set; } = string.Empty;
}

/// <summary>
/// Search criteria for running a single material calculation.
/// </summary>
public class CalculationRunQuery
{
    public string ItemCode { get; set; } = string.Empty;
    public string CalculationSchema { get; set; } = string.Empty;
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1 rather than 0 when the caller leaves it unset.
    /// </summary>
    public int DisplayPer { get; set; } = 1;
    public string Warehouse { get; set; } = string.Empty;
    public string IVersion { get; set; } = string.Empty;
    public string Variant { get; set; } = string.Empty;
    public bool OneStep { get; set; }
    /// <summary>
    /// This is a nullable int here, whereas CalculationDefinition carries ProductConfiguration as a
    /// string; it stays null when unset.
    /// </summary>
    public int? ProductConfiguration { get; set; }
    /// <summary>
    /// Falls back to the literal "System" when no user is supplied.
    /// </summary>
    public string CurrentUser { get; set; } = "System";
}

public class CalculationSettings
{
    public string MaterialValuation { get; set; } = string.Empty;
    public string MaterialValuation2 { get; set; } = string.Empty;
}
