namespace BeasBusiness.Others.UnitsOfMeasure;

/// <summary>
/// The dimension values a formula refers to by name. The names are variables of the formula
/// language, not application configuration, so they are fixed here rather than read from
/// configuration files.
/// </summary>
internal readonly record struct ConversionFormulaValues(decimal Length, decimal Width, decimal Height, decimal Density)
{
    /// <returns>The value bound to a formula variable.</returns>
    public decimal ValueOf(ConversionVariable variable) => variable switch
    {
        ConversionVariable.Length => Length,
        ConversionVariable.Width => Width,
        ConversionVariable.Height => Height,
        ConversionVariable.Density => Density,
        _ => throw new ArgumentOutOfRangeException(nameof(variable)),
    };
}
