/*
 * Answers post-calculation cost questions for production orders: item prices converted by currency
 * rate, inventory layer values, the last receipt, issue and purchase prices, batch-calculation
 * standard costs, material group surcharges, journal lines and price list names. Raw SQL runs
 * through one PkSql instance and EF Core queries run untracked on the same context. Two
 * constructor flags change behaviour. continuousInventory switches the last receipt and issue
 * prices to inventory layer values, and directRate picks multiplication or division by a document
 * line's rate. Rate lookups all go through one valuation object, whose MissingRates collection is
 * exposed unchanged.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.Item;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Post-calculation lookups: price determinations, currency rates, standard costs, material group
/// surcharges, work-in-progress journal lines and price lists, over the shared <see cref="PkSql"/> connection.
/// </summary>
internal sealed class GalsalorLookups : IGalsalorLookups
{
    private readonly BeasDbContext db;
    /// <summary>
    /// When true, LastGoodsReceiptPriceAsync and LastIssuePriceAsync take values from the OIVL/IVL1
    /// inventory layers instead of document line prices.
    /// </summary>
    private readonly bool continuousInventory;
    /// <summary>
    /// When true, document prices are multiplied by the line Rate, otherwise divided: price 10 at
    /// rate 2 gives 20 or 5.
    /// </summary>
    private readonly bool directRate;
    private readonly PkValuation valuation;
    private readonly PkSql sql;

    public GalsalorLookups(BeasDbContext db, ISystemSettingsRepository settings,
        bool continuousInventory, bool directRate)
    {
        this.db = db;
        this.continuousInventory = continuousInventory;
        this.directRate = directRate;
        // One valuation instance serves both price determination and rate lookups, so MissingRates
        // covers every rate lookup made through this object.
        valuation = new PkValuation(db, settings, null);
        sql = new PkSql(db);
    }

    /// <inheritdoc/>
    public async Task<decimal> PriceAsync(string method, string itemCode, decimal quantity,
        string whsCode, CancellationToken ct)
    {
        // A null warehouse becomes an empty string. The determined price comes back in its own
        // currency and is converted by that currency's rate with no date, so a price of 5 at rate
        // 1.1 returns 5.5.
        var (price, currency) = await valuation.PriceDeterminationAsync(method, itemCode, "",
            -99, whsCode ?? "", ct, quantity);
        return price * await valuation.RateAsync(currency, null, ct);
    }

    /// <inheritdoc/>
    public async Task<decimal?> LayerValueAsync(int transType, int docEntry, int lineNum, CancellationToken ct)
        => PkSql.Dec((await sql.FirstAsync(
            "SELECT SUM(\"IVL1\".\"CalcPrice\" * (COALESCE(\"IVL1\".\"LayerInQty\", 0) + COALESCE(\"IVL1\".\"LayerOutQ\", 0))) "
            + "FROM \"OIVL\" INNER JOIN \"IVL1\" ON \"IVL1\".\"TransSeq\" = \"OIVL\".\"TransSeq\" "
            + "WHERE \"OIVL\".\"TransType\" = {0} AND \"OIVL\".\"CreatedBy\" = {1} AND \"OIVL\".\"DocLineNum\" = {2}",
            ct, transType, docEntry, lineNum))?[0]);

    /// <inheritdoc/>
    public async Task<decimal?> LastGoodsReceiptPriceAsync(string itemCode, CancellationToken ct)
    {
        // Goods receipt lines (PDN1) pair with layer transaction type 20.
        if (continuousInventory)
            return await LastDocumentLayerPriceAsync("PDN1", 20, itemCode, ct);
        // The newest PDN1 line by DocEntry is used, and a null or zero Rate or NumPerMsr counts as
        // 1. Price 12 with Rate 0 and NumPerMsr 4 gives 12 / 1 / 4 = 3. The result is null when
        // the item has no receipt line.
        return PkSql.Dec((await sql.FirstAsync(
            "SELECT \"Price\" " + (directRate ? "*" : "/")
            + " CASE WHEN COALESCE(\"Rate\", 0) = 0 THEN 1 ELSE \"Rate\" END / CASE WHEN COALESCE(\"NumPerMsr\", 0) = 0 THEN 1 ELSE \"NumPerMsr\" END "
            + "FROM \"PDN1\" WHERE \"ItemCode\" = {0} ORDER BY \"DocEntry\" DESC", ct, itemCode))?[0]);
    }

    /// <inheritdoc/>
    public async Task<decimal> LastPurchasePriceAsync(string itemCode, CancellationToken ct)
    {
        var row = await db.Items.AsNoTracking().Where(i => i.ItemCode == itemCode)
            .Select(i => new { i.LastPurchasePrice, i.LastPurchaseCurrency })
            .FirstOrDefaultAsync(ct);
        // An unknown item or a null, zero or negative price yields 0, not null as the other
        // last-price methods return.
        if (row == null || (row.LastPurchasePrice ?? 0m) <= 0m) return 0m;
        decimal value = row.LastPurchasePrice!.Value;
        return value * await valuation.RateAsync(row.LastPurchaseCurrency, null, ct);
    }

    /// <inheritdoc/>
    public async Task<decimal?> LastIssuePriceAsync(string itemCode, int docEntry, int lineNumber,
        int positionId, CancellationToken ct)
    {
        // Goods issue lines (IGE1) pair with layer transaction type 60. This branch looks up the
        // item's newest issue line alone, and docEntry, lineNumber and positionId apply only to
        // the query below.
        if (continuousInventory)
            return await LastDocumentLayerPriceAsync("IGE1", 60, itemCode, ct);
        // The line must also match the order, order line and position fields. Unlike the receipt
        // price, no NumPerMsr division is applied here.
        return PkSql.Dec((await sql.FirstAsync(
            "SELECT \"Price\" " + (directRate ? "*" : "/")
            + " CASE WHEN COALESCE(\"Rate\", 0) = 0 THEN 1 ELSE \"Rate\" END "
            + "FROM \"IGE1\" WHERE \"ItemCode\" = {0} AND \"U_belnrid\" = {1} AND \"U_belposid\" = {2} AND \"U_posid\" = {3} ORDER BY \"DocEntry\" DESC",
            ct, itemCode, docEntry, lineNumber, positionId))?[0]);
    }

    /// <summary>
    /// Takes the item's newest line in the given table and turns its quantity into inventory units,
    /// scaling by NumPerMsr only when it is positive. The line's layer value is then divided by
    /// that quantity. Quantity 5 with NumPerMsr 2 gives 10, and a layer value of 50 gives 5 per
    /// unit.
    /// </summary>
    private async Task<decimal?> LastDocumentLayerPriceAsync(string table, int transType,
        string itemCode, CancellationToken ct)
    {
        var line = await sql.FirstAsync(
            "SELECT \"DocEntry\", \"LineNum\", \"Quantity\" * CASE WHEN COALESCE(\"NumPerMsr\", 0) > 0 THEN \"NumPerMsr\" ELSE 1 END "
            + "FROM \"" + table + "\" WHERE \"ItemCode\" = {0} ORDER BY \"DocEntry\" DESC",
            ct, itemCode);
        // Null when the item has no line in the table.
        if (line == null) return null;
        // DocEntry and LineNum are read as long values and truncated to int, and null becomes 0.
        decimal? value = await LayerValueAsync(transType, (int)PkSql.Long(line[0]).GetValueOrDefault(),
            (int)PkSql.Long(line[1]).GetValueOrDefault(), ct);
        decimal qty = PkSql.Dec(line[2]) ?? 0m;
        // A zero quantity returns the total layer value undivided instead of dividing by zero. A
        // null layer value stays null.
        return qty == 0m ? value : value / qty;
    }

    /// <inheritdoc/>
    public async Task<GalsalorStandardCost?> StandardCostAsync(string calculationId, string itemCode,
        CancellationToken ct)
    {
        // A calculation id that is not an invariant-culture integer yields null instead of
        // throwing.
        if (!int.TryParse(calculationId, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int id))
            return null;
        // Price rows are joined to batch headers and filtered by header Id and item. The highest
        // HeaderId comes first, so it wins when several headers match.
        var row = await db.CalculationPrices.AsNoTracking()
            .Join(db.BatchCalculationHeaders.AsNoTracking(), p => p.HeaderId, h => h.HeaderId,
                (p, h) => new { p, h })
            .Where(x => x.h.Id == id && x.p.ItemCode == itemCode)
            .OrderByDescending(x => x.h.HeaderId)
            .Select(x => new
            {
                x.p.MaterialMarginalCost, x.p.MaterialFullCost, x.p.LabourMarginalCost, x.p.LabourFullCost,
                x.p.MaterialSurchargeMarginalCost, x.p.MaterialSurchargeFullCost
            })
            .FirstOrDefaultAsync(ct);
        // Null cost columns become 0 in the returned standard cost.
        return row == null ? null
            : new GalsalorStandardCost(row.MaterialMarginalCost ?? 0m, row.MaterialFullCost ?? 0m,
                row.LabourMarginalCost ?? 0m, row.LabourFullCost ?? 0m,
                row.MaterialSurchargeMarginalCost ?? 0m, row.MaterialSurchargeFullCost ?? 0m);
    }

    /// <inheritdoc/>
    public async Task<(decimal? OverheadPct, decimal? Surcharge, string? WhsCode)?> ItemGroupSurchargeAsync(
        string itemCode, CancellationToken ct)
    {
        // An inner join, so an item without a matching material group returns null, the same as an
        // unknown item. The tuple carries the full-cost percent, the marginal-cost percent and the
        // item's cost center, in that order.
        var row = await db.Items.AsNoTracking()
            .Join(db.MaterialGroups.AsNoTracking(), i => i.MaterialGroupCode, g => g.Code,
                (i, g) => new { i, g })
            .Where(x => x.i.ItemCode == itemCode)
            .Select(x => new
            {
                x.g.FullCostsSurchargePercent,
                x.g.MarginalCostsSurchargePercent,
                x.i.CostCenter
            })
            .FirstOrDefaultAsync(ct);
        return row == null
            ? null
            : (row.FullCostsSurchargePercent, row.MarginalCostsSurchargePercent, row.CostCenter);
    }

    /// <inheritdoc/>
    public Task<decimal> CurrencyRateAsync(string? currency, DateTime? date, CancellationToken ct)
        => valuation.RateAsync(currency, date, ct);

    /// <inheritdoc/>
    public IReadOnlyCollection<(string Currency, DateTime Date)> MissingRates => valuation.MissingRates;

    /// <inheritdoc/>
    public Task<IReadOnlyList<GalsalorJournalLine>> JournalLinesAsync(int docEntry, int lineNumber, CancellationToken ct)
        => JournalLinesAsync(db, docEntry, lineNumber, ct);

    /// <summary>
    /// Lines booked onto a production order's journal entries, with the WIP flag of their account:
    /// the journal history lines, the direct journal lines (JDT1) plus the goods issues and
    /// receipts (IGE1 / IGN1).
    /// </summary>
    internal static async Task<IReadOnlyList<GalsalorJournalLine>> JournalLinesAsync(
        BeasDbContext db, int docEntry, int lineNumber, CancellationToken ct)
    {
        // Static, so it can be called with just a context. It builds its own PkSql for that
        // reason.
        var sql = new PkSql(db);
        // GroupJoin with DefaultIfEmpty acts as a left join. History lines whose account has no
        // WIP flag row are kept, with null account and flag.
        var history = await db.JournalHistory.AsNoTracking()
            .Where(h => h.WoId == docEntry && h.WoPosId == lineNumber)
            .GroupJoin(db.GlAccountWipFlags.AsNoTracking(), h => h.Account, a => a.AcctCode,
                (h, accounts) => new { h, accounts })
            .SelectMany(x => x.accounts.DefaultIfEmpty(), (x, account) => new
            {
                x.h.LineId, x.h.Reference, x.h.TransId, x.h.ReceiptType, x.h.TimeReceiptNumber,
                x.h.Debit, x.h.Credit, account.AcctCode, WipFlag = account.Flag
            })
            .ToListAsync(ct);
        // History lines are tagged with a fixed source label and position 0, and null flags,
        // accounts, time receipts, debits and credits become empty or 0.
        var listed = history.Select(h => new GalsalorJournalLine(
            h.WipFlag ?? "", h.LineId, h.Reference, h.TransId, "BEAS_JOURNAL_HISTORIE", 0,
            h.ReceiptType, h.TimeReceiptNumber ?? 0, h.AcctCode ?? "",
            h.Debit ?? 0m, h.Credit ?? 0m)).ToList();
        // One column template is shared by all three SELECTs so the UNION ALL columns line up.
        // {REF}, {TABLE} and {POS} are replaced as text, unlike the numbered {0} to {5} query
        // parameters.
        const string directCols = "COALESCE(\"OACT\".\"U_beas_wip\", ''), \"JDT1\".\"Line_ID\", {REF}, \"JDT1\".\"TransId\", "
            + "'{TABLE}', {POS}, \"JDT1\".\"U_beas_receipttyp\", \"JDT1\".\"U_beas_timereceipt\", \"OACT\".\"AcctCode\", "
            + "\"JDT1\".\"Debit\", \"JDT1\".\"Credit\"";
        // {TABLE} becomes a quoted literal naming the row's source. Direct journal lines get
        // position 0.
        string direct = directCols.Replace("{REF}", "COALESCE(\"JDT1\".\"U_beas_reference\", \"JDT1\".\"Ref2\", '')")
            .Replace("{TABLE}", "JDT1").Replace("{POS}", "0");
        // Issue rows take their position from the grouped IGE1 subquery below.
        string issue = directCols.Replace("{REF}", "COALESCE(\"JDT1\".\"U_beas_reference\", \"JDT1\".\"Ref2\", '')")
            .Replace("{TABLE}", "IGE1").Replace("{POS}", "\"IGE1\".\"U_posid\"");
        string receipt = directCols.Replace("{REF}", "COALESCE(\"JDT1\".\"U_beas_reference\", \"JDT1\".\"Ref2\", '')")
            .Replace("{TABLE}", "IGN1").Replace("{POS}", "\"IGN1\".\"U_posid\"");
        // There are three branches. Journal entries tied directly to the order line, other than
        // transaction types 59 and 60, come first. Type 60 entries are then matched through goods
        // issue lines and type 59 entries through goods receipt lines. The subqueries group per
        // document, order and order line and keep the lowest position. A document with several
        // lines for one order line therefore joins once and does not repeat its journal lines.
        // Each branch needs its own pair of docEntry and lineNumber parameters.
        var rows = await sql.AllAsync(
            "SELECT " + direct + " FROM \"JDT1\" LEFT JOIN \"OACT\" ON \"JDT1\".\"Account\" = \"OACT\".\"AcctCode\" "
            + "LEFT JOIN \"OJDT\" ON \"OJDT\".\"TransId\" = \"JDT1\".\"TransId\" "
            + "WHERE \"OJDT\".\"U_belnrid\" = {0} AND \"OJDT\".\"U_belposid\" = {1} AND \"OJDT\".\"TransType\" <> 59 AND \"OJDT\".\"TransType\" <> 60 "
            + "UNION ALL SELECT " + issue + " FROM \"JDT1\" LEFT JOIN \"OACT\" ON \"JDT1\".\"Account\" = \"OACT\".\"AcctCode\" "
            + "LEFT JOIN \"OJDT\" ON \"OJDT\".\"TransId\" = \"JDT1\".\"TransId\" LEFT JOIN \"OIGE\" ON \"OJDT\".\"CreatedBy\" = \"OIGE\".\"DocEntry\" "
            + "LEFT JOIN (SELECT \"DocEntry\", \"U_belnrid\", \"U_belposid\", MIN(\"U_posid\") AS \"U_posid\" FROM \"IGE1\" "
            + "GROUP BY \"DocEntry\", \"U_belnrid\", \"U_belposid\") \"IGE1\" ON \"OIGE\".\"DocEntry\" = \"IGE1\".\"DocEntry\" "
            + "WHERE \"OJDT\".\"TransType\" = 60 AND \"IGE1\".\"U_belnrid\" = {2} AND \"IGE1\".\"U_belposid\" = {3} "
            + "UNION ALL SELECT " + receipt + " FROM \"JDT1\" LEFT JOIN \"OACT\" ON \"JDT1\".\"Account\" = \"OACT\".\"AcctCode\" "
            + "LEFT JOIN \"OJDT\" ON \"OJDT\".\"TransId\" = \"JDT1\".\"TransId\" LEFT JOIN \"OIGN\" ON \"OJDT\".\"CreatedBy\" = \"OIGN\".\"DocEntry\" "
            + "LEFT JOIN (SELECT \"DocEntry\", \"U_belnrid\", \"U_belposid\", MIN(\"U_posid\") AS \"U_posid\" FROM \"IGN1\" "
            + "GROUP BY \"DocEntry\", \"U_belnrid\", \"U_belposid\") \"IGN1\" ON \"OIGN\".\"DocEntry\" = \"IGN1\".\"DocEntry\" "
            + "WHERE \"OJDT\".\"TransType\" = 59 AND \"IGN1\".\"U_belnrid\" = {4} AND \"IGN1\".\"U_belposid\" = {5}",
            ct, docEntry, lineNumber, docEntry, lineNumber, docEntry, lineNumber);
        // Columns are read by position in template order. Nulls become an empty string or 0, and
        // integer columns are truncated from long.
        listed.AddRange(rows.Select(r => new GalsalorJournalLine(
            PkSql.Str(r[0]) ?? "", (int)PkSql.Long(r[1]).GetValueOrDefault(), PkSql.Str(r[2]), (int)PkSql.Long(r[3]).GetValueOrDefault(),
            PkSql.Str(r[4]) ?? "", (int)PkSql.Long(r[5]).GetValueOrDefault(), PkSql.Str(r[6]),
            (int)PkSql.Long(r[7]).GetValueOrDefault(), PkSql.Str(r[8]) ?? "", PkSql.Dec(r[9]) ?? 0m, PkSql.Dec(r[10]) ?? 0m)));
        // History lines come first, followed by the SQL rows in union order.
        return listed;
    }

    /// <inheritdoc/>
    public async Task<string?> PriceListNameAsync(string listNum, CancellationToken ct)
    {
        // A list number that does not parse as a short yields null. An unknown number also yields
        // null through FirstOrDefaultAsync.
        if (!short.TryParse(listNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out short number))
            return null;
        return await db.PriceLists.AsNoTracking().Where(p => p.ListNum == number).Select(p => p.ListName)
            .FirstOrDefaultAsync(ct);
    }
}
