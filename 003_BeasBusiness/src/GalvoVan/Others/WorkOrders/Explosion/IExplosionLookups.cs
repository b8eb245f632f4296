namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>
/// Read access to master data during an explosion: prices and unit conversions.
/// </summary>
internal interface IExplosionLookups
{
  /// <summary>Price for one valuation method.</summary>
  Task<decimal> PriceAsync(string valuation, string itemCode, string warehouse,
    decimal quantity, string cardCode, CancellationToken ct);

  /// <summary>
  /// Factor and divisor between two units, or null when no conversion exists.
  /// </summary>
  Task<(decimal Multiplier, decimal Converted)?> ConvertAsync(string fromUnit,
    string toUnit, decimal? length, decimal? width, decimal? height,
    decimal? density, int? uomGroupEntry, decimal quantity, CancellationToken ct);
}
