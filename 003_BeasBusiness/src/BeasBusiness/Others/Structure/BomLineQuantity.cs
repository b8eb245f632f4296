namespace BeasBusiness.Others.Structure;

/// <summary>
/// The four derived fields a BOM traversal computes for one component line.
/// </summary>
internal record BomLineQuantity
{
    /// <summary>Unconverted; drives scrap compounding and the next level down.</summary>
    public decimal ConsumptionQuantity { get; init; }

    /// <summary>ConsumptionQuantity divided by the unit conversion factor, in the item's stock unit.</summary>
    public decimal StockQuantity { get; init; }

    /// <summary>LineFixedScrap + InheritedScrap.</summary>
    public decimal Scrap { get; init; }

    /// <summary>Quantity per assembly. 0 = fixed-quantity line.</summary>
    public decimal QuantityPer { get; init; }

    public bool IsFixedQuantity => QuantityPer == 0m;
}

/// <summary>
/// The 24-STEP ladder (COLLECTIVE) and 23-STEP ladder (SINGLE, the default),
/// run once per line. Pure; no provider boundary.
/// </summary>
internal static class BomQuantityCalculator
{
    internal static BomLineQuantity Calculate(
        decimal lineConsumptionQuantity,
        decimal? lineQuantityPer,        // IBD1.Quantity (HDR1Quantity)
        decimal assemblyQuantity,         // effective qty at THIS BOM level (BdQuantity at parents)
        decimal phantomFactor,            // IBD1.BomPartSBOQty, else 1; 0 → 1
        decimal? lineFixedScrap,          // IBD1.ScrapFixed
        decimal inheritedScrap,           // 0 at the assembly origin
        decimal? unitConversionFactor,    // UGP1.BaseQty; null/<=0 → 1
        bool hasItem = true,              // GITM.ItemCode non-null
        bool isCollectiveOrder = false)
    {
        // A line without an item keeps its quantity-per but reports zero consumption, stock
        // quantity and scrap.
        if (!hasItem) return new BomLineQuantity { QuantityPer = lineQuantityPer ?? 1m }; // HasItem = false: quantity untouched

        var qPer = lineQuantityPer ?? 1m;
        // A zero phantom factor would zero every consumption, so it is treated as 1.
        var sboQty = phantomFactor == 0m ? 1m : phantomFactor;
        // A null, zero or negative factor becomes 1, which also keeps the stock-quantity division
        // below from dividing by zero.
        var factor = unitConversionFactor is > 0m ? unitConversionFactor.Value : 1m;

        decimal consumption, scrap, qPerOut;
        // Example: consumption 2, assembly quantity 10, phantom 1, quantity-per 5 gives 2*10*1/5 =
        // 4 here, while the single-order branch gives 2.
        if (isCollectiveOrder)
        {
            // Consumption Quantity, Non-Converted (final, arbitrary rounding)
            consumption = qPer == 0m ? lineConsumptionQuantity
                          : lineConsumptionQuantity * assemblyQuantity * sboQty / qPer;

            // Scrap (final, arbitrary precision — NOT rounded)
            scrap = qPer == 0m ? 0m : (lineFixedScrap ?? 0m) + inheritedScrap;

            // Collective lines always report quantity-per 0, so IsFixedQuantity is true on their
            // results.
            qPerOut = 0m;
        }
        else
        {
            consumption = qPer == 0m ? lineConsumptionQuantity
                          : lineConsumptionQuantity * sboQty;

            scrap = qPer == 0m ? 0m : (lineFixedScrap ?? 0m) + inheritedScrap;

            qPerOut = qPer;
        }

        return new BomLineQuantity
        {
            ConsumptionQuantity = consumption,
            StockQuantity       = consumption / factor,
            Scrap               = scrap,
            QuantityPer         = qPerOut,
        };
    }
}
