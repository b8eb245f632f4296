namespace BeasBusiness.Others.UnitsOfMeasure;

/// <summary>
/// Dimensional variables manually defined units are driven by.
/// </summary>
internal enum ConversionVariable
{
  /// <summary>
  /// The values are explicit and start at zero, so do not reorder or renumber them.
  /// </summary>
  Length = 0,
  Width = 1,
  Height = 2,
  Density = 3,
}
