namespace BeasBusiness.Others.Structure;

/// <summary>The multiplication quantities of one single-level BOM line expansion row.</summary>
internal record BomLineQuantity
{
    public decimal ConsumptionQuantity { get; init; }
    public decimal StockQuantity { get; init; }
    public decimal Scrap { get; init; }

    /// <summary>The propagated per-assembly quantity; zero marks a fixed-quantity line.</summary>
    public decimal QuantityPer { get; init; }

    /// <summary>True for fixed-quantity lines that are not scaled by the assembly quantity.</summary>
    public bool IsFixedQuantity => QuantityPer == 0;
}

/// <summary>
/// The multiplication conventions for one expanded BOM line: non-collective
/// explosion scales by the propagated per-assembly quantity, collective explosion scales by
/// the line quantity per and the assembly quantity, phantom nodes are percentage-scaled,
/// fixed-quantity lines are not affected by the assembly quantity, and stock quantities are
/// converted into the item's stock unit.
/// </summary>
internal static class BomQuantityCalculator
{
    /// <summary>
    /// Returns scaled consumption in the line unit, stock quantity in the stock unit, and the
    /// QuantityPer to pass to child lines.
    /// </summary>
    internal static BomLineQuantity Calculate(
        decimal lineConsumptionQuantity,
        decimal? lineQuantityPer,
        decimal assemblyQuantity,
        decimal phantomFactor,
        decimal? lineFixedScrap,
        decimal inheritedScrap,
        decimal? unitConversionFactor,
        bool hasItem = true,
        bool isCollectiveOrder = false)
    {
        if (!hasItem)
            return new BomLineQuantity { QuantityPer = lineQuantityPer ?? 1 };

        var quantityPer = lineQuantityPer ?? 1;
        // A phantom factor of 0 means "not a phantom" and is treated as 1, not as zeroing the
        // line.
        var scaleFactor = phantomFactor == 0 ? 1 : phantomFactor;
        // A missing, zero or negative conversion factor falls back to 1, which also prevents
        // division by zero below.
        var conversion = unitConversionFactor is > 0 ? unitConversionFactor.Value : 1;

        decimal consumption;
        decimal scrap;
        decimal? nextQuantityPer;

        if (isCollectiveOrder)
        {
            // For example, a consumption of 4, assembly quantity 10, factor 1 and quantity per 2
            // give 4 × 10 × 1 / 2 = 20. A quantity per of 0 is a fixed line and stays at 4.
            consumption = quantityPer == 0
                              ? lineConsumptionQuantity
                              : lineConsumptionQuantity * assemblyQuantity * scaleFactor / quantityPer;
            // Fixed-quantity lines carry no scrap, neither their own nor inherited.
            scrap = quantityPer == 0 ? 0 : (lineFixedScrap ?? 0) + inheritedScrap;
            // Collective expansion propagates nothing, so QuantityPer becomes 0 and child lines
            // read as fixed-quantity.
            nextQuantityPer = null;
        }
        else
        {
            consumption = quantityPer == 0 ? lineConsumptionQuantity : lineConsumptionQuantity * scaleFactor;
            scrap = quantityPer == 0 ? 0 : (lineFixedScrap ?? 0) + inheritedScrap;
            nextQuantityPer = quantityPer;
        }

        return new BomLineQuantity
               {
                   ConsumptionQuantity = consumption,
                   StockQuantity = consumption / conversion,
                   Scrap = scrap,
                   QuantityPer = nextQuantityPer.GetValueOrDefault()
               };
    }
}
