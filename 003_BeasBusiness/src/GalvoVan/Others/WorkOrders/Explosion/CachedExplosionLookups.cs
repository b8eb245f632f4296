/*
 * Wraps another IExplosionLookups and answers repeated price and unit-conversion requests from two
 * in-memory dictionaries, calling the inner lookup only on a miss. Both methods share the Calls
 * and Hits counters and a single stopwatch that runs only around inner calls, so
 * ElapsedMilliseconds totals the time spent in them.
 */
using System.Diagnostics;

namespace BeasBusiness.Others.WorkOrders.Explosion;

// Memoizing decorator over the lookups an explosion pass makes per component
// (item price, dimension-aware unit conversion). Each result is keyed on
// exactly the inputs of the underlying lookup, so results are identical to the
// uncached calls. Calls, Hits and ElapsedMilliseconds report how often and how
// long the inner lookups actually ran.
internal sealed class CachedExplosionLookups : IExplosionLookups
{
    private IExplosionLookups inner;

    private readonly Dictionary<(string Valuation, string ItemCode, string Warehouse, decimal Quantity, string CardCode), decimal> prices = new();
    /// <summary>
    /// A null result from the inner conversion is stored too, so a conversion that found nothing is
    /// answered from here later instead of being retried.
    /// </summary>
    private readonly Dictionary<(string FromUnit, string ToUnit, decimal? Length, decimal? Width, decimal? Height, decimal? Density, int? UomGroupEntry, decimal Quantity), (decimal factor, decimal qty)?> conversions = new();

    /// <summary>
    /// Accumulates over the object's lifetime; it is started and stopped around each inner await
    /// and never reset.
    /// </summary>
    private readonly Stopwatch watch = new();

    public CachedExplosionLookups(IExplosionLookups inner)
    {
        this.inner = inner;
    }

    public int Calls { get; private set; }

    public int Hits { get; private set; }

    public long ElapsedMilliseconds => watch.ElapsedMilliseconds;

    public async Task<decimal> PriceAsync(string valuation, string itemCode, string warehouse,
        decimal quantity, string cardCode, CancellationToken ct)
    {
        (string Valuation, string ItemCode, string Warehouse, decimal Quantity, string CardCode) key =
            (valuation, itemCode, warehouse, quantity, cardCode);

        // Quantity is part of the key, so the same item priced at 5 and at 6 units makes two inner
        // calls.
        if (prices.TryGetValue(key, out decimal cached))
        {
            ++Hits;
            return cached;
        }

        // Counted before the inner call, so a call that throws still counts; nothing is stored,
        // and the next identical request calls the inner lookup again.
        ++Calls;

        watch.Start();
        try
        {
            // The result is stored only after the await completes.
            return prices[key] = await inner.PriceAsync(valuation, itemCode, warehouse, quantity, cardCode, ct);
        }
        finally
        {
            watch.Stop();
        }
    }

    public async Task<(decimal Multiplier, decimal Converted)?> ConvertAsync(string fromUnit, string toUnit,
        decimal? length, decimal? width, decimal? height, decimal? density, int? uomGroupEntry,
        decimal quantity, CancellationToken ct)
    {
        (string FromUnit, string ToUnit, decimal? Length, decimal? Width, decimal? Height, decimal? Density, int? UomGroupEntry, decimal Quantity) key =
            (fromUnit, toUnit, length, width, height, density, uomGroupEntry, quantity);

        if (conversions.TryGetValue(key, out (decimal factor, decimal qty)? cached))
        {
            ++Hits;
            return cached;
        }

        ++Calls;

        watch.Start();
        try
        {
            return conversions[key] = await inner.ConvertAsync(fromUnit, toUnit,
                length, width, height, density, uomGroupEntry, quantity, ct);
        }
        finally
        {
            watch.Stop();
        }
    }
}
