// Stand-in for beas.exe's calculation functions: Calculation/InsertObject(precalculation, line, type, item)
// (adds an object line under a line of a precalculation's structure BEAS_PK_POS, answers { "value": "<row>" }),
// Calculation/CalculateBatch("<id>") (material costs of the items a batch calculation BEAS_PK_BATCHKALK covers,
// rolled up through their bills of materials; stored as the items' calculation price when the batch says so),
// and MRP/CalculateATP(item, version, quantity, warehouse, variant) (available to promise from stock and the
// open demands and receipts).
using System.Globalization;

namespace BeasEngineStandIn;

internal static class Calculation
{
    private const string Structure = "BEAS_PK_POS";

    public static async Task<IResult> InsertObjectAsync(EngineCall call)
    {
        var (precalculationId, lineId, type, itemCode) = (call.IntArg(0), call.IntArg(1), call.IntArg(2), call.Arg(3).Trim());
        await using var db = await WorkOrders.RequireDbAsync(call);
        if (!await db.HasAsync(Structure, "BELNR_ID", "BUCHNR_ID")) throw new EngineRefusal(500, $"The company has no {Structure} table.");
        var parent = (await db.QueryAsync($"SELECT * FROM \"{Structure}\" WHERE \"BELNR_ID\" = @p AND \"BUCHNR_ID\" = @l",
            ("p", precalculationId), ("l", lineId))).FirstOrDefault()
            ?? throw new EngineRefusal(404, $"Line {lineId} of precalculation {precalculationId} does not exist.");
        var item = itemCode.Length == 0 ? null : await WorkOrders.ItemAsync(db, itemCode);
        if (itemCode.Length > 0 && item == null) throw new EngineRefusal(400, $"Item '{itemCode}' does not exist.");

        await using var transaction = await db.BeginAsync();
        await db.LockAsync(Structure);
        // The object goes right below the line it is inserted at, one level deeper; the rows below move down
        // (through negative numbers, so they stay distinct while they move).
        var row = lineId + 1;
        await db.ExecuteAsync($"UPDATE \"{Structure}\" SET \"BUCHNR_ID\" = -(\"BUCHNR_ID\" + 1) WHERE \"BELNR_ID\" = @p AND \"BUCHNR_ID\" >= @r",
            ("p", precalculationId), ("r", row));
        await db.ExecuteAsync($"UPDATE \"{Structure}\" SET \"BUCHNR_ID\" = -\"BUCHNR_ID\" WHERE \"BELNR_ID\" = @p AND \"BUCHNR_ID\" < 0",
            ("p", precalculationId));

        var cost = 0m;
        if (item != null)
            cost = Planning.MaterialCost(itemCode, await Planning.ItemsAsync(db), await Planning.BomsAsync(db), new Dictionary<string, decimal>());
        var now = DateTime.Now;
        await db.InsertAsync(Structure, new Dictionary<string, object?>
        {
            ["BELNR_ID"] = precalculationId,
            ["BUCHNR_ID"] = row,
            ["S_LEVEL"] = parent.Int("S_LEVEL") + 1,
            ["ART"] = type,
            ["POS"] = row,
            ["POS_TEXT"] = row.ToString(CultureInfo.InvariantCulture),
            ["ST_ITEMCODE"] = item == null ? null : itemCode,
            ["BEZ"] = item?.Text("ItemName") ?? $"Object {type}",
            ["ST_MENGE_VERBRAUCH"] = 1m,
            ["ST_GES_MENGE_VERBRAUCH"] = 1m,
            ["ST_ME_VERBRAUCH"] = item?.Text("InvntryUom"),
            ["ST_EKPREIS"] = cost,
            ["ST_GESEKPREIS"] = cost,
            ["AKTIV"] = "J",
            ["ERFTSTAMP"] = now,
            ["ANDTSTAMP"] = now,
        });
        await transaction.CommitAsync();
        return Results.Json(new { value = row.ToString(CultureInfo.InvariantCulture) });
    }

    public static async Task<IResult> CalculateBatchAsync(EngineCall call)
    {
        if (!int.TryParse(call.Arg(0), out var id)) throw new EngineRefusal(400, $"'{call.Arg(0)}' is not a batch calculation number.");
        await using var db = await WorkOrders.RequireDbAsync(call);
        if (!await db.HasAsync("BEAS_PK_BATCHKALK", "ID_NR")) throw new EngineRefusal(500, "The company has no BEAS_PK_BATCHKALK table.");
        var batch = (await db.QueryAsync("SELECT * FROM \"BEAS_PK_BATCHKALK\" WHERE \"ID_NR\" = @i", ("i", id))).FirstOrDefault()
                    ?? throw new EngineRefusal(404, $"Batch calculation {id} does not exist.");

        var items = await Planning.ItemsAsync(db);
        var boms = await Planning.BomsAsync(db);
        var single = batch.Text("FORITEMCALCULATION");
        var (from, to) = single.Length > 0 ? (single, single) : (batch.Text("ITEMCODE_VON"), batch.Text("ITEMCODE_BIS"));
        var manufacturedOnly = batch.Text("EIGENTEIL") == "J" && batch.Text("KAUFTEIL") == "N";
        var known = new Dictionary<string, decimal>(StringComparer.Ordinal);
        var results = items.Keys.Where(code => Planning.InRange(code, from, to))
            .Where(code => !manufacturedOnly || boms.ContainsKey(code))
            .OrderBy(code => code, StringComparer.Ordinal)
            .Select(code => new
            {
                ItemCode = code,
                ItemName = items[code].Text("ItemName"),
                MaterialCost = Planning.MaterialCost(code, items, boms, known),
                Components = boms.TryGetValue(code, out var lines) ? lines.Count : 0,
            }).ToList();

        var stored = 0;
        if (batch.Text("KALKPR") == "J" && await db.HasAsync("OITM", "U_kalk_pr"))
            foreach (var r in results)
                stored += await db.ExecuteAsync("UPDATE \"OITM\" SET \"U_kalk_pr\" = @c WHERE \"ItemCode\" = @i", ("c", r.MaterialCost), ("i", r.ItemCode));
        return Results.Json(new { BatchCalculationId = id, Calculated = results.Count, CalculationPricesStored = stored, value = results });
    }

    public static async Task<IResult> CalculateAtpAsync(EngineCall call)
    {
        var itemCode = call.Arg(0).Trim();
        var version = call.Arg(1);
        var quantity = decimal.TryParse(call.Arg(2), NumberStyles.Number, CultureInfo.InvariantCulture, out var q) && q > 0 ? q : 1m;
        var warehouse = call.Arg(3).Trim();
        if (itemCode.Length == 0) throw new EngineRefusal(400, "CalculateATP needs an item code.");

        await using var db = await call.OpenAsync();
        if (db == null)
            return Results.Json(new { ItemCode = itemCode, Version = version, Quantity = quantity, Warehouse = warehouse, Possible = (bool?)null,
                                      Message = "No company database: stock and orders are unknown." });
        var item = await WorkOrders.ItemAsync(db, itemCode) ?? throw new EngineRefusal(404, $"Item '{itemCode}' does not exist.");

        var warehouses = warehouse.Length == 0 ? [] : new[] { warehouse };
        var onHand = (await Planning.OnHandAsync(db, warehouses)).GetValueOrDefault(itemCode);
        var movements = (await Planning.MovementsAsync(db, warehouses, null)).Where(m => m.ItemCode == itemCode).ToList();

        // Projected balance after each movement; the quantity can be promised on the first date from which
        // the balance never falls below it again.
        var today = DateTime.Today;
        var balance = onHand;
        var lines = new List<object>();
        var points = new List<(DateTime Date, decimal Balance)> { (today, onHand) };
        foreach (var m in movements)
        {
            balance += m.Quantity;
            points.Add((m.Date < today ? today : m.Date, balance));
            lines.Add(new { m.Date, m.Kind, m.DocType, m.DocEntry, m.LineNum, m.WhsCode, m.Name, m.Quantity, Balance = balance });
        }
        DateTime? atpDate = null;
        for (var i = points.Count - 1; i >= 0 && points[i].Balance >= quantity; i--) atpDate = points[i].Date;
        var leadTime = item.Int("LeadTime");
        return Results.Json(new
        {
            ItemCode = itemCode,
            ItemName = item.Text("ItemName"),
            Version = version,
            Warehouse = warehouse,
            Quantity = quantity,
            OnHand = onHand,
            Committed = -movements.Where(m => m.Quantity < 0).Sum(m => m.Quantity),
            Ordered = movements.Where(m => m.Quantity > 0).Sum(m => m.Quantity),
            Available = balance,
            Possible = atpDate != null,
            AtpDate = atpDate ?? today.AddDays(leadTime),
            LeadTime = leadTime,
            Lines = lines,
        });
    }
}
