/*
 * Works out the material price of one precalculation structure line from SAP tables and writes it,
 * with up to eight quantity breaks, onto the line. ValuateAsync clears the line's breaks and tries
 * a blanket agreement, then a business partner special price. If neither applies, it runs one or
 * two valuation passes: a numeric code goes to PriceListAsync, a letter code to
 * PriceDeterminationAsync. Every foreign price passes through RateAsync, which loads the company
 * settings once via LoadCompanyAsync and records each missing dated rate in MissingRates. Partner
 * prices can also come from an optional item price service, whose queries are cached per type,
 * item, partner and quantity and can be prefetched in one batch.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Precalculation.Engine;

// Prices the material of a precalculation structure line: agreement, special price,
// price list or price determination. Writes the quantity breaks and the chosen price
// onto the line; missing exchange rates are collected for the caller.
internal sealed class PkValuation(
    BeasDbContext db,
    ISystemSettingsRepository settings,
    ISapItemPriceService? itemPrices = null)
{
    /// <summary>
    /// All SQL in the class goes through this one helper; the arguments after the cancellation
    /// token fill the {0}, {1}, … placeholders of each query in order.
    /// </summary>
    private readonly PkSql sql = new(db);

    /// <summary>
    /// Company settings from OADM, loaded lazily by LoadCompanyAsync. mainCurrency doubles as the
    /// loaded flag, because it is at least empty after the first load. directRate decides whether
    /// ORTT rates are used as read or inverted, priceSys enables warehouse-level averages, and
    /// contInvnt switches last document prices to inventory layers.
    /// </summary>
    private string? mainCurrency, directRate, priceSys, contInvnt;
    /// <summary>
    /// Currency and date pairs for which RateAsync found no rate on that exact day; the set keeps
    /// each pair once across all lines valued by this instance.
    /// </summary>
    private readonly HashSet<(string Currency, DateTime Date)> missingRates = [];
    /// <summary>
    /// Results of PartnerHasGrossPriceListAsync per partner code, compared case-insensitively, so
    /// each partner is looked up at most once.
    /// </summary>
    private readonly Dictionary<string, bool> grossPriceLists = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Service queries per type, item, partner and quantity. A null value is stored for partners
    /// with a gross price list, so they are not checked again.
    /// </summary>
    private readonly Dictionary<(string Typ, string Item, string Card, decimal Quantity), SapItemPriceQuery?>
        serviceLayerQueries = [];

    /// <summary>
    /// Read by the caller after valuation to report rates that were replaced by the most recent
    /// stored one.
    /// </summary>
    internal IReadOnlyCollection<(string Currency, DateTime Date)> MissingRates => missingRates;

    // The stored column of the calculation price; falls back to the default column name.
    private string CalculationPriceColumn =>
        db.Model.FindEntityType(typeof(ItemDB))?.FindProperty(nameof(ItemDB.CalculationPrice))?.GetColumnName()
        ?? "U_kalk_pr";

    /// <summary>
    /// Entry point for one line. The structure flag lets the header's SpecialPrice and
    /// BlanketAgreementPrice override the settings unless they are -1. The first source that yields
    /// a price wins: agreement, then special price, then valuation pass one, then pass two.
    /// </summary>
    public async Task ValuateAsync(
        PrecalculationDB header, PrecalculationStructureDB line, CancellationToken ct = default,
        bool structure = false)
    {
        await LoadCompanyAsync(ct);

        // These four settings are the only ones this method reads: the default valuation code, the
        // special price switch, the agreement switch and the valuation code for negative
        // quantities.
        var setup = await settings.GetMapAsync(
            ["kalk_bewertung", "kalk_bsonderpreis", "kalk_bblanketagreementprice", "price_negativ_bom"]);
        // Dated special price and price list rows are checked against the header completion date,
        // falling back to now; agreements and exchange rates use today instead.
        var deliveryDate = header.CompletionDate ?? DateTime.Now;

        // Absent keys and empty settings take the default the call site passes.
        string Setting(string name, string fallback)
            => setup.TryGetValue(name, out var value) && !string.IsNullOrEmpty(value) ? value : fallback;

        // All break quantities and prices are cleared before the item check, so a line without
        // item code ends with zeroed breaks and no slot keeps a value from an earlier valuation.
        line.ScaleQuantity1 = 0;
        line.ScaleQuantity2 = 0;
        line.ScaleQuantity3 = 0;
        line.ScaleQuantity4 = 0;
        line.ScaleQuantity5 = 0;
        line.ScaleQuantity6 = 0;
        line.ScaleQuantity7 = 0;
        line.ScaleQuantity8 = 0;

        // Break prices three and four live in SchemaValue and SchemaValueMarginal, the same
        // mapping SetStep uses.
        line.ScalePrice1 = 0;
        line.ScalePrice2 = 0;
        line.SchemaValue = 0;
        line.SchemaValueMarginal = 0;
        line.ScalePrice5 = 0;
        line.ScalePrice6 = 0;
        line.ScalePrice7 = 0;
        line.ScalePrice8 = 0;

        // Both switches stay 0 for negative quantities, so that branch skips the agreement and the
        // special price.
        long specialPriceElement = 0, blanketAgreementPrice = 0;
        string valuationSetting, valuation2Setting, cardCodeSource;

        if (line.QuantityInventory < 0)
        {
            // Negative quantity rows neither use the special price nor the blanket agreement.
            valuationSetting = Setting("price_negativ_bom", "E");
            // The second pass is disabled for negative quantities, because the loop stops at "N".
            valuation2Setting = "N";
            cardCodeSource = (line.CardCode ?? string.Empty).Trim();
        }
        else
        {
            // A null header code falls back to the kalk_bewertung setting and then to "E"; an
            // empty header code is kept as it is.
            valuationSetting = header.MaterialValuation ?? Setting("kalk_bewertung", "E");
            valuation2Setting = header.MaterialValuation2 ?? "N";
            cardCodeSource = (line.CardCode ?? string.Empty).Trim();

            // Example: structure true with header SpecialPrice 1 gives 1; header -1 or structure
            // false reads kalk_bsonderpreis, where only "J" gives 1. Any other header value is
            // taken as is, but only 1 enables the special price below.
            specialPriceElement = structure && header.SpecialPrice is { } headerSpecialPrice && headerSpecialPrice != -1
                ? headerSpecialPrice
                : Setting("kalk_bsonderpreis", "N") == "J" ? 1 : 0;
            // Same rule for the agreement, but the setting defaults to "J", so agreements are
            // checked unless the setting is present with another value.
            blanketAgreementPrice = structure && header.BlanketAgreementPrice is { } headerAgreementPrice && headerAgreementPrice != -1
                ? headerAgreementPrice
                : Setting("kalk_bblanketagreementprice", "J") == "J" ? 1 : 0;
        }

        var itemCode = (line.ItemCode ?? string.Empty).Trim();
        // Lines without an item keep the cleared breaks and get no price.
        if (itemCode == string.Empty) return;

        var found = false;
        decimal itemNumberPriceUnit = 1, itemNumberInvUnit = 1;
        // A unit group of 0 or none disables every unit conversion below.
        var ugpEntry = line.UnitGroup ?? 0;

        // Partner-specific sources need a card code; without one the line goes straight to the
        // valuation passes.
        if (cardCodeSource != string.Empty)
        {
            // Blanket agreement first.
            if (blanketAgreementPrice == 1 && line.CardCode is { Length: > 0 } cardCode)
            {
                // Takes the agreement with the lowest AbsID among active, uncancelled agreements
                // of type 'S' for partner and item whose end date is today or later; the start
                // date is not checked here. The query uses the untrimmed line.CardCode.
                var agreement = await sql.FirstAsync("""
                    SELECT "OOAT"."AbsID", "OAT1"."UnitPrice", "OAT1"."Currency", "OAT1"."UomCode"
                      FROM "OAT1"
                     INNER JOIN "OOAT" ON "OOAT"."AbsID" = "OAT1"."AgrNo"
                     WHERE "OOAT"."BpCode" = {0}
                       AND "OOAT"."Cancelled" = 'N'
                       AND "OAT1"."ItemCode" = {1}
                       AND "OOAT"."Type" = 'S'
                       AND "OOAT"."Status" = 'A'
                       AND "OOAT"."EndDate" >= {2}
                     ORDER BY "OOAT"."AbsID"
                    """, ct, cardCode, itemCode, DateTime.Today);

                if (agreement is not null)
                {
                    // Any matching agreement counts as found, even with a zero unit price, so
                    // neither the special price nor a valuation pass follows.
                    found = true;
                    var lc_preis = PkSql.Dec(agreement[1]) ?? 0;

                    // Converted at today's rate, because RateAsync uses today for a null date.
                    lc_preis *= await RateAsync(PkSql.Str(agreement[2]), null, ct);

                    // The agreement price is quoted in the agreement's unit; scale it to the
                    // input unit of the line.
                    if (ugpEntry > 0)
                    {
                        var inputUom = await UomEntryAsync(line.InputUnit ?? string.Empty, ct);
                        var agreementUom = await UomEntryAsync(PkSql.Str(agreement[3]) ?? string.Empty, ct);
                        if (inputUom is not null && agreementUom is not null && inputUom != agreementUom)
                        {
                            // Example: 12.00 per box, box BaseQty 12, input unit piece with
                            // BaseQty 1 gives 12 / 12 * 1 = 1.00 per piece. A missing BaseQty
                            // keeps the factor 1 for that side.
                            itemNumberPriceUnit = await BaseQtyAsync(ugpEntry, agreementUom, ct) ?? itemNumberPriceUnit;
                            itemNumberInvUnit = await BaseQtyAsync(ugpEntry, inputUom, ct) ?? itemNumberInvUnit;
                            lc_preis = lc_preis / itemNumberPriceUnit * itemNumberInvUnit;
                        }
                    }

                    // Only the first break price is set; agreements write no further breaks, and
                    // PurchasePrice is left as it is.
                    line.ScalePrice1 = lc_preis;
                    line.BlanketAgreement = (int?)PkSql.Long(agreement[0]);
                }
            }

            // Special price last.
            if (!found && specialPriceElement == 1)
                found = await SpecialPriceAsync(
                    line, itemCode, cardCodeSource, ugpEntry, deliveryDate, ct);
        }

        if (found) return;

        // No agreement and no special price -> valuation setting, then the second one.
        var whsCode = line.WhsCode ?? string.Empty;
        // The line's own warehouse wins and a blank one takes the header warehouse; only the stock
        // average in PriceDeterminationAsync uses it.
        if (whsCode.Trim() == string.Empty) whsCode = header.WarehouseCode ?? string.Empty;

        for (var pass = 1; pass <= 2; pass++)
        {
            var valuationType = pass == 1 ? valuationSetting : valuation2Setting;
            // valuation2Setting defaults to "N", so a second pass runs only when a second code
            // other than "N" or empty is set.
            if (pass == 2 && (valuationType == null || valuationType == "N" || valuationType == ""))
                break;

            // A code that parses as a whole number other than 0 is a price list number; anything
            // else, including "0", is a price determination code such as "E" or "D".
            var priceListNum = long.TryParse(valuationType.Trim(), out var parsedListNum) ? parsedListNum : 0;
            if (priceListNum == 0)
            {
                // Non-numeric: price determination by valuation code.
                var (priceBefore, currency) = await PriceDeterminationAsync(
                    valuationType, itemCode, line.InventoryUnit ?? string.Empty,
                    line.UnitGroup ?? -99, whsCode, ct);
                // No card code is passed, so partner prices and the item price service are
                // skipped, and -99 lets PriceDeterminationAsync use the item's own unit group. The
                // returned currency is empty or the main currency, so the rate here is 1.
                line.PurchasePrice = priceBefore * await RateAsync(currency, null, ct);
                // The first break price follows the purchase price only if no source has set it
                // yet.
                if (line.ScalePrice1 == 0) line.ScalePrice1 = line.PurchasePrice;
            }
            else
            {
                await PriceListAsync(
                    line, itemCode, priceListNum, valuationType, ugpEntry, deliveryDate, ct);
            }

            // A positive purchase price stops the loop, so pass two only runs when pass one left
            // PurchasePrice at zero or below.
            if (line.PurchasePrice > 0) break;
        }
    }

    // Special price of the business partner, with its dated row and quantity breaks.
    internal async Task<bool> SpecialPriceAsync(
        PrecalculationStructureDB line, string itemCode, string cardCode, long ugpEntry,
        DateTime date, CancellationToken ct)
    {
        // Finds a valid OSPP row for item and partner whose validity window, where set, contains
        // the date; the join to OITM drops items that do not exist.
        var found = await sql.FirstAsync("""
            SELECT "OSPP"."Price", "OSPP"."Currency", "OITM"."NumInBuy"
              FROM "OSPP"
             INNER JOIN "OITM" ON "OITM"."ItemCode" = "OSPP"."ItemCode"
             WHERE "OSPP"."ItemCode" = {0}
               AND "OSPP"."CardCode" = {1}
               AND "OSPP"."Valid" = 'Y'
               AND ("OSPP"."ValidFrom" IS NULL OR "OSPP"."ValidFrom" <= {2})
               AND ("OSPP"."ValidTo" IS NULL OR "OSPP"."ValidTo" >= {2})
            """, ct, itemCode, cardCode, date);

        // Any matching OSPP row makes the method return true, even with price zero, so
        // ValuateAsync skips the valuation passes.
        if (found is null) return false;

        // Both factors stay 1 unless a unit conversion applies. They are reused for the dated row
        // and for every break, so all prices share one unit.
        var itemNumberPriceUnit = 1m;
        var itemNumberInvUnit = 1m;
        var lc_preis = PkSql.Dec(found[0]) ?? 0;

        // Convert the special price from the item's price unit into the input unit.
        if (ugpEntry > 0)
        {
            var priceUnit = PkSql.Str(
                (await sql.FirstAsync("""SELECT "PriceUnit" FROM "OITM" WHERE "ItemCode" = {0}""", ct, itemCode))?[0]);
            var inputUom = await UomEntryAsync(line.InputUnit ?? string.Empty, ct);

            // OITM.PriceUnit is compared as text with the input unit's UomEntry. A non-numeric
            // PriceUnit finds no BaseQty and keeps the factor 1.
            if (priceUnit is not null && inputUom is not null && priceUnit != inputUom.Value.ToString(CultureInfo.InvariantCulture))
            {
                itemNumberPriceUnit = await BaseQtyAsync(ugpEntry, long.TryParse(priceUnit, out var u) ? u : null, ct)
                                      ?? itemNumberPriceUnit;
                itemNumberInvUnit = await BaseQtyAsync(ugpEntry, inputUom, ct) ?? itemNumberInvUnit;
                lc_preis = lc_preis / itemNumberPriceUnit * itemNumberInvUnit;
            }
        }

        // Here the unit conversion comes before the rate, the reverse of the agreement path; for a
        // product the result is the same.
        lc_preis *= await RateAsync(PkSql.Str(found[1]), null, ct);
        line.ScalePrice1 = lc_preis;

        // A dated SPP1 row for the date replaces the base special price and supplies the LINENUM
        // whose SPP2 rows are the quantity breaks.
        var step = await sql.FirstAsync("""
            SELECT "SPP1"."Price", "SPP1"."LINENUM", "SPP1"."Currency"
              FROM "SPP1"
             WHERE "SPP1"."ItemCode" = {0}
               AND "SPP1"."CardCode" = {1}
               AND "SPP1"."FromDate" <= {2}
               AND (COALESCE("SPP1"."ToDate", {2}) >= {2} OR "SPP1"."ToDate" IS NULL)
            """, ct, itemCode, cardCode, date);

        if (step is not null)
        {
            lc_preis = PkSql.Dec(step[0]) ?? 0;
            // Same unit factor as the special price above.
            if (ugpEntry > 0) lc_preis = lc_preis / itemNumberPriceUnit * itemNumberInvUnit;
            var lineNum = PkSql.Long(step[1]) ?? 0;

            lc_preis *= await RateAsync(PkSql.Str(step[2]), null, ct);
            line.ScalePrice1 = lc_preis;

            var steps = await sql.AllAsync("""
                SELECT "SPP2"."Amount", "SPP2"."Price", "SPP2"."Currency"
                  FROM "SPP2"
                 INNER JOIN "OITM" ON "OITM"."ItemCode" = "SPP2"."ItemCode"
                 WHERE "SPP2"."ItemCode" = {0}
                   AND "SPP2"."CardCode" = {1}
                   AND "SPP2"."SPP1LNum" = {2}
                 ORDER BY "SPP2"."Amount" ASC
                """, ct, itemCode, cardCode, lineNum);

            // ll_row is the next break slot. A first break above quantity 0 leaves slot 1 to the
            // dated price and starts at slot 2. A first break at quantity 0 is written into slot 1
            // and overwrites ScalePrice1.
            var ll_row = 1;
            // The rate of the first break's currency is applied to every break.
            var fullCurrencyRate = steps.Count > 0 ? await RateAsync(PkSql.Str(steps[0][2]), null, ct) : 1;
            decimal lastWritten = 0;

            // At most 20 break rows are read, but only slots up to 8 are written, and a price
            // equal to the last written one uses no slot. Example with ScalePrice1 10.00 and
            // breaks 100→10.00, 500→9.00, 1000→9.00, 2000→8.00: the first is skipped as equal to
            // ScalePrice1, 500 goes to slot 2, 1000 is skipped as a repeat, and 2000 goes to slot
            // 3 (SchemaValue).
            for (var index = 0; index < Math.Min(steps.Count, 20); index++)
            {
                var quantity = PkSql.Dec(steps[index][0]) ?? 0;
                lc_preis = (PkSql.Dec(steps[index][1]) ?? 0) * fullCurrencyRate;
                // Same unit conversion as the special price above.
                if (ugpEntry > 0) lc_preis = lc_preis / itemNumberPriceUnit * itemNumberInvUnit;

                if (index == 0 && quantity > 0)
                {
                    ll_row++;
                    // A first break equal to the dated price would only repeat slot 1, so it is
                    // skipped but still counts as last written.
                    if (lc_preis == line.ScalePrice1)
                    {
                        lastWritten = lc_preis;
                        continue;
                    }
                }

                if (ll_row > 8) break;
                // lastWritten starts at 0, so a break priced 0 before anything was written is
                // skipped as well.
                if (lastWritten == lc_preis) continue;

                lastWritten = lc_preis;
                SetStep(line, ll_row, quantity, lc_preis);

                ll_row++;
            }
        }

        return true;
    }

    // Price from a numbered price list, with the unit price of the input unit and the
    // dated price list breaks.
    internal async Task PriceListAsync(
        PrecalculationStructureDB line, string itemCode, long listNum, string ls_bewertung,
        long ugpEntry, DateTime date, CancellationToken ct)
    {
        // The LEFT JOIN keeps the item row when the list has no price for it, giving price 0 and
        // an empty currency, and a missing PriceUnit becomes -1. A null row means the item does
        // not exist.
        var listRow = await sql.FirstAsync("""
            SELECT COALESCE("ITM1"."Price", 0), COALESCE("ITM1"."Currency", ''), COALESCE("OITM"."PriceUnit", -1)
              FROM "OITM"
               LEFT OUTER JOIN "ITM1"
                ON "ITM1"."ItemCode" = "OITM"."ItemCode"
               AND "ITM1"."PriceList" = {0}
             WHERE "OITM"."ItemCode" = {1}
            """, ct, listNum, itemCode);

        var lc_preis = listRow is not null ? PkSql.Dec(listRow[0]) ?? 0 : 0;
        // Without an item row the price is 0 in the main currency.
        var ls_currency = listRow is not null
            ? PkSql.Str(listRow[1]) ?? string.Empty
            : (mainCurrency ?? string.Empty).Trim().ToUpperInvariant();
        var ls_priceunit = listRow is not null
            ? Convert.ToString(listRow[2], CultureInfo.InvariantCulture) ?? "-1"
            : "-1";

        if (ugpEntry > 0)
        {
            // An empty list currency becomes the main currency; RateAsync also returns 1 for an
            // empty code.
            if (ls_currency == string.Empty)
                ls_currency = (mainCurrency ?? string.Empty).Trim().ToUpperInvariant();

            var inputUnit = line.InputUnit ?? string.Empty;
            var inputUom = await UomEntryAsync(inputUnit, ct);

            // Converts only when the list's price unit differs from the input unit, comparing as
            // text against the UomEntry number.
            if (inputUom is not null && ls_priceunit != inputUom.Value.ToString(CultureInfo.InvariantCulture))
            {
                // A positive ITM9 price stored in this list for the input unit's code is used
                // directly, with its own currency.
                var dedicated = await sql.FirstAsync("""
                    SELECT "ITM9"."Price", "ITM9"."Currency"
                      FROM "ITM9"
                     INNER JOIN "UGP1" ON "UGP1"."UgpEntry" = {0}
                       AND "UGP1"."UomEntry" = "ITM9"."UomEntry"
                       AND "UGP1"."IsActive" = 'Y'
                     INNER JOIN "OUOM" ON "UGP1"."UomEntry" = "OUOM"."UomEntry"
                     WHERE "ITM9"."ItemCode" = {1}
                       AND "OUOM"."UomCode" = {2}
                       AND "ITM9"."PriceList" = {3}
                    """, ct, ugpEntry, itemCode, inputUnit, listNum);

                if (dedicated is not null && PkSql.Dec(dedicated[0]) > 0)
                {
                    lc_preis = PkSql.Dec(dedicated[0])!.Value;
                    ls_currency = PkSql.Str(dedicated[1]) ?? string.Empty;
                }
                else
                {
                    // Otherwise the price is scaled by BaseQty: 30.00 per pack with BaseQty 6 and
                    // an input unit with BaseQty 1 gives 30 / 6 * 1 = 5.00. A missing BaseQty
                    // counts as 1, and a price BaseQty of 0 leaves the price unscaled.
                    var priceUnitEntry = long.TryParse(ls_priceunit, out var u) ? (long?)u : null;
                    var priceBase = await BaseQtyAsync(ugpEntry, priceUnitEntry, ct) ?? 1;
                    var inputBase = await BaseQtyAsync(ugpEntry, inputUom, ct) ?? 1;
                    if (priceBase != 0) lc_preis = lc_preis / priceBase * inputBase;
                }
            }
        }

        // Dated price list row ("*" + list) and its quantity breaks.
        var listCard = "*" + ls_bewertung;
        // Reads SPP1 rows under the card code "*" followed by the valuation code, valid on the
        // date and joined to a valid OSPP row; the highest LINENUM wins.
        var supplierListRow = await sql.FirstAsync("""
            SELECT "SPP1"."Price",
                   "SPP1"."Currency",
                   "SPP1"."LINENUM"
              FROM "SPP1"
              INNER JOIN "OSPP" ON "OSPP"."ItemCode" = "SPP1"."ItemCode"
                               AND "OSPP"."CardCode" = "SPP1"."CardCode"
                               AND "OSPP"."Valid" = 'Y'
                               AND ("OSPP"."ValidFrom" IS NULL OR "OSPP"."ValidFrom" <= {2})
                               AND ("OSPP"."ValidTo" IS NULL OR "OSPP"."ValidTo" >= {2})
             WHERE "SPP1"."ItemCode" = {0}
               AND "SPP1"."CardCode" = {1}
               AND "SPP1"."FromDate" <= {2}
               AND COALESCE("SPP1"."ToDate", {2}) >= {2}
             ORDER BY "SPP1"."LINENUM" DESC
            """, ct, itemCode, listCard, date);

        if (supplierListRow is not null)
        {
            // The dated row replaces price and currency, even with an empty currency, and is used
            // as stored, without the unit scaling done above.
            lc_preis = PkSql.Dec(supplierListRow[0]) ?? 0;
            ls_currency = PkSql.Str(supplierListRow[1]) ?? string.Empty;
            var listNumber = PkSql.Long(supplierListRow[2]) ?? 0;

            // Reads the breaks of that row in ascending amount. Only breaks without a unit (-1)
            // are taken, or breaks in the item's inventory unit when that is also its price unit.
            var steps = await sql.AllAsync("""
                SELECT "SPP2"."Amount", "SPP2"."Price", "SPP2"."Currency"
                  FROM "SPP2"
                 INNER JOIN "OITM" ON "OITM"."ItemCode" = "SPP2"."ItemCode"
                 INNER JOIN "OSPP" ON "OSPP"."ItemCode" = "SPP2"."ItemCode"
                                 AND "OSPP"."CardCode" = "SPP2"."CardCode"
                                 AND "OSPP"."Valid" = 'Y'
                                 AND ("OSPP"."ValidFrom" IS NULL OR "OSPP"."ValidFrom" <= {3})
                                 AND ("OSPP"."ValidTo" IS NULL OR "OSPP"."ValidTo" >= {3})
                 WHERE "SPP2"."ItemCode" = {0}
                   AND "SPP2"."CardCode" = {1}
                   AND "SPP2"."SPP1LNum" = {2}
                   AND ("SPP2"."UomEntry" = -1 OR ("SPP2"."UomEntry" = "OITM"."IUoMEntry" AND "SPP2"."UomEntry" = "OITM"."PriceUnit"))
                 ORDER BY "SPP2"."Amount" ASC
                """, ct, itemCode, listCard, listNumber, date);

            // Unlike SpecialPriceAsync, each break uses its own currency rate, repeated prices are
            // written, and at most 8 rows are read. When the first amount is above 0 the slots
            // start at 2, so an eighth row would need slot 9 and is dropped. When the first amount
            // is 0, that break overwrites ScalePrice1.
            for (int ll_row = 1, index = 0; index < Math.Min(steps.Count, 8); ll_row++, index++)
            {
                var quantity = PkSql.Dec(steps[index][0]) ?? 0;
                if (index == 0 && quantity > 0) ll_row++;
                if (ll_row > 8) break;

                var stepRate = await RateAsync(PkSql.Str(steps[index][2]), null, ct);
                // A non-positive rate passes null, which SetStep treats as setting only the
                // quantity and keeping the slot's price.
                SetStep(line, ll_row, quantity, stepRate > 0 ? (PkSql.Dec(steps[index][1]) ?? 0) * stepRate : null);
            }
        }

        // PurchasePrice is only written for a positive rate; ScalePrice1 takes it only when no
        // break filled slot 1.
        var fullRate = await RateAsync(ls_currency, null, ct);
        if (fullRate > 0) line.PurchasePrice = lc_preis * fullRate;
        if (line.ScalePrice1 == 0) line.ScalePrice1 = line.PurchasePrice;
    }

    // Price determination by valuation code: partner prices first, then the item's
    // average, calculation, last purchase, last evaluated, document or price list price.
    // The result is converted into the main currency, so the returned currency is empty
    // unless no conversion took place.
    internal async Task<(decimal Price, string Currency)> PriceDeterminationAsync(
        string ls_typ, string ls_itemcode, string ls_uom, long ll_ugpentry,
        string ls_stdwarehouse, CancellationToken ct, decimal lc_menge = 1, string ls_cardcode = "",
        bool lb_checkagreement = false)
    {
        // The code below needs mainCurrency, priceSys, directRate and contInvnt, so company data
        // is loaded first.
        await LoadCompanyAsync(ct);

        ls_typ = ls_typ.Trim();
        // ls_wrg tracks the currency of lc_preis; it starts as the main currency, which RateAsync
        // converts at 1.
        var ls_wrg = mainCurrency ?? string.Empty;
        decimal? lc_preis = 0;

        // The early returns give price 0 with the main currency.
        if (ls_itemcode.Trim() == string.Empty) return (0, ls_wrg);

        ls_cardcode = ls_cardcode.Trim();

        // Partner prices are only tried when a card code is given; ValuateAsync never passes one.
        if (ls_cardcode != string.Empty)
        {
            (decimal Price, string Currency)? partner = lb_checkagreement
                ? await AgreementPriceAsync(ls_itemcode, ls_cardcode, ct) : null;

            // The order is: agreement (when asked for), then the item price service, whose answer
            // is already per stock unit in the main currency, then the partner's price list and
            // special price.
            if (partner is null && await ServiceLayerPriceAsync(ls_typ, ls_itemcode, ls_cardcode, lc_menge, ct) is { } sapPrice)
                return (sapPrice, string.Empty);

            partner ??= await ListAndSpecialPriceAsync(ls_typ, ls_itemcode, ls_cardcode, lc_menge, ct);
            // A partner price ends the method, converted at today's rate, and the item's own
            // prices are not read. A tuple built here always has a non-null currency, so this test
            // only checks that a price was found.
            if (partner is { Currency: not null } found)
            {
                var rate = await RateAsync(found.Currency, DateTime.Today, ct);
                return (found.Price * rate, string.Empty);
            }
        }

        // In this $$ raw string only {{…}} interpolates, so the mapped calculation price column is
        // inserted while {0} stays a query placeholder. The column indexes read below depend on
        // the order of this select list.
        var article = await sql.FirstAsync($$"""
            SELECT "UgpEntry", "LastPurPrc", "AvgPrice", "DfltWH", COALESCE("NumInBuy", 1),
                   "LastPurCur", "LastPurDat", "{{CalculationPriceColumn}}", "LstEvlPric", "EvalSystem",
                   "BuyUnitMsr", "InvntryUom", "ManSerNum", "ManBtchNum", "PriceUnit"
              FROM "OITM" WHERE "ItemCode" = {0}
            """, ct, ls_itemcode);

        if (article is null) return (0, ls_wrg);

        var lc_lastpurprc = PkSql.Dec(article[1]);
        var lc_avg = PkSql.Dec(article[2]);
        var lc_kalk_pr = PkSql.Dec(article[7]);
        var lc_lstevlpric = PkSql.Dec(article[8]);
        var ls_dfltwh = PkSql.Str(article[3]);
        var ls_lastpurcur = PkSql.Str(article[5]);
        var ls_evalsystem = PkSql.Str(article[9]);
        var ls_mansernum = PkSql.Str(article[12]);
        var ls_manbtchnum = PkSql.Str(article[13]);
        var ldt_lastpurdat = article[6] as DateTime?;

        // -99 asks for the item's own unit group. An item without one gives -1, which skips the
        // ITM9 lookup.
        if (ll_ugpentry == -99) ll_ugpentry = PkSql.Long(article[0]) ?? -1;
        var ll_uomentry = PkSql.Long(article[14]) ?? -1;

        // A positive unit price of the price unit replaces the last purchase price and currency.
        if (ll_ugpentry > -1)
        {
            // Reads the ITM9 price of the item's price unit, scaled by BaseQty / AltQty. Example:
            // 5.00 for a unit with BaseQty 10 and AltQty 1 gives 50.00.
            var exact = await sql.FirstAsync("""
                SELECT "ITM9"."Price" * "UGP1"."BaseQty" / "UGP1"."AltQty", "ITM9"."Currency"
                  FROM "ITM9"
                 INNER JOIN "UGP1" ON "UGP1"."UgpEntry" = {0}
                   AND "UGP1"."UomEntry" = "ITM9"."UomEntry"
                   AND "UGP1"."IsActive" = 'Y'
                 WHERE "ITM9"."ItemCode" = {1}
                   AND "ITM9"."UomEntry" = {2}
                """, ct, ll_ugpentry, ls_itemcode, ll_uomentry);

            if (exact is not null && PkSql.Dec(exact[0]) is > 0)
            {
                lc_lastpurprc = PkSql.Dec(exact[0]);
                ls_lastpurcur = PkSql.Str(exact[1]);
            }
        }

        // Each case sets lc_preis and, where needed, the currency ls_wrg. A non-numeric code
        // matching no case leaves the price at 0.
        switch (ls_typ)
        {
            case "D":
                // Stock average.
                if (ls_stdwarehouse != string.Empty) ls_dfltwh = ls_stdwarehouse;
                if (ls_evalsystem == "F")
                {
                    // FIFO: average of the open layers.
                    var avgRow = priceSys == "Y" && !string.IsNullOrEmpty(ls_dfltwh)
                        ? await sql.FirstAsync("""SELECT SUM("OpenValue") / SUM("OpenQty") FROM "OINM" WHERE "ItemCode" = {0} AND "OpenQty" > 0 AND "Warehouse" = {1}""", ct, ls_itemcode, ls_dfltwh)
                        : await sql.FirstAsync("""SELECT SUM("OpenValue") / SUM("OpenQty") FROM "OINM" WHERE "ItemCode" = {0} AND "OpenQty" > 0""", ct, ls_itemcode);
                    // No OINM row, or only empty layers, gives null, which becomes 0 below.
                    lc_avg = avgRow is null ? null : PkSql.Dec(avgRow[0]);
                }
                else if (ls_evalsystem == "B")
                {
                    // Serial/batch valuation: cost of the open serial numbers or batches.
                    var table = ls_mansernum == "Y" ? "OSRN" : ls_manbtchnum == "Y" ? "OBTN" : null;
                    decimal? numer = null, denom = null;
                    if (table is not null)
                    {
                        // Each row's unit cost, CostTotal / Quantity, is multiplied by its open
                        // quantity, summed, then divided by the total open quantity. Example: 10
                        // received at 100.00 with 4 out gives 60.00, and 5 at 60.00 with none out
                        // gives 60.00; 120.00 / 11 ≈ 10.91.
                        var sums = await sql.FirstAsync($$"""SELECT SUM(CASE WHEN "Quantity" <> 0 THEN "CostTotal" / "Quantity" * ("Quantity" - "QuantOut") ELSE 0 END), SUM("Quantity" - "QuantOut") FROM "{{table}}" WHERE "ItemCode" = {0}""", ct, ls_itemcode);
                        numer = sums is null ? null : PkSql.Dec(sums[0]);
                        denom = sums is null ? null : PkSql.Dec(sums[1]);
                    }
                    // No open quantity gives 0 instead of a division.
                    lc_avg = denom is > 0 ? numer / denom : 0;
                }
                else if (priceSys == "Y" && !string.IsNullOrEmpty(ls_dfltwh))
                {
                    var warehouseAvg = PkSql.Dec(
                        (await sql.FirstAsync("""SELECT "AvgPrice" FROM "OITW" WHERE "ItemCode" = {0} AND "WhsCode" = {1}""", ct, ls_itemcode, ls_dfltwh))?[0]);
                    // A warehouse average of zero or none keeps the item's AvgPrice.
                    if (warehouseAvg > 0) lc_avg = warehouseAvg;
                }

                lc_preis = (lc_avg ?? 0) * 1;

                // These averages are already in the main currency.
                if (ls_evalsystem is "F" or "B") ls_wrg = string.Empty;
                break;

            case "K":
                lc_preis = lc_kalk_pr * 1;
                break;

            case "E":
                // No last purchase price with standard valuation falls back to the average.
                if (Pb.Eq(lc_lastpurprc, 0m) && ls_evalsystem == "S" && priceSys == "Y")
                {
                    lc_preis = lc_avg * 1;
                }
                else
                {
                    // The last purchase price keeps its own currency, or the ITM9 currency if the
                    // unit price replaced it above, and is converted after the switch.
                    lc_preis = lc_lastpurprc * 1;
                    ls_wrg = (ls_lastpurcur ?? string.Empty).Trim();
                }
                break;

            case "P":
                lc_preis = lc_lstevlpric * 1;
                break;

            case "I":
            case "R":
            case "W":
            {
                // Without a document or layer the price is 0, so the currency set next changes
                // nothing in the result.
                var (revalued, hadLayers) = await LastDocumentPriceAsync(ls_typ, ls_itemcode, ct);
                lc_preis = revalued;
                if (!hadLayers)
                {
                    lc_preis = 0;
                    ls_wrg = (ls_lastpurcur ?? string.Empty).Trim();
                }

                if (ls_typ != "R") lc_preis = lc_preis * 1;
                break;
            }

            default:
            {
                // A positive whole number is a price list number; the average price is passed in
                // case the list row has no price.
                if (long.TryParse(ls_typ, NumberStyles.Integer, CultureInfo.InvariantCulture, out var pricelistNum)
                    && pricelistNum > 0)
                {
                    (lc_preis, ls_wrg) = await PriceListPriceAsync(
                        pricelistNum, ls_itemcode, lc_menge, lc_preis, lc_avg, ls_wrg, ct);
                }
                break;
            }
        }

        // Any remaining currency is converted at today's rate and cleared, so this return always
        // carries an empty currency; only the early returns report the main currency.
        if (ls_wrg != string.Empty)
        {
            lc_preis = lc_preis * await RateAsync(ls_wrg, DateTime.Today, ct);
            ls_wrg = string.Empty;
        }

        return (lc_preis ?? 0, ls_wrg);
    }

    /// <summary>
    /// Uses the same partner order as PriceDeterminationAsync, without the item price service: a
    /// valid agreement first when checkAgreement is set, then list and special price. Returns null
    /// when none applies, and the price stays in its own currency.
    /// </summary>
    internal async Task<(decimal Price, string Currency)?> PartnerPriceAsync(
        string typ, string itemCode, string cardCode, bool checkAgreement, decimal quantity,
        CancellationToken ct)
    {
        if (checkAgreement
            && await AgreementPriceAsync(itemCode, cardCode, ct) is { Currency: not null } agreement)
            return agreement;

        return await ListAndSpecialPriceAsync(typ, itemCode, cardCode, quantity, ct);
    }

    // Valid blanket agreement line of the partner, converted into the inventory unit.
    private async Task<(decimal Price, string Currency)?> AgreementPriceAsync(
        string itemCode, string cardCode, CancellationToken ct)
    {
        var today = DateTime.Today;
        // Unlike the agreement query in ValuateAsync, this one ignores the agreement type, needs a
        // non-zero unit price, and checks today against the line's OAT2 dates, falling back to the
        // agreement's start and end dates.
        var row = await sql.FirstAsync("""
            SELECT "OAT1"."UnitPrice", "OAT1"."Currency",
                   CASE WHEN "OAT1"."UomEntry" = -1 THEN 1 ELSE COALESCE("UGP1"."AltQty" / "UGP1"."BaseQty", 1) END
              FROM "OAT1"
             INNER JOIN "OOAT" ON "OOAT"."AbsID" = "OAT1"."AgrNo"
                              AND "OOAT"."BpCode" = {1}
                              AND "OOAT"."Cancelled" = 'N'
                              AND "OOAT"."Status" = 'A'
             LEFT JOIN "OAT2" ON "OAT2"."AgrNo" = "OAT1"."AgrNo"
                            AND "OAT2"."AgrLnNum" = "OAT1"."AgrLineNum"
             INNER JOIN "OITM" ON "OITM"."ItemCode" = "OAT1"."ItemCode"
             LEFT OUTER JOIN "UGP1" ON "UGP1"."UgpEntry" = "OITM"."UgpEntry"
                                  AND "UGP1"."UomEntry" = "OAT1"."UomEntry"
                                  AND "UGP1"."IsActive" = 'Y'
             WHERE "OAT1"."ItemCode" = {0}
               AND COALESCE("OAT2"."FromDate", "OOAT"."StartDate") <= {2}
               AND COALESCE("OAT2"."ToDate", "OOAT"."EndDate") >= {2}
               AND "OAT1"."UnitPrice" <> 0
             ORDER BY "OOAT"."AbsID"
            """, ct, itemCode, cardCode, today);

        if (row is null) return null;

        var price = PkSql.Dec(row[0]) ?? 0;
        // The factor is AltQty / BaseQty of the agreement unit, or 1 without a unit. Example:
        // 24.00 per carton with AltQty 1 and BaseQty 12 gives 2.00. A non-positive factor leaves
        // the price as it is.
        var conversionFactor = PkSql.Dec(row[2]) ?? 1;
        if (conversionFactor > 0) price *= conversionFactor;
        return (price, (PkSql.Str(row[1]) ?? string.Empty).Trim());
    }

    // Partner price list (or the numeric valuation code's list) with its dated rows,
    // then the partner's special price with its dated rows.
    private async Task<(decimal Price, string Currency)?> ListAndSpecialPriceAsync(
        string typ, string itemCode, string cardCode, decimal quantity, CancellationToken ct)
    {
        var today = DateTime.Today;
        (decimal Price, string Currency)? found = null;
        // A non-numeric type gives list number 0 for the second price list condition.
        var listNumber = long.TryParse(typ, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numericListNumber) ? numericListNumber : 0;
        // Cross join of item prices and the partner, matching the partner's list or the type's
        // list; only positive prices are kept, cheapest first.
        var itemRow = await sql.FirstAsync("""
            SELECT "ITM1"."Price", "ITM1"."Currency", "OCRD"."ListNum"
              FROM "ITM1", "OCRD"
             WHERE ("ITM1"."PriceList" = "OCRD"."ListNum" OR "ITM1"."PriceList" = {2})
               AND "OCRD"."CardCode" = {1}
               AND "ITM1"."ItemCode" = {0}
               AND "ITM1"."Price" > 0
             ORDER BY "ITM1"."Price"
            """, ct, itemCode, cardCode, listNumber);
        if (itemRow is not null && PkSql.Dec(itemRow[0]) > 0)
        {
            found = (PkSql.Dec(itemRow[0])!.Value, (PkSql.Str(itemRow[1]) ?? string.Empty).Trim());
            var partnerListNum = PkSql.Long(itemRow[2]) ?? 0;
            // Dated rows are looked up under "*" plus the partner's list number, even when the
            // cheaper price came from the type's list.
            if (partnerListNum > 0)
                found = await DatedPriceAsync(itemCode, "*" + partnerListNum.ToString(CultureInfo.InvariantCulture), quantity, today, found.Value, ct);
        }

        // A valid special price replaces any list price. An empty special price currency takes the
        // list currency, or stays empty; dated rows are then read under the partner's own code.
        var sppRow = await sql.FirstAsync("""
            SELECT "Price", "Currency"
              FROM "OSPP"
             WHERE "ItemCode" = {0}
               AND "CardCode" = {1}
               AND "Valid" = 'Y'
               AND ("ValidFrom" IS NULL OR "ValidFrom" <= {2})
               AND ("ValidTo" IS NULL OR "ValidTo" >= {2})
            """, ct, itemCode, cardCode, today);
        if (sppRow is not null)
        {
            var price = PkSql.Dec(sppRow[0]) ?? 0;
            var currency = (PkSql.Str(sppRow[1]) ?? string.Empty).Trim();
            found = await DatedPriceAsync(itemCode, cardCode, quantity, today,
                (price, string.IsNullOrEmpty(currency) ? found?.Currency ?? string.Empty : currency), ct);
        }

        // Null only when there is neither a positive list price nor a special price.
        return found;
    }

    // Dated row and the quantity break for the given quantity replace the current price;
    // an empty currency keeps the current one.
    private async Task<(decimal Price, string Currency)> DatedPriceAsync(
        string itemCode, string card, decimal quantity, DateTime date,
        (decimal Price, string Currency) current, CancellationToken ct)
    {
        // Takes the row valid on the date with the lowest LINENUM.
        var dated = await sql.FirstAsync("""
            SELECT "Price", "LINENUM", "Currency" FROM "SPP1"
             WHERE "ItemCode" = {0} AND "CardCode" = {1}
               AND ("FromDate" <= {2} AND (COALESCE("ToDate", {2}) >= {2} OR "ToDate" IS NULL))
             ORDER BY "LINENUM"
            """, ct, itemCode, card, date);

        if (dated is null) return current;
        var price = PkSql.Dec(dated[0]) ?? 0;
        var currency = (PkSql.Str(dated[2]) ?? string.Empty).Trim();
        (decimal Price, string Currency) result = (price, string.IsNullOrEmpty(currency) ? current.Currency : currency);

        // Finds the largest break amount not above the quantity, among breaks without a unit or in
        // the item's inventory unit when that is also its price unit. Example: breaks 10→9.00 and
        // 50→8.00; quantity 30 gives 9.00, while quantity 5 keeps the dated price.
        var step = await sql.FirstAsync("""
            SELECT "SPP2"."Price", "SPP2"."Currency" FROM "SPP2"
             INNER JOIN "OITM" ON "OITM"."ItemCode" = "SPP2"."ItemCode"
             WHERE "SPP2"."ItemCode" = {0} AND "SPP2"."CardCode" = {1}
               AND "SPP2"."SPP1LNum" = {2} AND "SPP2"."Amount" <= {3}
               AND ("SPP2"."UomEntry" = -1 OR ("SPP2"."UomEntry" = "OITM"."IUoMEntry" AND "SPP2"."UomEntry" = "OITM"."PriceUnit"))
             ORDER BY "SPP2"."Amount" DESC
            """, ct, itemCode, card, PkSql.Long(dated[1]) ?? 0, quantity);

        if (step is not null)
        {
            var stepPrice = PkSql.Dec(step[0]) ?? 0;
            var stepCurrency = (PkSql.Str(step[1]) ?? string.Empty).Trim();
            result = (stepPrice, string.IsNullOrEmpty(stepCurrency) ? result.Currency : stepCurrency);
        }

        return result;
    }

    // Price list price of the item; a missing price takes the average price. Dated rows
    // and quantity breaks of the list replace it.
    private async Task<(decimal? Price, string? Currency)> PriceListPriceAsync(
        long listNum, string itemCode, decimal quantity, decimal? price, decimal? averagePrice,
        string currency, CancellationToken ct)
    {
        var artRow = await sql.FirstAsync("""
            SELECT "ITM1"."Price", "ITM1"."Currency" FROM "ITM1"
             WHERE "ITM1"."ItemCode" = {0} AND "ITM1"."PriceList" = {1}
            """, ct, itemCode, listNum);
        if (artRow is not null)
        {
            // A list row with a null price takes the average price; without a row the incoming
            // price and currency stay.
            price = PkSql.Dec(artRow[0]) ?? averagePrice;
            currency = PkSql.Str(artRow[1]) ?? string.Empty;
        }

        var listCard = "*" + listNum.ToString(CultureInfo.InvariantCulture);
        var today = DateTime.Today;
        var dated = await sql.FirstAsync("""
            SELECT "Price", "LINENUM", "Currency" FROM "SPP1"
             WHERE "ItemCode" = {0} AND "CardCode" = {1}
               AND ("FromDate" <= {2} AND (COALESCE("ToDate", {2}) >= {2} OR "ToDate" IS NULL))
             ORDER BY "LINENUM"
            """, ct, itemCode, listCard, today);

        if (dated is not null)
        {
            // The dated price replaces the list price even when it is null; its currency replaces
            // the current one only when not empty.
            price = PkSql.Dec(dated[0]);
            if (!string.IsNullOrEmpty(PkSql.Str(dated[2]))) currency = PkSql.Str(dated[2]);

            var step = await sql.FirstAsync("""
                SELECT "SPP2"."Price", "SPP2"."Currency" FROM "SPP2"
                 INNER JOIN "OITM" ON "OITM"."ItemCode" = "SPP2"."ItemCode"
                 WHERE "SPP2"."ItemCode" = {0} AND "SPP2"."CardCode" = {1}
                   AND "SPP2"."SPP1LNum" = {2} AND "Amount" <= {3}
                   AND ("SPP2"."UomEntry" = -1 OR ("SPP2"."UomEntry" = "OITM"."IUoMEntry" AND "SPP2"."UomEntry" = "OITM"."PriceUnit"))
                 ORDER BY "SPP2"."Amount" DESC
                """, ct, itemCode, listCard, PkSql.Long(dated[1]) ?? 0, quantity);

            if (step is not null)
            {
                price = PkSql.Dec(step[0]);
                if (!string.IsNullOrEmpty(PkSql.Str(step[1]))) currency = PkSql.Str(step[1]);
            }
        }

        return (price, currency);
    }

    // Price of the last document: "W" = goods receipt PO, "I" = goods issue, otherwise goods
    // receipt. With perpetual inventory the value comes from the inventory layers of that
    // document line ("R" takes the last incoming layer price); otherwise from the document
    // price in the main currency.
    internal async Task<(decimal? Price, bool HadLayers)> LastDocumentPriceAsync(string typ, string itemCode, CancellationToken ct)
    {
        // The table name goes into the SQL text and can only be one of these three values.
        var document = typ == "W" ? "PDN1" : typ == "I" ? "IGE1" : "IGN1";

        if (contInvnt == "Y")
        {
            if (typ == "R")
            {
                // Uses the price of the item's most recent incoming OIVL row, whatever document
                // created it.
                var revalued = await sql.FirstAsync("""
                    SELECT "Price" FROM "OIVL"
                     WHERE "InQty" > 0 AND "ItemCode" = {0}
                     ORDER BY "TransSeq" DESC
                    """, ct, itemCode);
                return (revalued is not null ? PkSql.Dec(revalued[0]) : 0, revalued is not null);
            }

            // Takes the latest line by DocEntry. The third column multiplies the quantity by
            // NumPerMsr when that is positive.
            var source = await sql.FirstAsync($$"""
                SELECT "DocEntry", "LineNum", "Quantity" * CASE WHEN COALESCE("NumPerMsr", 0) > 0 THEN "NumPerMsr" ELSE 1 END
                  FROM "{{document}}"
                 WHERE "ItemCode" = {0}
                 ORDER BY "DocEntry" DESC
                """, ct, itemCode);

            if (source is null) return (0, false);

            // This is the TransType matched in OIVL: 20 for "W", 60 for the other two tables.
            var linked = typ == "W" ? 20 : 60;

            // Sums CalcPrice times the layer quantity in and out over all layers of that document
            // line. Example: layers 10 × 4.00 and 5 × 4.60 give 63.00; divided by quantity 15 that
            // is 4.20.
            var layerRow = await sql.FirstAsync("""
                SELECT SUM("IVL1"."CalcPrice" * (COALESCE("IVL1"."LayerInQty", 0) + COALESCE("IVL1"."LayerOutQ", 0)))
                  FROM "OIVL"
                 INNER JOIN "IVL1" ON "IVL1"."TransSeq" = "OIVL"."TransSeq"
                 WHERE "OIVL"."TransType" = {0}
                   AND "OIVL"."CreatedBy" = {1}
                   AND "OIVL"."DocLineNum" = {2}
                """, ct, linked, PkSql.Long(source[0]), PkSql.Long(source[1]));
            var layer = PkSql.Dec(layerRow?[0]);

            var quantity = PkSql.Dec(source[2]);
            // A null or zero quantity leaves the sum undivided.
            if (quantity is not null and not 0m) layer = layer / quantity;

            // HadLayers is true as soon as a document line exists, even if no layer matched and
            // the value is null.
            return (layer, true);
        }

        // Without perpetual inventory, the document price is multiplied by its Rate when
        // directRate is "Y" and divided by it otherwise. A zero Rate or NumPerMsr counts as 1.
        var rate = directRate == "Y" ? "*" : "/";
        var priceRow = await sql.FirstAsync($$"""
            SELECT "{{document}}"."Price" {{rate}} CASE WHEN COALESCE("{{document}}"."Rate", 0) = 0 THEN 1 ELSE "{{document}}"."Rate" END /
                   CASE WHEN COALESCE("{{document}}"."NumPerMsr", 0) = 0 THEN 1 ELSE "{{document}}"."NumPerMsr" END
              FROM "{{document}}"
             WHERE "{{document}}"."ItemCode" = {0}
             ORDER BY "DocEntry" DESC
            """, ct, itemCode);

        return (priceRow is not null ? PkSql.Dec(priceRow[0]) : 0, priceRow is not null);
    }

    // Exchange rate of the date; a missing rate is recorded and the most recent one is used.
    internal async Task<decimal> RateAsync(string? currency, DateTime? date, CancellationToken ct)
    {
        await LoadCompanyAsync(ct);

        // An empty code or the main currency, compared case-insensitively, needs no lookup.
        var code = (currency ?? string.Empty).Trim();
        if (code == string.Empty || string.Equals(code, (mainCurrency ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
            return 1;

        // The time is cut off so the RateDate comparison matches whole days.
        var day = (date ?? DateTime.Today).Date;
        var row = await sql.FirstAsync(
            """SELECT "Rate" FROM "ORTT" WHERE "RateDate" = {0} AND "Currency" = {1}""", ct, day, code);
        if (row is null)
        {
            // Each miss is recorded, and the rate with the most recent RateDate for the currency
            // is used instead.
            missingRates.Add((code, day));
            row = await sql.FirstAsync(
                """SELECT "Rate" FROM "ORTT" WHERE "Currency" = {0} ORDER BY "RateDate" DESC""", ct, code);
        }

        var sapRate = row is null ? 0 : PkSql.Dec(row[0]) ?? 0;

        // No stored rate, or a non-positive one, gives 1, so a missing rate never zeroes a price.
        if (sapRate <= 0) sapRate = 1;

        // With indirect quotation the rate is inverted: 1.25 becomes 0.8.
        if (directRate != "Y" && sapRate > 0) sapRate = 1 / sapRate;
        return sapRate;
    }

    /// <summary>
    /// Returns the OUOM UomEntry of a unit code, or null when the code is unknown.
    /// </summary>
    private async Task<long?> UomEntryAsync(string uomCode, CancellationToken ct) =>
        PkSql.Long((await sql.FirstAsync("""SELECT "UomEntry" FROM "OUOM" WHERE "UomCode" = {0}""", ct, uomCode))?[0]);

    /// <summary>
    /// Returns the BaseQty of a unit within a unit group, or null for a null unit or a unit outside
    /// the group.
    /// </summary>
    private async Task<decimal?> BaseQtyAsync(long ugpEntry, long? uomEntry, CancellationToken ct) =>
        uomEntry is null ? null : PkSql.Dec(
            (await sql.FirstAsync("""SELECT "BaseQty" FROM "UGP1" WHERE "UgpEntry" = {0} AND "UomEntry" = {1}""", ct, ugpEntry, uomEntry))?[0]);

    /// <summary>
    /// The query runs only once per instance, because mainCurrency is non-null afterwards. Without
    /// an OADM row the main currency is empty and the flags are null, which every comparison with
    /// "Y" treats as off.
    /// </summary>
    private async Task LoadCompanyAsync(CancellationToken ct)
    {
        if (mainCurrency != null) return;

        var company = await sql.FirstAsync("""SELECT "MainCurncy", "DirectRate", "PriceSys", "ContInvnt" FROM "OADM" """, ct);
        mainCurrency = PkSql.Str(company?[0]) ?? string.Empty;
        directRate = PkSql.Str(company?[1]);
        priceSys = PkSql.Str(company?[2]);
        contInvnt = PkSql.Str(company?[3]);
    }

    /// <summary>
    /// Writes one break slot and ignores numbers outside 1 to 8. A null price keeps the slot's
    /// current price but still sets the quantity.
    /// </summary>
    private static void SetStep(PrecalculationStructureDB line, int step, decimal? quantity, decimal? price)
    {
        switch (step)
        {
            case 1: line.ScaleQuantity1 = quantity; if (price.HasValue) line.ScalePrice1 = price; break;
            case 2: line.ScaleQuantity2 = quantity; if (price.HasValue) line.ScalePrice2 = price; break;
            case 3: line.ScaleQuantity3 = quantity; if (price.HasValue) line.SchemaValue = price; break;
            case 4: line.ScaleQuantity4 = quantity; if (price.HasValue) line.SchemaValueMarginal = price; break;
            case 5: line.ScaleQuantity5 = quantity; if (price.HasValue) line.ScalePrice5 = price; break;
            case 6: line.ScaleQuantity6 = quantity; if (price.HasValue) line.ScalePrice6 = price; break;
            case 7: line.ScaleQuantity7 = quantity; if (price.HasValue) line.ScalePrice7 = price; break;
            case 8: line.ScaleQuantity8 = quantity; if (price.HasValue) line.ScalePrice8 = price; break;
        }
    }

    // Price from the item price service; partners with a gross price list are not asked.
    private async Task<decimal?> ServiceLayerPriceAsync(
        string typ, string itemCode, string cardCode, decimal quantity, CancellationToken ct)
    {
        // Without a price service, or for a partner with a gross price list (null query), the
        // caller falls back to database prices.
        if (itemPrices is null) return null;

        var query = await ServiceLayerQueryAsync(typ, itemCode, cardCode, quantity, ct);
        if (query is null) return null;

        var answer = await itemPrices.GetAsync(query, ct);
        // A zero or missing answer also counts as no price.
        return answer is not null && answer.Price > 0
            ? await PerStockUnitAsync(query, answer, ct)
            : null;
    }

    /// <summary>
    /// Collects the queries PriceDeterminationAsync would send and passes them to the service in
    /// one GetManyAsync call. Entries without item or partner and those with a valid agreement are
    /// skipped, in line with PriceDeterminationAsync. Type and card code are trimmed the same way
    /// there, so the cached query keys match later lookups.
    /// </summary>
    internal async Task PrefetchServiceLayerPricesAsync(
        IEnumerable<(string Type, string ItemCode, string CardCode, decimal Quantity, bool CheckAgreement)> requests,
        CancellationToken ct)
    {
        if (itemPrices is null) return;

        var queries = new List<SapItemPriceQuery>();
        foreach (var (type, itemCode, cardCode, quantity, checkAgreement) in requests)
        {
            if (cardCode.Trim() == string.Empty || itemCode.Trim() == string.Empty)
                continue;

            if (checkAgreement && await AgreementPriceAsync(itemCode, cardCode.Trim(), ct) is not null)
                continue;

            var query = await ServiceLayerQueryAsync(type.Trim(), itemCode, cardCode.Trim(), quantity, ct);
            if (query is not null) queries.Add(query);
        }
        if (queries.Count > 0) await itemPrices.GetManyAsync(queries, ct);
    }

    private async Task<SapItemPriceQuery?> ServiceLayerQueryAsync(
        string typ, string itemCode, string cardCode, decimal quantity, CancellationToken ct)
    {
        // The key holds the quantity as passed, so the same item at another quantity builds a new
        // query.
        var key = (typ, itemCode, cardCode, quantity);
        if (serviceLayerQueries.TryGetValue(key, out var cached)) return cached;
        // Partners with a gross price list get a null query and are never sent to the service.
        var query = await IsGrossPriceListAsync(cardCode, ct) ? null : await BuildQueryAsync(typ, itemCode, cardCode, quantity, ct);
        serviceLayerQueries[key] = query;
        return query;
    }

    private async Task<SapItemPriceQuery> BuildQueryAsync(
        string typ, string itemCode, string cardCode, decimal quantity, CancellationToken ct)
    {
        // A quantity of 0 is asked as 1.
        var inventoryQuantity = quantity == 0 ? 1 : quantity;
        // Only a positive whole-number type is passed as a price list; letter codes leave it null.
        int? priceListNum = int.TryParse(typ, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numericTyp) && numericTyp > 0 ? numericTyp : null;
        var query = new SapItemPriceQuery(itemCode, cardCode, DateTime.Today, priceListNum, null, null, null, null, null);
        // For an item without a unit group only the inventory quantity is sent, so
        // PerStockUnitAsync later divides the answer by it.
        if (await UomGroupOfItemAsync(db, itemCode, ct) is not { UgpEntry: > -1 } group)
            return query with { InventoryQuantity = inventoryQuantity };

        // The unit entry is looked up in OUOM by the group's UgpCode. If none matches, the query
        // carries no quantities at all.
        var unitEntry = await UomEntryAsync((group.UgpCode ?? string.Empty).Trim(), ct);
        if (unitEntry is not null)
            query = query with { UoMEntry = (int)unitEntry.Value, UoMQuantity = inventoryQuantity, InventoryQuantity = inventoryQuantity };
        return query;
    }

    // Converts the service's answer into the main currency, takes off the discount and,
    // without a unit, divides by the inventory quantity.
    private async Task<decimal> PerStockUnitAsync(SapItemPriceQuery query, SapItemPrice answer, CancellationToken ct)
    {
        var price = answer.Price * await RateAsync(answer.Currency, query.Date, ct);
        // The discount is a percentage: 200.00 with 10 gives 200 − 2 × 10 = 180.00. Without a unit
        // and with an inventory quantity of 4, that becomes 45.00.
        if (answer.Discount != 0) price -= price / 100 * answer.Discount;
        if (!query.UoMEntry.HasValue && query.InventoryQuantity is { } inventory && inventory != 0)
            price /= inventory;
        return price;
    }

    private async Task<bool> IsGrossPriceListAsync(string cardCode, CancellationToken ct)
    {
        // The answer is cached per partner for this instance, including false.
        if (grossPriceLists.TryGetValue(cardCode, out var found)) return found;
        found = await PartnerHasGrossPriceListAsync(db, cardCode, ct);
        grossPriceLists[cardCode] = found;
        return found;
    }

    internal static async Task<(int UgpEntry, string UgpCode)?> UomGroupOfItemAsync(
        BeasDbContext db, string itemCode, CancellationToken ct)
    {
       // Inner join of the item with its unit group, without tracking; null when the item is
       // unknown or its UoMGroupEntry matches no group.
       var group = await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(System.Linq.Queryable.Join(
            Queryable.Where(EntityFrameworkQueryableExtensions.AsNoTracking(
                db.Items
            ), item => item.ItemCode == itemCode),
            EntityFrameworkQueryableExtensions.AsNoTracking(
                db.UomGroups
            ),
            item => item.UoMGroupEntry,
            (uomGroup) => uomGroup.UgpEntry,
            (item, uomGroup) => new
            {
                uomGroup.UgpEntry,
                uomGroup.UgpCode
            }), ct);

        return group is null
            ? null
            : (group.UgpEntry, group.UgpCode);
    }

    internal static async Task<bool> PartnerHasGrossPriceListAsync(
        BeasDbContext db, string cardCode, CancellationToken ct)
    {
        // Reads the flag of the partner's price list. An unknown partner or list gives null, which
        // does not equal "Y".
        var isGross = await db.BusinessPartners.AsNoTracking()
            .Where(partner => partner.CardCode == cardCode)
            .Join(db.PriceLists.AsNoTracking(),
                partner => partner.PriceListNum,
                priceList => priceList.ListNum,
                (partner, priceList) => priceList.IsGrossPrc)
            .FirstOrDefaultAsync(ct);

        return isGross?.Trim() == "Y";
    }
}
