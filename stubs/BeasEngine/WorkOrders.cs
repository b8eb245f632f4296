// Stand-in for beas.exe's work order functions: POST /odata4/v1/Workorder (a work order with its positions,
// from a sales order or the MCP tool), POST /odata4/v1/WorkorderPos (one position), and the follow-up
// functions on a position (RefreshWOPos, RefreshQuantity, WipClear, Print, SerialNumberReservation,
// Reservation/PlantReservation, WorkorderBom/CalcTotalQuantity). A new position takes the item's bill of
// materials (BEAS_STL) into the position's materials (BEAS_FTSTL) and its routing (BEAS_APL) into the
// position's operations (BEAS_FTAPL), as far as the company's tables have them.
using System.Globalization;
using System.Text.Json;

namespace BeasEngineStandIn;

internal static class WorkOrders
{
    private const string Header = "BEAS_FTHAUPT";
    private const string Positions = "BEAS_FTPOS";
    private const string Materials = "BEAS_FTSTL";
    private const string Operations = "BEAS_FTAPL";
    private const string OpenFilter = "COALESCE(CAST(\"ABGKZ\" AS text), 'N') NOT IN ('J', 'Y', '1', 'true')";

    /// <summary>POST v1/Workorder: creates the header and its positions; answers { "value": DocEntry }.</summary>
    public static async Task<IResult> CreateOrderAsync(EngineCall call)
    {
        var body = call.Body!.Value;
        if (body.ValueKind != JsonValueKind.Object)
            throw new EngineRefusal(400, "The work order must be a JSON object.");
        if (!body.TryGetProperty("WorkorderPos", out var lines) || lines.ValueKind != JsonValueKind.Array || lines.GetArrayLength() == 0)
            throw new EngineRefusal(400, "The work order has no positions (WorkorderPos).");

        await using var db = await RequireDbAsync(call);
        var headerDate = Date(body, "DeliveryDate");
        var positions = new List<(string ItemCode, decimal Quantity, DateTime? Date, string? Warehouse)>();
        foreach (var line in lines.EnumerateArray())
        {
            var itemCode = Text(line, "ItemCode");
            if (string.IsNullOrEmpty(itemCode)) throw new EngineRefusal(400, "A work order position has no ItemCode.");
            // The quantity in the position's unit, or in the warehouse unit (QuantityWhsUnit, one to one here).
            var quantity = line.TryGetProperty("Quantity", out _) ? Number(line, "Quantity") : Number(line, "QuantityWhsUnit");
            if (quantity <= 0) throw new EngineRefusal(400, $"The quantity of item '{itemCode}' must be greater than zero.");
            positions.Add((itemCode, quantity, Date(line, "DeliveryDate") ?? headerDate, Text(line, "WhsCode")));
        }

        await using var transaction = await db.BeginAsync();
        await db.LockAsync(Header);
        var docEntry = await db.NextAsync(Header, "BELNR_ID");
        var now = DateTime.Now;
        var cardCode = Text(body, "CardCode") ?? Text(body, "CustomerId");
        var customer = cardCode == null || !await db.HasAsync("OCRD", "CardCode", "CardName") ? null
            : (await db.QueryAsync("SELECT \"CardName\" FROM \"OCRD\" WHERE \"CardCode\" = @c", ("c", cardCode))).FirstOrDefault();
        await db.InsertAsync(Header, new Dictionary<string, object?>
        {
            ["BELNR_ID"] = docEntry,
            ["ABGKZ"] = "N",
            ["SPERRUNG"] = "N",
            ["BELDAT"] = now.Date,
            ["ERFTSTAMP"] = now,
            ["ANDTSTAMP"] = now,
            ["LFGDAT"] = headerDate ?? positions[0].Date,
            ["ItemCode"] = positions[0].ItemCode,
            ["KND_ID"] = cardCode,
            ["KNDNAME"] = customer?.Text("CardName"),
            ["AUFTRAG"] = Text(body, "SalesOrder") ?? Text(body, "DocNum"),
            ["DocEntry"] = Int(body, "BaseEntry") ?? Int(body, "DocEntry"),
            ["Project"] = Text(body, "Project"),
            ["ZUSATZTEXT"] = Text(body, "AdditionalText"),
            ["ERFUSER"] = Text(body, "User"),
        });

        var step = await LineStepAsync(db);
        var lineNumber = 0;
        foreach (var (itemCode, quantity, date, warehouse) in positions)
        {
            lineNumber += step;
            await AddPositionAsync(db, docEntry, lineNumber, itemCode, quantity, date, warehouse, now.Date, now);
        }
        await transaction.CommitAsync();
        return Results.Json(new { value = docEntry }, statusCode: 201);
    }

    /// <summary>POST v1/WorkorderPos: adds the position { DocEntry, LineNumber, ItemCode, Quantity, DeliveryDate, WhsCode }.</summary>
    public static async Task<IResult> CreatePositionAsync(EngineCall call)
    {
        var body = call.Body!.Value;
        var docEntry = body.ValueKind == JsonValueKind.Object ? Int(body, "DocEntry") ?? 0 : 0;
        var itemCode = body.ValueKind == JsonValueKind.Object ? Text(body, "ItemCode") : null;
        if (docEntry <= 0 || string.IsNullOrEmpty(itemCode))
            throw new EngineRefusal(400, "A work order position needs DocEntry and ItemCode.");
        var quantity = Number(body, "Quantity");
        if (quantity < 0) throw new EngineRefusal(400, "The quantity must not be negative.");

        await using var db = await RequireDbAsync(call);
        var order = (await db.QueryAsync($"SELECT \"LFGDAT\", \"BELDAT\", {OpenFilter} AS \"IsOpen\" FROM \"{Header}\" WHERE \"BELNR_ID\" = @d",
            ("d", docEntry))).FirstOrDefault() ?? throw new EngineRefusal(404, $"Work order {docEntry} does not exist.");
        if (order["IsOpen"] is false) throw new EngineRefusal(409, $"Work order {docEntry} is closed.");

        await using var transaction = await db.BeginAsync();
        await db.LockAsync(Positions);
        var lineNumber = Int(body, "LineNumber") ?? 0;
        if (lineNumber <= 0)
            lineNumber = await db.NextAsync(Positions, "BELPOS_ID", "\"BELNR_ID\" = @d", ("d", docEntry)) - 1 + await LineStepAsync(db);
        else if (await db.ScalarAsync($"SELECT 1 FROM \"{Positions}\" WHERE \"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l",
                     ("d", docEntry), ("l", lineNumber)) != null)
            throw new EngineRefusal(409, $"Work order {docEntry} already has position {lineNumber}.");

        await AddPositionAsync(db, docEntry, lineNumber, itemCode, quantity, Date(body, "DeliveryDate") ?? order.Date("LFGDAT"),
            Text(body, "WhsCode"), order.Date("BELDAT") ?? DateTime.Today, DateTime.Now);
        await transaction.CommitAsync();
        return Results.Json(new { DocEntry = docEntry, LineNumber = lineNumber }, statusCode: 201);
    }

    /// <summary>RefreshWOPos / RefreshQuantity(docEntry, line): brings the materials' quantities to the position's quantity.</summary>
    public static async Task<IResult> RefreshPositionAsync(EngineCall call)
    {
        await using var db = await call.OpenAsync();
        if (db == null) return ApiMode.Done();
        var position = await PositionAsync(db, call.IntArg(0), call.IntArg(1));
        if (position == null) return ApiMode.Failure($"Work order position {call.IntArg(0)}/{call.IntArg(1)} does not exist.");
        await RecalculateMaterialsAsync(db, call.IntArg(0), call.IntArg(1));
        return ApiMode.Done();
    }

    /// <summary>WorkorderBom/CalcTotalQuantity(docEntry, line, pos): the materials' totals of one position, or all (line 0).</summary>
    public static async Task<IResult> CalcTotalQuantityAsync(EngineCall call)
    {
        await using var db = await call.OpenAsync();
        if (db == null) return ApiMode.Done();
        if (!await OrderExistsAsync(db, call.IntArg(0))) return ApiMode.Failure($"Work order {call.IntArg(0)} does not exist.");
        await RecalculateMaterialsAsync(db, call.IntArg(0), call.IntArg(1));
        return ApiMode.Done();
    }

    /// <summary>SerialNumberReservation(docEntry, 0), PlantReservation(docEntry, line): checks the order (and position).</summary>
    public static async Task<IResult> CheckOrderAsync(EngineCall call)
    {
        await using var db = await call.OpenAsync();
        if (db == null) return ApiMode.Done();
        var (docEntry, line) = (call.IntArg(0), call.IntArg(1));
        if (!await OrderExistsAsync(db, docEntry)) return ApiMode.Failure($"Work order {docEntry} does not exist.");
        if (line > 0 && await PositionAsync(db, docEntry, line) == null)
            return ApiMode.Failure($"Work order position {docEntry}/{line} does not exist.");
        return ApiMode.Done();
    }

    /// <summary>Print(docEntry, line, outputType, printer, setPrintFlag): marks the position printed when asked to.</summary>
    public static async Task<IResult> PrintAsync(EngineCall call)
    {
        await using var db = await call.OpenAsync();
        if (db == null) return ApiMode.Done();
        var (docEntry, line) = (call.IntArg(0), call.IntArg(1));
        if (await PositionAsync(db, docEntry, line) == null)
            return ApiMode.Failure($"Work order position {docEntry}/{line} does not exist.");
        if (call.Arg(4) is "1" or "true" or "J" or "Y")
            await db.UpdateAsync(Positions, new Dictionary<string, object?> { ["DRUCKKZ"] = "J", ["PrintDate"] = DateTime.Now },
                "\"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l", ("d", docEntry), ("l", line));
        return ApiMode.Done();
    }

    /// <summary>
    /// WipClear(docEntry, line): posts a journal entry that brings the position's WIP accounts to zero against the
    /// WIP variance account of the item's warehouse (OITW.WipVarAcct).
    /// </summary>
    public static async Task<IResult> WipClearAsync(EngineCall call)
    {
        await using var db = await call.OpenAsync();
        if (db == null) return ApiMode.Done();
        var (docEntry, line) = (call.IntArg(0), call.IntArg(1));
        var position = await PositionAsync(db, docEntry, line);
        if (position == null) return ApiMode.Failure($"Work order position {docEntry}/{line} does not exist.");
        if (!await db.HasAsync("OJDT", "TransId", "U_belnrid", "U_belposid") || !await db.HasAsync("JDT1", "TransId", "Line_ID", "Account", "Debit", "Credit"))
            return ApiMode.Failure("The company has no journal (OJDT/JDT1).");

        var wip = await db.QueryAsync(
            "SELECT l.\"Account\", SUM(COALESCE(l.\"Debit\", 0) - COALESCE(l.\"Credit\", 0)) AS \"Balance\" FROM \"JDT1\" l " +
            "JOIN \"OJDT\" h ON h.\"TransId\" = l.\"TransId\" JOIN \"OACT\" a ON a.\"AcctCode\" = l.\"Account\" " +
            "WHERE h.\"U_belnrid\" = @d AND h.\"U_belposid\" = @l AND COALESCE(a.\"U_beas_wip\", '') NOT IN ('', 'N') " +
            "GROUP BY l.\"Account\" HAVING SUM(COALESCE(l.\"Debit\", 0) - COALESCE(l.\"Credit\", 0)) <> 0",
            ("d", docEntry), ("l", line));
        if (wip.Count == 0) return ApiMode.Done();

        var variance = await db.ScalarAsync("SELECT \"WipVarAcct\" FROM \"OITW\" WHERE \"ItemCode\" = @i AND \"WhsCode\" = @w",
            ("i", position.Text("ItemCode")), ("w", position.Text("WhsCode"))) as string;
        if (string.IsNullOrWhiteSpace(variance))
            return ApiMode.Failure($"Item {position.Text("ItemCode")} has no WIP variance account in warehouse {position.Text("WhsCode")}.");

        await using var transaction = await db.BeginAsync();
        await db.LockAsync("OJDT");
        var transId = await db.NextAsync("OJDT", "TransId");
        var now = DateTime.Now;
        var total = wip.Sum(w => w.Number("Balance"));
        await db.InsertAsync("OJDT", new Dictionary<string, object?>
        {
            ["TransId"] = transId, ["TransType"] = 30, ["RefDate"] = now.Date, ["TaxDate"] = now.Date, ["DueDate"] = now.Date,
            ["Memo"] = $"WIP clearing {docEntry}/{line}", ["Ref2"] = $"{docEntry}/{line}", ["U_belnrid"] = docEntry, ["U_belposid"] = line,
            ["LocTotal"] = Math.Abs(total), ["CreateDate"] = now.Date,
        });
        var lineId = 0;
        foreach (var account in wip)
        {
            var balance = account.Number("Balance");
            await JournalLineAsync(db, transId, lineId++, account.Text("Account"), balance < 0 ? -balance : 0, balance > 0 ? balance : 0, docEntry, line, now);
        }
        await JournalLineAsync(db, transId, lineId, variance.Trim(), total > 0 ? total : 0, total < 0 ? -total : 0, docEntry, line, now);
        await transaction.CommitAsync();
        return ApiMode.Done();
    }

    private static Task JournalLineAsync(CompanyDb db, int transId, int lineId, string account, decimal debit, decimal credit,
        int docEntry, int line, DateTime now) =>
        db.InsertAsync("JDT1", new Dictionary<string, object?>
        {
            ["TransId"] = transId, ["Line_ID"] = lineId, ["Account"] = account, ["ShortName"] = account,
            ["Debit"] = debit, ["Credit"] = credit, ["RefDate"] = now.Date, ["Ref2"] = $"{docEntry}/{line}",
            ["U_beas_reference"] = $"WIP {docEntry}/{line}", ["LineMemo"] = "WIP clearing",
        });

    private static async Task AddPositionAsync(CompanyDb db, int docEntry, int lineNumber, string itemCode, decimal quantity,
        DateTime? deliveryDate, string? warehouse, DateTime orderDate, DateTime now)
    {
        // Scheduled backwards from the delivery date without operation times (it starts and ends that day), never before the order's date.
        var scheduled = deliveryDate?.Date > orderDate.Date ? deliveryDate.Value.Date : orderDate.Date;
        var item = await ItemAsync(db, itemCode) ?? throw new EngineRefusal(400, $"Item '{itemCode}' does not exist.");
        var whs = string.IsNullOrEmpty(warehouse) ? item.Text("DfltWH") : warehouse;
        await db.InsertAsync(Positions, new Dictionary<string, object?>
        {
            ["BELNR_ID"] = docEntry,
            ["BELPOS_ID"] = lineNumber,
            ["ItemCode"] = itemCode,
            ["ItemName"] = item.Text("ItemName"),
            ["MENGE"] = quantity,
            ["GEL_MENGE"] = 0m,
            ["FERTIGUNG_GEBUCHT"] = 0m,
            ["MENGE_VERBRAUCH"] = quantity,
            ["ME_VERBRAUCH"] = item.Text("InvntryUom"),
            ["ME_LAGER"] = item.Text("InvntryUom"),
            ["LIEFERDATUM"] = deliveryDate,
            ["ANFZEIT"] = scheduled,
            ["ENDZEIT"] = scheduled,
            ["WhsCode"] = whs,
            ["ABGKZ"] = "N",
            ["STUFE"] = 0,
            ["SORTIERUNG"] = lineNumber,
            ["CanModifyWo"] = 1, // a new position may be changed (and deleted) until the order is released
            ["InvntItem"] = item.Text("InvntItem"),
            ["ERFTSTAMP"] = now,
            ["ANDTSTAMP"] = now,
        });

        if (await db.HasAsync("BEAS_STL", "ItemCode", "POS_ID", "ART1_ID") && await db.HasAsync(Materials, "BELNR_ID", "BELPOS_ID", "POS_ID"))
        {
            foreach (var bom in await db.QueryAsync("SELECT * FROM \"BEAS_STL\" WHERE \"ItemCode\" = @i ORDER BY \"POS_ID\"", ("i", itemCode)))
            {
                var child = await ItemAsync(db, bom.Text("ART1_ID"));
                var per = bom.Number("MENGE_JE") is > 0 and var p ? p : 1m;
                var total = quantity * bom.Number("MENGE_VERBRAUCH") / per;
                await db.InsertAsync(Materials, new Dictionary<string, object?>
                {
                    ["BELNR_ID"] = docEntry, ["BELPOS_ID"] = lineNumber, ["POS_ID"] = bom.Int("POS_ID"),
                    ["ART1_ID"] = bom.Text("ART1_ID"), ["ItemName"] = child?.Text("ItemName") ?? bom.Text("DESCRIPTION"),
                    ["POS_TEXT"] = bom.Text("POS_TEXT"), ["SortId"] = bom.Int("POS_ID"),
                    ["MENGE_VERBRAUCH"] = bom.Number("MENGE_VERBRAUCH"), ["MENGE_JE"] = per,
                    ["MENGE_LAGER"] = total, ["TOTALQUANTITY_WHUNIT"] = total, ["BookedQty"] = 0m,
                    ["ME_VERBRAUCH"] = child?.Text("InvntryUom"), ["ME_LAGER"] = child?.Text("InvntryUom"),
                    ["WhsCode"] = bom.Text("WhsCode") is { Length: > 0 } w ? w : child?.Text("DfltWH") ?? whs,
                    ["APLANPOS_ID"] = bom.Int("APLANPOS_ID"), ["DELIVERYDATE"] = deliveryDate,
                    ["ABGKZ"] = "N", ["ERFTSTAMP"] = now, ["ANDTSTAMP"] = now,
                });
            }
        }

        if (await db.HasAsync("BEAS_APL", "ItemCode", "POS_ID") && await db.HasAsync(Operations, "BELNR_ID", "BELPOS_ID", "POS_ID"))
        {
            var routing = await db.QueryAsync("SELECT * FROM \"BEAS_APL\" WHERE \"ItemCode\" = @i ORDER BY \"POS_ID\"", ("i", itemCode));
            // One operation per POS_ID (the routing may hold several versions of an operation).
            foreach (var op in routing.GroupBy(o => o.Int("POS_ID")).Select(g => g.First()))
            {
                var values = op.Where(c => c.Key is not ("ItemCode" or "ERFTSTAMP" or "ANDTSTAMP"))
                    .ToDictionary(c => c.Key, c => c.Value);
                values["BELNR_ID"] = docEntry;
                values["BELPOS_ID"] = lineNumber;
                values["ABGKZ"] = "N";
                values["ERFTSTAMP"] = now;
                values["ANDTSTAMP"] = now;
                await db.InsertAsync(Operations, values);
            }
        }
    }

    /// <summary>Materials' totals in stock units: quantity per (MENGE_VERBRAUCH / MENGE_JE) times the position's quantity.</summary>
    private static async Task RecalculateMaterialsAsync(CompanyDb db, int docEntry, int line)
    {
        if (!await db.HasAsync(Materials, "BELNR_ID", "BELPOS_ID", "MENGE_VERBRAUCH")) return;
        var total = "COALESCE(m.\"MENGE_VERBRAUCH\", 0) / CASE WHEN COALESCE(m.\"MENGE_JE\", 0) = 0 THEN 1 ELSE m.\"MENGE_JE\" END * COALESCE(p.\"MENGE\", 0)";
        var sets = new List<string>();
        if (await db.ColumnAsync(Materials, "TOTALQUANTITY_WHUNIT") != null) sets.Add($"\"TOTALQUANTITY_WHUNIT\" = {total}");
        if (await db.ColumnAsync(Materials, "MENGE_LAGER") != null) sets.Add($"\"MENGE_LAGER\" = {total}");
        if (sets.Count == 0) return;
        await db.ExecuteAsync(
            $"UPDATE \"{Materials}\" m SET {string.Join(", ", sets)} FROM \"{Positions}\" p " +
            "WHERE p.\"BELNR_ID\" = m.\"BELNR_ID\" AND p.\"BELPOS_ID\" = m.\"BELPOS_ID\" AND m.\"BELNR_ID\" = @d AND (@l = 0 OR m.\"BELPOS_ID\" = @l)",
            ("d", docEntry), ("l", line));
    }

    private static async Task<Dictionary<string, object?>?> PositionAsync(CompanyDb db, int docEntry, int line) =>
        (await db.QueryAsync($"SELECT * FROM \"{Positions}\" WHERE \"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l", ("d", docEntry), ("l", line)))
        .FirstOrDefault();

    private static async Task<bool> OrderExistsAsync(CompanyDb db, int docEntry) =>
        await db.ScalarAsync($"SELECT 1 FROM \"{Header}\" WHERE \"BELNR_ID\" = @d", ("d", docEntry)) != null;

    internal static async Task<Dictionary<string, object?>?> ItemAsync(CompanyDb db, string itemCode) =>
        string.IsNullOrEmpty(itemCode) ? null
            : (await db.QueryAsync("SELECT * FROM \"OITM\" WHERE \"ItemCode\" = @i", ("i", itemCode))).FirstOrDefault();

    /// <summary>The step between position numbers: setup auftr_pos_schritt, else 10 (as the web API numbers them).</summary>
    private static async Task<int> LineStepAsync(CompanyDb db)
    {
        var value = await Setup.ValueAsync(db, "auftr_pos_schritt");
        return int.TryParse(value, out var step) && step > 0 ? step : 10;
    }

    internal static async Task<CompanyDb> RequireDbAsync(EngineCall call) =>
        await call.OpenAsync() ?? throw new EngineRefusal(503, "The engine has no company database (set BEAS_ENGINE_CONNECTION).");

    internal static string? Text(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText())?.Trim() is { Length: > 0 } s ? s : null
            : null;

    internal static int? Int(JsonElement e, string name) =>
        int.TryParse(Text(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    internal static decimal Number(JsonElement e, string name) =>
        decimal.TryParse(Text(e, name), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var v) ? v : 0m;

    internal static DateTime? Date(JsonElement e, string name) =>
        DateTime.TryParse(Text(e, name), CultureInfo.InvariantCulture, DateTimeStyles.None, out var v) ? v : null;
}

/// <summary>The company's beas setup values (BEAS_SYS_SETUP, the company-wide rows with a blank user).</summary>
internal static class Setup
{
    public static async Task<string?> ValueAsync(CompanyDb db, string variable)
    {
        if (!await db.HasAsync("BEAS_SYS_SETUP", "BENUTZER", "VARIABLE_ID", "INHALT")) return null;
        var value = await db.ScalarAsync("SELECT \"INHALT\" FROM \"BEAS_SYS_SETUP\" WHERE TRIM(COALESCE(\"BENUTZER\", '')) = '' " +
                                         "AND TRIM(\"VARIABLE_ID\") = @v LIMIT 1", ("v", variable));
        return Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
    }
}
