namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// How many records reference a schema, plus whether that schema is the setup's default.
/// </summary>
public class CalculationSchemaUsageDto
{
    /// <summary>
    /// Each count is the number of records referencing the schema; zero everywhere with no setup
    /// default means nothing refers to it.
    /// </summary>
    public int WorkOrders { get; set; }

    public int Precalculations { get; set; }

    public int Items { get; set; }

    public int ShortVariants { get; set; }

    public int BatchCalculations { get; set; }

    /// <summary>
    /// True when the setup's default refers to this schema.
    /// </summary>
    public bool IsSetupDefault { get; set; }
}
