namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// The new code and description for a copy of a schema.
/// </summary>
public class CalculationSchemaDuplicateDto
{
    /// <summary>
    /// The copy's code is subject to the same 20-character limit as any schema code.
    /// </summary>
    public required string Code { get; set; }

    public string? Description { get; set; }
}
