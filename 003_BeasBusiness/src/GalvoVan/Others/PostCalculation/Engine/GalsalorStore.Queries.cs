/*
 * Reads, without change tracking, the rows of one work order (selected by docEntry) that the
 * post-calculation needs, and reshapes each row into the engine's own Galsalor types. Each loader
 * runs its filter, join and sort in the database and then maps the rows in memory after
 * ToListAsync, so every ?? default is applied client-side. Time receipts and purchases are limited
 * to the half-open range from periodStart to periodEnd, while tool usage and schemas are not.
 * LinesWithPurchaseOrdersAsync takes the positions list, so it needs LoadPositionsAsync to have
 * run first. Schema templates are keyed by a normalized id that callers must match.
 */
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>The work order's positions, operations, time receipts, purchases and schemas for the post-calculation.</summary>
internal sealed partial class GalsalorStore
{
    /// <summary>
    /// The GroupJoin followed by SelectMany over DefaultIfEmpty is a left join to Items. A position
    /// whose item code has no item row is still returned, with a null cost center, stock unit and
    /// item group, and the rows are ordered by LineNumber.
    /// </summary>
    private async Task<List<GalsalorPosition>> LoadPositionsAsync(int docEntry, CancellationToken ct)
    {
        var rows = await dbContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry)
            .GroupJoin(dbContext.Items.AsNoTracking(), p => p.ItemCode, i => i.ItemCode, (p, items) => new { p, items })
            .SelectMany(x => x.items.DefaultIfEmpty(), (x, i) => new
            {
                x.p.LineNumber, x.p.ItemCode, x.p.ItemName, x.p.DrawingNumber, x.p.AdditionalText, x.p.Closed,
                x.p.QuantityPlanned, x.p.QuantityWaste, x.p.UnitConversionFactor, x.p.QuantityMade,
                x.p.ManualFinishedQty, x.p.QuantityConsumption, x.p.SalesPrice, x.p.SchemaId, x.p.GroupCode,
                x.p.Stage, x.p.ParentLineNumber, x.p.ParentOperationId,
                CostCenter = i != null ? i.CostCenter : null,
                StockUnit = i != null ? i.InventoryUoMCode : null,
                ItemGroup = i != null ? i.ItemsGroupCode : null
            })
            .OrderBy(r => r.LineNumber)
            .ToListAsync(ct);
        // Closed becomes "J" when true and "N" otherwise. ItemGroup is formatted with the
        // invariant culture, so the digits do not depend on the thread's culture, and a missing
        // item keeps it null.
        return rows.Select(r => new GalsalorPosition
        {
            LineNumber = r.LineNumber, ItemCode = r.ItemCode, ItemName = r.ItemName, DrawingNumber = r.DrawingNumber,
            AdditionalText = r.AdditionalText, Closed = r.Closed ? "J" : "N", Quantity = r.QuantityPlanned,
            ScrapQuantity = r.QuantityWaste, UnitFactor = r.UnitConversionFactor, Delivered = r.QuantityMade,
            ManualComplete = r.ManualFinishedQty, QuantityConsumption = r.QuantityConsumption, SalesPrice = r.SalesPrice,
            SchemaId = r.SchemaId, Group = r.GroupCode, Level = r.Stage, ParentLine = r.ParentLineNumber,
            ParentBomLine = r.ParentOperationId, ItemProfitCenter = r.CostCenter, ItemStockUnit = r.StockUnit,
            ItemGroup = r.ItemGroup?.ToString(System.Globalization.CultureInfo.InvariantCulture)
        }).ToList();
    }

    /// <summary>
    /// Left join to Resources on ResourceId = Code, ordered by LineNumber and then PosId. An
    /// operation with no matching resource keeps null Efficiency, External and resource cost
    /// center.
    /// </summary>
    private async Task<List<GalsalorOperation>> LoadOperationsAsync(int docEntry, CancellationToken ct)
    {
        var rows = await dbContext.WorkOrderRoutings.AsNoTracking()
            .Where(o => o.DocEntry == docEntry)
            .GroupJoin(dbContext.Resources.AsNoTracking(), o => o.ResourceId, r => r.Code, (o, res) => new { o, res })
            .SelectMany(x => x.res.DefaultIfEmpty(), (x, r) => new
            {
                x.o,
                Efficiency = r != null ? r.TimeEfficiency : null,
                External = r != null ? r.Outsourcing : null,
                CostCenter = r != null ? r.CostCenterId : null
            })
            .OrderBy(x => x.o.LineNumber).ThenBy(x => x.o.PosId)
            .ToListAsync(ct);
        // Missing times, costs and percentages become 0, missing per-quantities, counts and
        // factors become 1, and Utilization becomes 100, so a null value adds nothing and scales
        // by nothing. The operation's own CostCenterId wins over the resource's. CreateDate falls
        // back to the day of loading.
        return rows.Select(x => new GalsalorOperation
        {
            LineNumber = x.o.LineNumber, PositionId = x.o.PosId, Description = x.o.Description, Bde = x.o.Bde,
            ProductionTime = x.o.PlannedRunTime ?? 0, WaitTime = x.o.HandlingTime ?? 0,
            SecondaryTime = x.o.TeardownTime ?? 0, SetupTime = x.o.PlannedSetupTime ?? 0,
            QuantityPer = x.o.QuantityPer ?? 1, QuantityTimePer = x.o.TimePerQuantity ?? 1,
            Yield = x.o.Utilization ?? 100, Count = x.o.OperationCount ?? 1, ScrapFactor = x.o.ScrapPercent ?? 0,
            FullCostPerMinute = x.o.FullCostPerMinute ?? 0, MarginalCostPerMinute = x.o.MarginalCostPerMinute ?? 0,
            SetupMarginal = x.o.SetupCostGk ?? 0, SetupFull = x.o.SetupCostVk ?? 0,
            SecondaryMarginal = x.o.TeardownCostGk ?? 0, SecondaryFull = x.o.TeardownCostVk ?? 0,
            WaitMarginal = x.o.HandlingCostGk ?? 0, WaitFull = x.o.HandlingCostVk ?? 0,
            PersonnelMarginal = x.o.PersonCostGk ?? 0, PersonnelFull = x.o.PersonCostVk ?? 0,
            TimeTypeId = x.o.TimeTypeId ?? "", TimeTypeMarginalPercent = x.o.TimeTypeGkPercent ?? 0,
            TimeTypeFullPercent = x.o.TimeTypeVkPercent ?? 0,
            SetupTimeTypeId = x.o.TrTimeTypeId ?? "", SetupTimeTypeMarginalPercent = x.o.SetupTimeTypeGkPercent ?? 0,
            SetupTimeTypeFullPercent = x.o.SetupTimeTypeVkPercent ?? 0,
            WaitTimeTypeId = x.o.ThTimeTypeId ?? "", WaitTimeTypeMarginalPercent = x.o.HandlingTimeTypeGkPercent ?? 0,
            WaitTimeTypeFullPercent = x.o.HandlingTimeTypeVkPercent ?? 0,
            SecondaryTimeTypeId = x.o.TnTimeTypeId ?? "", SecondaryTimeTypeMarginalPercent = x.o.TeardownTimeTypeGkPercent ?? 0,
            SecondaryTimeTypeFullPercent = x.o.TeardownTimeTypeVkPercent ?? 0,
            PersonnelTimeTypeId = x.o.PTimeTypeId ?? "", PersonnelTimeTypeMarginalPercent = x.o.PersonTimeTypeGkPercent ?? 0,
            PersonnelTimeTypeFullPercent = x.o.PersonTimeTypeVkPercent ?? 0,
            CostExtended = x.o.CostExtended ?? 0, Flags = x.o.Flags, PersonnelCostActive = x.o.PersonCostActive ?? 0,
            External = x.External, Efficiency = x.Efficiency, CostCenter = x.o.CostCenterId ?? x.CostCenter,
            ReceiptFactor = x.o.ConfirmFactor ?? 1, OperationId = x.o.OperationCode, ResourceId = x.o.ResourceId,
            ExternalPrice = x.o.SubcontractPrice ?? 0, ExternalPricePer = x.o.SubcontractPricePer ?? 1,
            ExternalMinimumPrice = x.o.SubcontractMinPrice ?? 0, ExternalTransportPrice = x.o.SubcontractTransportPrice ?? 0,
            ExternalTransportPer = x.o.SubcontractTransportPriceType ?? 0, ExternalCurrency = x.o.SubcontractCurrency ?? "",
            ExternalItemCode = x.o.SubcontractItemCode ?? "", CreateDate = x.o.CreatedTimestamp ?? DateTime.Today,
            CardCode = x.o.VendorCode, Bitmap = x.o.BitmapName, Color = x.o.ColorId, PositionText = x.o.PositionText
        }).ToList();
    }

    /// <summary>
    /// Cancelled receipts are dropped, and a null Cancel counts as not cancelled. The start time
    /// must satisfy periodStart &lt;= AnfZeit &lt; periodEnd. For a January period (Jan 1 to Feb
    /// 1), a receipt starting at Feb 1 00:00 belongs to the next period. A null AnfZeit fails both
    /// comparisons, so that row is excluded.
    /// </summary>
    private async Task<List<GalsalorTimeReceipt>> LoadTimeReceiptsAsync(int docEntry, DateTime periodStart,
        DateTime periodEnd, IReadOnlyDictionary<string, string> setup, CancellationToken ct)
    {
        var rows = await dbContext.ProductionTimes.AsNoTracking()
            .Where(t => t.BelnrId == docEntry && (t.Cancel ?? 0) == 0
                && t.AnfZeit >= periodStart && t.AnfZeit < periodEnd)
            .OrderBy(t => t.BelposId).ThenBy(t => t.PosId).ThenBy(t => t.AnfZeit)
            .ToListAsync(ct);
        // End falls back to the start, so a receipt with no end has zero length. RecordedStart and
        // RecordedEnd keep the raw nullable values. External is "J" only when the flag is exactly
        // true, and a null flag gives "N".
        return rows.Select(t => new GalsalorTimeReceipt
        {
            LineNumber = t.BelposId, PositionId = t.PosId, ResourcePositionId = t.ResourcenposId ?? 0,
            PersonnelName = t.DisplayName, PersonnelId = t.PersId, ResourceId = t.APlatzId,
            Marginal = t.KostenGk, Full = t.KostenVk,
            AdditionalMarginal = t.AdditionalCostGk ?? 0, AdditionalFull = t.AdditionalCostVk ?? 0,
            AdditionalPersonnelMarginal = t.AdditionalPCostGk ?? 0, AdditionalPersonnelFull = t.AdditionalPCostVk ?? 0,
            TimeTypeId = t.TimeTypeId ?? "", PersonnelMarginal = t.PCostGk ?? 0, PersonnelFull = t.PCostVk ?? 0,
            PersonnelTimeTypeId = t.PTimeTypeId ?? "", External = t.Auswaertsbearbeitung == true ? "J" : "N",
            ExternalCost = t.ExternalCost ?? 0, Start = t.AnfZeit ?? periodStart, End = t.EndZeit ?? t.AnfZeit ?? periodStart,
            RecordedStart = t.AnfZeit, RecordedEnd = t.EndZeit, Minutes = t.Zeit, CostCenter = t.KststId,
            QuantityGood = t.MengeGut
        }).ToList();
    }

    // Tool draw-off per (position, operation): the quantities and minutes of the time receipts booked with a tool.
    private async Task<Dictionary<(int PositionId, int LineNumber), (decimal Quantity, decimal Time)>> LoadToolUsageAsync(
        int docEntry, CancellationToken ct)
    {
        // Only uncancelled receipts with a non-empty WkzId count, and there is no period filter.
        // Rows are grouped by (BelposId, PosId), and quantity is good plus bad with nulls as 0.
        // For example, receipts of 5 good and 1 bad plus 3 good and null bad give a quantity of 9.
        var rows = await dbContext.ProductionTimes.AsNoTracking()
            .Where(t => t.BelnrId == docEntry && (t.Cancel ?? 0) == 0 && t.WkzId != null && t.WkzId != "")
            .GroupBy(t => new { t.BelposId, t.PosId })
            .Select(g => new { g.Key.BelposId, g.Key.PosId,
                Quantity = g.Sum(t => (t.MengeGut ?? 0) + (t.MengeSchlecht ?? 0)), Time = g.Sum(t => t.Zeit) })
            .ToListAsync(ct);
        // The key tuple is built from BelposId first and PosId second, so a lookup must pass its
        // values in that order.
        return rows.ToDictionary(r => (r.BelposId, r.PosId), r => (r.Quantity, r.Time));
    }

    /// <summary>
    /// Returns the distinct position line numbers that have at least one purchase order line for
    /// this work order. The list is sent to the database as an IN filter, so an empty positions
    /// list yields an empty set.
    /// </summary>
    private async Task<HashSet<int>> LinesWithPurchaseOrdersAsync(int docEntry, List<GalsalorPosition> positions,
        CancellationToken ct)
    {
        var lines = positions.Select(p => p.LineNumber).ToList();
        return (await dbContext.PurchaseOrderLines.AsNoTracking()
                .Where(l => l.WoId == docEntry && l.WoPosId != null && lines.Contains(l.WoPosId.Value))
                .Select(l => l.WoPosId!.Value).Distinct().ToListAsync(ct))
            .ToHashSet();
    }

    // Purchase order lines of the work order's subcontracted operations: 'O' while open, 'C' once closed.
    private async Task<List<GalsalorPurchase>> LoadPurchasesAsync(int docEntry, DateTime periodStart,
        DateTime periodEnd, CancellationToken ct)
    {
        // Restricts the query to purchase lines that carry an item code.
        var rows = await PurchaseLinesAsync(docEntry, periodStart, periodEnd, items: true, ct);
        // Type is "C" only for a LineStatus of exactly "C". Any other status, including null, maps
        // to "O". Price keeps LineTotal nullable.
        return rows.Select(r => new GalsalorPurchase
        {
            LineNumber = r.l.WoPosId ?? 0, PositionId = r.l.WoOperationId ?? 0,
            Type = r.l.LineStatus == "C" ? "C" : "O", Quantity = r.l.Quantity, Name = "Purchase order",
            DocNum = r.h.DocNum, CardCode = r.h.CardCode, CardName = r.h.CardName, DocDate = r.h.DocDate,
            Price = r.l.LineTotal
        }).ToList();
    }

    // Service purchase order lines (no item) of the work order's operations.
    private async Task<List<GalsalorServicePurchase>> LoadServicePurchasesAsync(int docEntry, DateTime periodStart,
        DateTime periodEnd, CancellationToken ct)
    {
        // Restricts the query to lines with a null item code. Unlike item purchases, a null
        // LineTotal becomes 0 here.
        var rows = await PurchaseLinesAsync(docEntry, periodStart, periodEnd, items: false, ct);
        return rows.Select(r => new GalsalorServicePurchase
        {
            LineNumber = r.l.WoPosId ?? 0, PositionId = r.l.WoOperationId ?? 0, DocNum = r.h.DocNum,
            CardCode = r.h.CardCode, CardName = r.h.CardName, DocDate = r.h.DocDate, Price = r.l.LineTotal ?? 0
        }).ToList();
    }

    /// <summary>
    /// Shared by both purchase loaders, with the items flag choosing item lines or service lines.
    /// The inner join drops lines that have no header. The period is checked against the header's
    /// DocDate, not the line, and rows are ordered by document and line number.
    /// </summary>
    private async Task<List<(BeasBusiness.Models.PurchaseOrder.PurchaseOrderLineDB l, BeasBusiness.Models.PurchaseOrder.PurchaseOrderDB h)>>
        PurchaseLinesAsync(int docEntry, DateTime periodStart, DateTime periodEnd, bool items, CancellationToken ct)
    {
        var rows = await dbContext.PurchaseOrderLines.AsNoTracking()
            .Where(l => l.WoId == docEntry && (items ? l.ItemCode != null : l.ItemCode == null))
            .Join(dbContext.PurchaseOrders.AsNoTracking(), l => l.DocEntry, h => h.DocEntry, (l, h) => new { l, h })
            .Where(x => x.h.DocDate >= periodStart && x.h.DocDate < periodEnd)
            .OrderBy(x => x.l.DocEntry).ThenBy(x => x.l.LineNum)
            .ToListAsync(ct);
        return rows.Select(x => (x.l, x.h)).ToList();
    }

    // The schema lines saved for each position (those of no post-calculation run).
    private async Task<Dictionary<int, IReadOnlyList<GalsalorSchemaLine>>> LoadPositionSchemasAsync(int docEntry,
        CancellationToken ct)
    {
        // Lines with CalcHeaderId 0 and CalcNrId 0 are the per-position copies. They are sorted
        // before grouping so that each group keeps its SortOrder sequence.
        var rows = await dbContext.WorkOrderCalculationSchemas.AsNoTracking()
            .Where(s => s.DocEntry == docEntry && s.CalcHeaderId == 0 && s.CalcNrId == 0)
            .OrderBy(s => s.LineNumber).ThenBy(s => s.SortOrder)
            .ToListAsync(ct);
        // Positions with no saved lines have no key at all rather than an empty list, so callers
        // must handle a missing key.
        return rows.GroupBy(s => s.LineNumber)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<GalsalorSchemaLine>)g.Select(FromPositionSchema).ToList());
    }

    // The schema templates by schema id (lower case): the cost-type lines of each schema (BEAS_PK_TYPEN), in their sort order.
    private async Task<Dictionary<string, IReadOnlyList<GalsalorSchemaLine>>> LoadSchemaTemplatesAsync(CancellationToken ct)
    {
        // Rows with a null SchemaId are skipped, because they cannot be grouped by schema.
        var rows = await dbContext.OverheadCosts.AsNoTracking()
            .Where(t => t.SchemaId != null)
            .OrderBy(t => t.SchemaId).ThenBy(t => t.SortOrder)
            .ToListAsync(ct);
        // Ids are trimmed and lower-cased, so " ABC" and "abc" share one list. A lookup must
        // normalize its id the same way or it will miss. Price1 to Price4 go to Prices slots 0 to
        // 3.
        return rows.GroupBy(t => t.SchemaId!.Trim().ToLowerInvariant())
            .ToDictionary(g => g.Key, g => (IReadOnlyList<GalsalorSchemaLine>)g.Select(t => new GalsalorSchemaLine
            {
                Sort = t.SortOrder, BookingId = t.BuchNrId, Description = t.Designation, Bitmap = t.Bitmap, Color = t.Color,
                Kind = t.Type, SumPriceType = t.SumPriceType, PercentBase = t.PercentReference,
                PercentBaseFixed = t.PercentReferenceToFixed, PercentOnDiscount = t.PercentDiscountSurcharge,
                Reference = t.Reference, SumRange = t.SumRange, TimeTypeOrGroup = t.TimeTypeIdOrGroup,
                MarginalPercent = t.MarginalCostPercent, FullPercent = t.FullCostPercent,
                MarginalValue = t.MarginalCostValue, FullValue = t.FullCostValue,
                MarginalPerPiece = t.MarginalCostPerPiece, FullPerPiece = t.FullCostPerPiece,
                AccountPlanned = t.AccountDebit, AccountMarginal = t.AccountMarginalCost, AccountFull = t.AccountFullCost,
                AccountFixed = t.AccountManufacturing, AccountWip = t.AccountWip, SaveAs = t.SaveAs,
                VisibleTime = t.VisibleTime, CalculatePlanned = t.CalculateInPrecalculation,
                CalculateActual = t.CalculateInPostcalculation, ScriptId = t.ScriptId,
                PlannedMinutes = t.TimeTarget, ActualMinutes = t.TimeActual,
                Prices = { [0] = t.Price1, [1] = t.Price2, [2] = t.Price3, [3] = t.Price4 }
            }).ToList());
    }

    /// <summary>
    /// Casting to object makes the call statically bound, so Movement is chosen at compile time
    /// instead of by the runtime binder. The type letter and transaction number are fixed for each
    /// wrapper.
    /// </summary>
    private static GalsalorMovement _AsGre(dynamic h) => Movement((object)h, "r", 59);

    private static GalsalorMovement _AsGreAf(dynamic h) => Movement((object)h, "G", 60);

    /// <summary>
    /// The members of h are read by name at run time, so a row without one of them throws only when
    /// this runs. StockPrice is preferred over Price. Quantity is multiplied by NumPerMsr, which
    /// defaults to 1: 4 × 12 = 48, and at a price of 2.5 the Total is 120. A null quantity or price
    /// gives a null Total. LineNum and DocEntry are cast to a plain int, and WhsCode defaults to
    /// "ALL".
    /// </summary>
    private static GalsalorMovement Movement(dynamic h, string type, int transType)
    {
        decimal? price = (decimal?)h.StockPrice ?? (decimal?)h.Price;
        decimal? quantity = (decimal?)h.Quantity * ((decimal?)h.NumPerMsr ?? 1m);
        return new GalsalorMovement
        {
            LineNumber = (int?)h.WoPosId ?? 0, PositionId = (int?)h.WoOperationId ?? 0, TransType = transType,
            EvalSystem = (string?)h.ValuationMethod, LineNum = (int)h.LineNum, WhsCode = (string?)h.WhsCode ?? "ALL",
            Type = type, DocEntry = (int)h.DocEntry, Price = price, Quantity = quantity, Total = price * quantity,
            ItemCode = (string?)h.ItemCode, Description = (string?)h.Description, ProfitCenter = (string?)h.CostCenter
        };
    }
}
