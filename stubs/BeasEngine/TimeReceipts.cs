// Stand-in for beas.exe's time receipt functions: POST /odata4/v1/TimeReceipt (book one or more time
// receipts on work order operations, answers { "SystemNumber": [..] }), POST /odata4/v1/TimeReceiptRunning
// (start a running entry: a receipt without end) and GET /odata4/v1/TimeReceipt/TimeCalculation(<json>)
// (the booked duration in minutes between start and end, without the days the factory calendar
// (BEAS_KALENDER) marks as not working, answers { "value": { "Duration", "LogInfo_Html" } }).
// Refusals use the engine's texts the web API recognises ("Employee no. not found:<id>", "(1801)").
using System.Globalization;
using System.Text.Json;

namespace BeasEngineStandIn;

internal static class TimeReceipts
{
    private const string Receipts = "BEAS_ARBZEIT";

    public static Task<IResult> BookAsync(EngineCall call) => InsertAsync(call, running: false);

    public static Task<IResult> StartRunningAsync(EngineCall call) => InsertAsync(call, running: true);

    private static async Task<IResult> InsertAsync(EngineCall call, bool running)
    {
        var body = call.Body!.Value;
        var rows = body.ValueKind == JsonValueKind.Array ? body.EnumerateArray().ToList() : [body];
        if (rows.Count == 0 || rows.Any(r => r.ValueKind != JsonValueKind.Object))
            throw new EngineRefusal(400, "The time receipt must be a JSON object or an array of objects.");

        await using var db = await WorkOrders.RequireDbAsync(call);
        if (!await db.HasAsync(Receipts, "BUCHNR_ID")) throw new EngineRefusal(500, $"The company has no {Receipts} table.");
        var numbers = new List<int>();
        var now = DateTime.Now;
        await using var transaction = await db.BeginAsync();
        await db.LockAsync(Receipts);
        foreach (var row in rows)
        {
            var docEntry = WorkOrders.Int(row, "DocEntry") ?? 0;
            var line = WorkOrders.Int(row, "LineNumber") ?? 0;
            var operation = WorkOrders.Int(row, "LineNumber2") ?? 0;
            var person = WorkOrders.Text(row, "PersonnelId");
            if (person != null && await db.HasAsync("BEAS_PERS", "PERS_ID")
                && await db.ScalarAsync("SELECT 1 FROM \"BEAS_PERS\" WHERE \"PERS_ID\" = @p", ("p", person)) == null)
                throw new EngineRefusal(400, "Employee no. not found:" + person);

            var position = (await db.QueryAsync(
                "SELECT CAST(\"ABGKZ\" AS text) AS \"Closed\" FROM \"BEAS_FTPOS\" WHERE \"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l",
                ("d", docEntry), ("l", line))).FirstOrDefault()
                ?? throw new EngineRefusal(400, $"Work order position {docEntry}/{line} does not exist.");
            if (position.Text("Closed") is "J" or "Y" or "1" or "true")
                throw new EngineRefusal(400, $"Work order position {docEntry}/{line} is closed for bookings (1801).");

            // Stopping a running entry: the entry given by SystemNumber gets its end, no new row.
            var running0 = WorkOrders.Int(row, "SystemNumber");
            var date = WorkOrders.Date(row, "ValuationDate") ?? now.Date;
            var start = At(date, WorkOrders.Text(row, "StartTime")) ?? (running ? now : null);
            var end = running ? null : At(date, WorkOrders.Text(row, "EndTime"));
            if (start != null && end != null && end < start) end = end.Value.AddDays(1);
            var duration = WorkOrders.Number(row, "Duration");
            if (duration == 0 && start != null && end != null) duration = (decimal)(end.Value - start.Value).TotalMinutes;
            var closes = WorkOrders.Text(row, "CloseEntry") is "true" or "1";
            var values = new Dictionary<string, object?>
            {
                ["BELNR_ID"] = docEntry,
                ["BELPOS_ID"] = line,
                ["POS_ID"] = operation,
                ["TYP"] = WorkOrders.Text(row, "TimeType") ?? "A",
                ["PERS_ID"] = person,
                ["APLATZ_ID"] = WorkOrders.Text(row, "ResourceId"),
                ["ANFZEIT"] = start,
                ["ENDZEIT"] = end,
                ["ZEIT"] = running ? null : duration,
                ["MENGE_GUT"] = WorkOrders.Number(row, "QuantityGood"),
                ["MENGE_SCHLECHT"] = WorkOrders.Number(row, "QuantityScrap"),
                // Without quantities in the receipt unit the engine takes the pieces times the unit's factor.
                ["MENGE_GUT_RM"] = WorkOrders.Text(row, "QuantityGoodRUoM") != null ? WorkOrders.Number(row, "QuantityGoodRUoM") : WorkOrders.Number(row, "QuantityGood") * Factor(row),
                ["MENGE_SCHLECHT_RM"] = WorkOrders.Text(row, "QuantityScrapRUoM") != null ? WorkOrders.Number(row, "QuantityScrapRUoM") : WorkOrders.Number(row, "QuantityScrap") * Factor(row),
                ["RM_ME"] = WorkOrders.Text(row, "RUoM"),
                ["RM_FAKTOR"] = WorkOrders.Text(row, "RUoMFactor"),
                ["EXTERNAL_COST"] = WorkOrders.Number(row, "ExternalCosts"),
                ["KSTST_ID"] = WorkOrders.Text(row, "CostCenter"),
                ["BatchNum"] = WorkOrders.Text(row, "BatchNum"),
                ["GRUND"] = WorkOrders.Text(row, "Remarks"),
                ["ABGKZ"] = closes ? "J" : "N",
                ["DocDate"] = date,
                ["ANDTSTAMP"] = now,
            };
            for (var i = 1; i <= 4; i++) values[$"UDF{i}"] = WorkOrders.Text(row, $"UDF{i}");

            if (running0 is > 0 && await db.UpdateAsync(Receipts, values, "\"BUCHNR_ID\" = @n AND \"ENDZEIT\" IS NULL", ("n", running0.Value)) > 0)
            {
                numbers.Add(running0.Value);
            }
            else
            {
                var number = await db.NextAsync(Receipts, "BUCHNR_ID");
                values["BUCHNR_ID"] = number;
                values["ERFTSTAMP"] = now;
                await db.InsertAsync(Receipts, values);
                numbers.Add(number);
            }

            // The good quantity of the last operation counts as made on the position.
            var made = WorkOrders.Number(row, "QuantityGood");
            if (!running && made > 0 && await db.HasAsync("BEAS_FTPOS", "GEL_MENGE"))
                await db.ExecuteAsync("UPDATE \"BEAS_FTPOS\" SET \"GEL_MENGE\" = COALESCE(\"GEL_MENGE\", 0) + @q " +
                                      "WHERE \"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l", ("q", made), ("d", docEntry), ("l", line));
            if (closes && operation > 0 && await db.HasAsync("BEAS_FTAPL", "BELNR_ID", "BELPOS_ID", "POS_ID", "ABGKZ"))
                await db.UpdateAsync("BEAS_FTAPL", new Dictionary<string, object?> { ["ABGKZ"] = "J" },
                    "\"BELNR_ID\" = @d AND \"BELPOS_ID\" = @l AND \"POS_ID\" = @o", ("d", docEntry), ("l", line), ("o", operation));
        }
        await transaction.CommitAsync();
        return Results.Json(new { SystemNumber = numbers }, statusCode: 201);
    }

    private static decimal Factor(JsonElement row) => WorkOrders.Number(row, "RUoMFactor") is > 0 and var f ? f : 1m;

    /// <summary>TimeCalculation({ PersonnelId, ResourceId, StartDate, StartTime, EndDate, EndTime }).</summary>
    public static async Task<IResult> TimeCalculationAsync(EngineCall call)
    {
        JsonElement request;
        try
        {
            request = JsonDocument.Parse(call.Arg(0)).RootElement;
        }
        catch (JsonException e)
        {
            throw new EngineRefusal(400, "TimeCalculation expects a JSON object: " + e.Message);
        }
        var start = At(WorkOrders.Date(request, "StartDate"), WorkOrders.Text(request, "StartTime"));
        var end = At(WorkOrders.Date(request, "EndDate"), WorkOrders.Text(request, "EndTime"));
        if (start == null || end == null)
            return Results.Json(new { value = new { value = -1, Duration = 0, LogInfo_Html = "Start and end are required." } });
        if (end < start)
            return Results.Json(new { value = new { value = -1, Duration = 0, LogInfo_Html = "The end lies before the start." } });

        var minutes = (decimal)(end.Value - start.Value).TotalMinutes;
        var log = $"{start:yyyy-MM-dd HH:mm} – {end:yyyy-MM-dd HH:mm}: {minutes:0.##} min";
        await using var db = await call.OpenAsync();
        if (db != null && await db.HasAsync("BEAS_KALENDER", "DATUM_ID", "ARBEITSTAG"))
        {
            // Days the factory calendar marks as not working (ARBEITSTAG 0) are free: their minutes are not booked.
            var free = 0m;
            foreach (var day in await db.QueryAsync("SELECT \"DATUM_ID\" FROM \"BEAS_KALENDER\" WHERE \"DATUM_ID\" >= @f AND \"DATUM_ID\" <= @t " +
                                                    "AND COALESCE(\"ARBEITSTAG\", 1) = 0", ("f", start.Value.Date), ("t", end.Value.Date)))
            {
                var date = day.Date("DATUM_ID")!.Value.Date;
                var from = start.Value > date ? start.Value : date;
                var to = end.Value < date.AddDays(1) ? end.Value : date.AddDays(1);
                if (to > from) free += (decimal)(to - from).TotalMinutes;
            }
            if (free > 0) log += $", {free:0.##} min on days the factory calendar marks as not working";
            minutes -= free;
        }
        return Results.Json(new { value = new { value = 0, Duration = Math.Round(minutes, 2), LogInfo_Html = log } });
    }

    private static DateTime? At(DateTime? date, string? time) =>
        date == null ? null
        : TimeOnly.TryParse(time, CultureInfo.InvariantCulture, out var t) ? date.Value.Date + t.ToTimeSpan()
        : time == null ? date.Value.Date : null;
}
