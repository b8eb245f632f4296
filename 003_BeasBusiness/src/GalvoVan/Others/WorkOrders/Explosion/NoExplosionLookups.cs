namespace BeasBusiness.Others.WorkOrders.Explosion;

// Lookups that need no external service: no price and quantity conversions
// pass through unchanged.
internal sealed class NoExplosionLookups : IExplosionLookups
{
    public Task<decimal> PriceAsync(string valuation, string itemCode, string warehouse,
        decimal quantity, string cardCode, CancellationToken ct)
        => Task.FromResult(0m);

    public Task<(decimal Multiplier, decimal Converted)?> ConvertAsync(string fromUnit, string toUnit,
        decimal? length, decimal? width, decimal? height, decimal? density, int? uomGroupEntry,
        decimal quantity, CancellationToken ct)
        => Task.FromResult<(decimal factor, decimal qty)?>((1, quantity));
}
