namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// One user formula row of a calculation schema.
/// </summary>
public class CalculationSchemaUserFormulaDto
{
    /// <summary>
    /// Column number from 1 to 25; it becomes the zero-based path in validation messages.
    /// </summary>
    public int Index { get; set; }

    public string? Text { get; set; }

    /// <summary>
    /// Positive values are cost type ids; zero and negatives are pseudo sources or result fields.
    /// </summary>
    public int? ObjectId { get; set; }

    /// <summary>
    /// Kept only for cost type sources, where it must lie from 1 to 21.
    /// </summary>
    public int? Value { get; set; }
}
