/*
 * Writes a finished post-calculation into the database. It first locks every affected position
 * row, then writes cost figures back onto structure positions. For each run it then writes the
 * schema lines, the position totals, one header row, profit-center rows and journal rows, all
 * under one run number. Position updates only set columns that actually exist in BEAS_FTPOS, and
 * that column list is read once per save from the HANA or SQL Server catalog. When a calculation
 * header id is set and more than the header is wanted, header rows for deeper sub-assembly
 * positions are added at the end.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Others.Precalculation.Engine;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorWriter
{
    /// <summary>
    /// These four tables are the ones SaveAsync fills with rows tagged by CALC_HEADER_ID, and
    /// DeleteDefinitionResultsAsync clears all four for one header id.
    /// </summary>
    internal static readonly IReadOnlyList<string> DefinitionResultTables = new[]
    {
        "BEAS_FTPOS_SCHEMA",
        "BEAS_FTPOS_SCHEMA_HEADER",
        "BEAS_FTPOS_PROFITCENTER",
        "BEAS_FTPOS_SCHEMA_JOURNAL"
    };

    /// <summary>
    /// The context is kept so PositionColumnsAsync can read the provider name and choose the
    /// matching catalog query.
    /// </summary>
    private BeasDbContext beasContext;
    /// <summary>
    /// Used with the invariant culture, so the "/" separators stay literal whatever the thread
    /// culture is. This keeps the stored period text stable.
    /// </summary>
    private const string PeriodFormat = "yyyy/MM/dd";
    /// <summary>
    /// Every SQL statement in this class goes through this helper, passing positional {n}
    /// placeholders and an argument array.
    /// </summary>
    private readonly PkSql sql;

    /// <summary>
    /// Position updates whose Level is greater than this value get their own sub-assembly header
    /// row in SaveAsync.
    /// </summary>
    private const int TopLevel = 3;

    public GalsalorWriter(BeasDbContext db)
    {
        beasContext = db;
        sql = new PkSql(beasContext);
    }

    /// <summary>
    /// The order of steps matters. Locks come first, then structure-position updates, then each run
    /// in turn, then sub-assembly headers. The returned list holds the run numbers in the same
    /// order as result.Runs.
    /// </summary>
    public async Task<IReadOnlyList<int>> SaveAsync(GalsalorResult result, GalsalorEngine engine, GalsalorParameters parameters, string user, CancellationToken ct)
    {
        // A no-op UPDATE touches each position the save will write, so its row lock is taken
        // before any insert. Line numbers from updates and runs are de-duplicated and visited in
        // ascending order.
        await LockPositionsAsync(parameters.DocEntry, engine.PositionUpdates.Select(static u => u.LineNumber).Concat(result.Runs.Select(static r => r.SchemaLineNumber)), ct);
        // One timestamp is captured here and shared by every inserted row of this save, so all
        // rows of one save carry the same creation time.
        var now = DateTime.Now;
        // The column set is read once and reused for every position update below.
        var positionColumns = await PositionColumnsAsync(ct);
        // Builds the "from - to" text stored in LK_BEWERTUNGSZEITRAUM on each structure position.
        var period = $"{result.From.ToString(PeriodFormat, CultureInfo.InvariantCulture)} - {result.To.ToString(PeriodFormat, CultureInfo.InvariantCulture)}";
        foreach (var update in engine.PositionUpdates)
            await UpdateStructurePositionAsync(parameters.DocEntry, update, period, positionColumns, ct);

        var runs = new List<int>();
        foreach (var run in result.Runs)
        {
            // The template is installed before the run's schema lines are written. It is only
            // installed when the run carries one.
            if (run.InstalledTemplate != null) await InstallTemplateAsync(parameters.DocEntry, run, user, now, ct);

            // perDefinition is false here, so a new number is the maximum over all headers of this
            // position, whatever their calculation header.
            var number = await RunNumberAsync(parameters, run.SchemaLineNumber, false, ct);
            foreach (var line in run.Schema)
                await InsertSchemaLineAsync(parameters, run.SchemaLineNumber, number, line, user, now, ct);
            // Position totals come from run.Surcharges and run.Totals, not from the schema lines
            // just written.
            await UpdatePositionAsync(parameters.DocEntry, run, positionColumns, ct);
            await InsertHeaderAsync(parameters, run, number, result, user, now, ct);

            // Schema lines and the run number are keyed by run.SchemaLineNumber, while these rows,
            // the header and the position update use run.LineNumber. The profit-center key is
            // stored in KSTST_ID.
            foreach (var (key, p) in run.ProfitCenters)
                await sql.ExecuteAsync("INSERT INTO \"BEAS_FTPOS_PROFITCENTER\" (\"BELNR_ID\", \"BELPOS_ID\", \"CALC_HEADER_ID\", \"DocEntry\", \"KSTST_ID\", \"PLANNED_GKPRICE\", \"PLANNED_VKPRICE\", \"REAL_GKPRICE\", \"REAL_VKPRICE\") VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})",
                    ct, parameters.DocEntry, run.LineNumber, parameters.CalcHeaderId, number, key,
                    R(p.PlannedMarginal), R(p.PlannedFull), R(p.ActualMarginal), R(p.ActualFull));

            // The Wip flag is stored as 1 or 0.
            foreach (var account in run.Accounts)
                await sql.ExecuteAsync("INSERT INTO \"BEAS_FTPOS_SCHEMA_JOURNAL\" (\"BELNR_ID\", \"BELPOS_ID\", \"CALC_HEADER_ID\", \"CALCNR_ID\", \"Account\", \"WIP\", \"Amount\") VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                    ct, parameters.DocEntry, run.LineNumber, parameters.CalcHeaderId, number,
                    account.Account, account.Wip ? 1 : 0, R(account.Amount));

            runs.Add(number);
        }

        // No sub-assembly headers are written without a positive calculation header id or when
        // OnlyHeader is set. Only positions below the top level get one.
        if (parameters.CalcHeaderId > 0 && !parameters.OnlyHeader)
            foreach (var update in engine.PositionUpdates.Where(static u => u.Level > TopLevel))
                await InsertSubassemblyHeaderAsync(parameters, update, engine.Delivered(update.LineNumber), result, user, now, ct);

        return runs;
    }

    /// <summary>
    /// A zero or negative id returns without deleting. Because of this, the template rows stored
    /// with CALC_HEADER_ID 0 are never removed here.
    /// </summary>
    public async Task DeleteDefinitionResultsAsync(int calcHeaderId, CancellationToken ct)
    {
        if (calcHeaderId <= 0)
            return;
        foreach (var table in DefinitionResultTables)
            await sql.ExecuteAsync($"DELETE FROM \"{table}\" WHERE \"CALC_HEADER_ID\" = {{0}}", ct, calcHeaderId);
    }

    /// <summary>
    /// If a requested CalcNrId is still unused for this position, that id is reused as is.
    /// Otherwise the next free number is MAX(CALCNR_ID)+1. For example, existing numbers 1, 2 and 5
    /// give 6, and no rows at all give COALESCE(NULL,0)+1 = 1.
    /// </summary>
    private async Task<int> RunNumberAsync(GalsalorParameters parameters, int lineNumber, bool perDefinition, CancellationToken ct)
    {
        if (parameters.CalcNrId > 0)
        {
            var exists = await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_FTPOS_SCHEMA_HEADER\" WHERE \"BELNR_ID\" = {0} AND \"BELPOS_ID\" = {1} AND \"CALC_HEADER_ID\" = {2} AND \"CALCNR_ID\" = {3}",
                ct, parameters.DocEntry, lineNumber, parameters.CalcHeaderId, parameters.CalcNrId);
            // A count of zero means no header row holds the requested number yet, so it can be
            // taken.
            if ((PkSql.Long(exists?[0]) ?? 0L) == 0)
                return parameters.CalcNrId;
        }
        // With perDefinition, the maximum is limited to the current calculation header. Argument
        // {2} is always passed, but the SQL only uses it when this filter is added.
        var filter = perDefinition ? " AND \"CALC_HEADER_ID\" = {2}" : "";
        var next = await sql.FirstAsync("SELECT COALESCE(MAX(\"CALCNR_ID\"), 0) + 1 FROM \"BEAS_FTPOS_SCHEMA_HEADER\" WHERE \"BELNR_ID\" = {0} AND \"BELPOS_ID\" = {1}" + filter,
            ct, parameters.DocEntry, lineNumber, parameters.CalcHeaderId);
        // A null result falls back to 1, the same value an empty table yields.
        return (int)(PkSql.Long(next?[0]) ?? 1L);
    }

    /// <summary>
    /// Without a calculation header, the valuation is stored with a "PREIS:" prefix. For example,
    /// valuation "X" is stored as "PREIS:X" when CalcHeaderId is 0.
    /// </summary>
    private static string StoredValuation(GalsalorParameters parameters)
    {
        return parameters.CalcHeaderId > 0 ? parameters.Valuation : "PREIS:" + parameters.Valuation;
    }

    /// <summary>
    /// Writes a header row for a sub-assembly position from its figures, with the delivered
    /// quantity as MENGE_IST. External (FAG) amounts are subtracted from material, so they are not
    /// counted twice. For example, planned material marginal 100 with planned external 30 gives
    /// MATERIAL_GK_SOLL 70 and FAG_GK_SOLL 30.
    /// </summary>
    private async Task InsertSubassemblyHeaderAsync(GalsalorParameters parameters, GalsalorPositionUpdate update, decimal delivered, GalsalorResult result, string user, DateTime now, CancellationToken ct)
    {
        // Numbering is per definition here, so each calculation header counts its own sub-assembly
        // numbers.
        var calcNr = await RunNumberAsync(parameters, update.LineNumber, true, ct);
        var f = update.Figures;

        var values = new List<(string Name, object? Value)>
        {
            ("BELNR_ID", parameters.DocEntry),
            ("BELPOS_ID", update.LineNumber),
            ("STRUKTURINFO", update.StructureSort),
            ("CALC_HEADER_ID", parameters.CalcHeaderId),
            ("CALCNR_ID", calcNr),
            ("CALCDATE", now),
            ("AUFLAUF", parameters.Type),
            ("INFO", parameters.Info ?? ""),
            ("GALSALOR_BEWERTUNG", StoredValuation(parameters)),
            ("BEWERTUNG_VON", result.From),
            ("BEWERTUNG_BIS", result.To),
            ("ERFTSTAMP", now),
            ("ERFUSER", user),
            ("ANDUSER", user),
            ("ANDTSTAMP", now),
            ("CALTYP_ID", parameters.CalculationType ?? ""),
            ("SCHEMA_ID", ""),
            ("MENGE_SOLL", R(update.PlannedQuantity)),
            ("MENGE_IST", R(delivered)),
            ("MATERIAL_GK_SOLL", R(f.PlannedMaterialMarginal - f.PlannedExternalMarginal)),
            ("MATERIAL_GK_IST", R(f.MaterialMarginal - f.ExternalMarginal)),
            ("MATERIAL_VK_SOLL", R(f.PlannedMaterialFull - f.PlannedExternalFull)),
            ("MATERIAL_VK_IST", R(f.MaterialFull - f.ExternalFull)),
            ("FAG_GK_SOLL", R(f.PlannedExternalMarginal)),
            ("FAG_GK_IST", R(f.ExternalMarginal)),
            ("FAG_VK_SOLL", R(f.PlannedExternalFull)),
            ("FAG_VK_IST", R(f.ExternalFull)),
            ("FERTIGUNG_GK_SOLL", R(f.PlannedLabourMarginal)),
            ("FERTIGUNG_GK_IST", R(f.LabourMarginal)),
            ("FERTIGUNG_VK_SOLL", R(f.PlannedLabourFull)),
            ("FERTIGUNG_VK_IST", R(f.LabourFull)),
            ("MIN_SOLL", R(f.PlannedMinutes)),
            ("MIN_IST", R(f.Minutes)),
        };
        await InsertHeaderRowAsync(values, ct);
    }

    /// <summary>
    /// The SCHEMA_ID = SCHEMA_ID assignment changes nothing but still marks the row as updated,
    /// which takes the row lock.
    /// </summary>
    private async Task LockPositionsAsync(int docEntry, IEnumerable<int> lineNumbers, CancellationToken ct)
    {
        foreach (var line in lineNumbers.Distinct().OrderBy(static l => l))
            await sql.ExecuteAsync("UPDATE \"BEAS_FTPOS\" SET \"SCHEMA_ID\" = \"SCHEMA_ID\" WHERE \"BELNR_ID\" = {0} AND \"BELPOS_ID\" = {1}", ct, docEntry, line);
    }

    /// <summary>
    /// Copies the run's template lines into BEAS_FTPOS_SCHEMA as the position's definition, stored
    /// with CALC_HEADER_ID 0 and CALCNR_ID 0. Nothing is done if such definition rows already exist
    /// for the position.
    /// </summary>
    private async Task InstallTemplateAsync(int docEntry, GalsalorPositionRun run, string user, DateTime now, CancellationToken ct)
    {
        var definition = await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_FTPOS_SCHEMA\" WHERE \"BELNR_ID\" = {0} AND \"BELPOS_ID\" = {1} AND \"CALC_HEADER_ID\" = 0 AND \"CALCNR_ID\" = 0",
            ct, docEntry, run.SchemaLineNumber);
        // When the count is null, the comparison with 0 is false, so installation goes ahead.
        if (PkSql.Long(definition?[0]) > 0)
            return;

        // The position's SCHEMA_ID is only changed when the run names an installed schema.
        if (run.InstalledSchemaId != null)
            await sql.ExecuteAsync("UPDATE \"BEAS_FTPOS\" SET \"SCHEMA_ID\" = {0} WHERE \"BELNR_ID\" = {1} AND \"BELPOS_ID\" = {2}",
                ct, run.InstalledSchemaId, docEntry, run.SchemaLineNumber);

        // The null-forgiving operator relies on SaveAsync calling this method only when
        // InstalledTemplate is not null. Each template line must provide four Udfs and four
        // Prices.
        foreach (var d in run.InstalledTemplate!)
        {
            await sql.ExecuteAsync(
                "INSERT INTO \"BEAS_FTPOS_SCHEMA\" " +
                "(\"BELNR_ID\", \"BELPOS_ID\", \"CALC_HEADER_ID\", \"CALCNR_ID\", \"SORTIERUNG\", \"BEZEICHNUNG\", " +
                "\"BITMAP\", \"FARBE\", \"ART\", \"BEZUG\", \"UDF1\", \"UDF2\", \"UDF3\", \"UDF4\", " +
                "\"PROZENTBEZUG\", \"PROZENTBEZUGZUFIX\", \"PROZENTZUSKONTO\", \"SUMMENBEREICH\", " +
                "\"SUMMENPREISTYP\", \"TIMETYPE_ID_OR_GROUP\", \"GRENZKOSTEN_PZ\", \"VOLLKOSTEN_PZ\", " +
                "\"GRENZKOSTEN_WERT\", \"VOLLKOSTEN_WERT\", \"GRENZKOSTEN_STUECK\", \"VOLLKOSTEN_STUECK\", " +
                "\"SCRIPTID\", \"ACCOUNT_GK\", \"ACCOUNT_VK\", \"ACCOUNT_F\", \"ACCOUNT_WIP\", \"ACCOUNT_SOLL\", " +
                "\"SAVEAS\", \"PREIS1\", \"PREIS2\", \"PREIS3\", \"PREIS4\", " +
                "\"CALC_PRECALC\", \"CALC_POSTCALC\", \"VISIBLE_TIME\", " +
                "\"ANDUSER\", \"ANDTSTAMP\", \"ERFUSER\", \"ERFTSTAMP\") " +
                "VALUES ({0}, {1}, 0, 0, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, " +
                "{15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, {27}, {28}, {29}, {30}, {31}, " +
                "{32}, {33}, {34}, {35}, {36}, {37}, {38}, {39}, {40}, {41})",
                ct,
                docEntry, run.SchemaLineNumber, d.Sort, d.Description,
                d.Bitmap, d.Color, d.Kind, d.Reference,
                d.Udfs[0], d.Udfs[1], d.Udfs[2], d.Udfs[3],
                d.PercentBase, d.PercentBaseFixed, d.PercentOnDiscount, d.SumRange,
                d.SumPriceType, d.TimeTypeOrGroup, d.MarginalPercent, d.FullPercent,
                d.MarginalValue, d.FullValue, d.MarginalPerPiece, d.FullPerPiece,
                d.ScriptId, d.AccountMarginal, d.AccountFull, d.AccountFixed, d.AccountWip, d.AccountPlanned,
                d.SaveAs, d.Prices[0], d.Prices[1], d.Prices[2], d.Prices[3],
                d.CalculatePlanned, d.CalculateActual, d.VisibleTime, user, now, user, now);
        }
    }

    /// <summary>
    /// Writes one computed schema line for a run. CALC_HEADER_ID uses placeholder {47}, the last
    /// argument, while every other placeholder follows column order. Any new column must keep the
    /// argument list and placeholder numbers in step.
    /// </summary>
    private Task InsertSchemaLineAsync(GalsalorParameters parameters, int lineNumber, int calcNr, GalsalorSchemaLine line, string user, DateTime now, CancellationToken ct)
    {
        return sql.ExecuteAsync(
            "INSERT INTO \"BEAS_FTPOS_SCHEMA\" " +
            "(\"BELNR_ID\", \"BELPOS_ID\", \"CALC_HEADER_ID\", \"CALCNR_ID\", \"SORTIERUNG\", \"BEZEICHNUNG\", \"BITMAP\", \"FARBE\", \"ART\", " +
            "\"SUMMENPREISTYP\", \"PROZENTBEZUG\", \"PROZENTBEZUGZUFIX\", \"PROZENTZUSKONTO\", \"BEZUG\", \"SUMMENBEREICH\", \"TIMETYPE_ID_OR_GROUP\", " +
            "\"GRENZKOSTEN_PZ\", \"VOLLKOSTEN_PZ\", \"GRENZKOSTEN_WERT\", \"VOLLKOSTEN_WERT\", \"GRENZKOSTEN_STUECK\", \"VOLLKOSTEN_STUECK\", " +
            "\"ACCOUNT_GK\", \"ACCOUNT_VK\", \"ACCOUNT_F\", \"ACCOUNT_WIP\", \"ACCOUNT_SOLL\", \"SAVEAS\", \"PREIS1\", \"PREIS2\", \"PREIS3\", \"PREIS4\", " +
            "\"ERFTSTAMP\", \"ERFUSER\", \"ANDTSTAMP\", \"ANDUSER\", \"VISIBLE_TIME\", \"ZEIT_SOLL\", \"ZEIT_IST\", \"SCRIPTID\", " +
            "\"JOURNALSUM\", \"JOURNALSUM_GK\", \"JOURNALSUM_FIX\", \"JOURNALSUM_VK\", \"GK_SOLL\", \"GK_IST\", \"VK_SOLL\", \"VK_IST\") " +
            "VALUES ({0}, {1}, {47}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, " +
            "{19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, {27}, {28}, {29}, {30}, {31}, {32}, {33}, {34}, {35}, {36}, {37}, {38}, {39}, {40}, " +
            "{41}, {42}, {43}, {44}, {45}, {46})",
            ct,
            parameters.DocEntry, lineNumber, calcNr, line.Sort, line.Description, line.Bitmap, line.Color, line.Kind,
            line.SumPriceType, line.PercentBase, line.PercentBaseFixed, line.PercentOnDiscount, line.Reference, line.SumRange, line.TimeTypeOrGroup,
            line.MarginalPercent, line.FullPercent, line.MarginalValue, line.FullValue, line.MarginalPerPiece, line.FullPerPiece,
            line.AccountMarginal, line.AccountFull, line.AccountFixed, line.AccountWip, line.AccountPlanned, line.SaveAs,
            line.Prices[0], line.Prices[1], line.Prices[2], line.Prices[3], now, user, now, user, line.VisibleTime,
            R(line.PlannedMinutes), R(line.ActualMinutes), line.ScriptId,
            R(line.JournalSum), R(line.JournalSumMarginal), R(line.JournalSumFixed), R(line.JournalSumFull),
            R(line.PlannedMarginal), R(line.ActualMarginal), R(line.PlannedFull), R(line.ActualFull),
            parameters.CalcHeaderId);
    }

    /// <summary>
    /// Builds the run's header row from fixed columns plus the surcharge blocks. ValuationTyp is
    /// always written empty, and CLOSECALCULATION is stored as 1 or 0.
    /// </summary>
    private Task InsertHeaderAsync(GalsalorParameters parameters, GalsalorPositionRun run, int calcNr, GalsalorResult result, string user, DateTime now, CancellationToken ct)
    {
        var f = run.Totals;
        var s = run.Surcharges;
        var values = new List<(string Name, object? Value)>
        {
            ("BELNR_ID", parameters.DocEntry),
            ("BELPOS_ID", run.LineNumber),
            ("STRUKTURINFO", run.StructureSort),
            ("CALC_HEADER_ID", parameters.CalcHeaderId),
            ("CALCNR_ID", calcNr),
            ("CALCDATE", now),
            ("AUFLAUF", parameters.Type),
            ("ValuationTyp", ""),
            ("INFO", parameters.Info ?? ""),
            ("GALSALOR_BEWERTUNG", StoredValuation(parameters)),
            ("BEWERTUNG_VON", result.From),
            ("CostRate", parameters.CostRate ?? ""),
            ("BEWERTUNG_BIS", result.To),
            ("ERFTSTAMP", now),
            ("ERFUSER", user),
            ("ANDUSER", user),
            ("ANDTSTAMP", now),
            ("CALTYP_ID", parameters.CalculationType ?? ""),
            ("SCHEMA_ID", run.SchemaId),
            ("MENGE_SOLL", R(run.PlannedQuantity)),
            ("MENGE_IST", R(run.ActualQuantity)),
            ("RECEIPTQUANTITY", R(run.ReceiptQuantity)),
            ("PASTRECEIPTQUANTITY", R(run.PastReceiptQuantity)),
            ("CLOSECALCULATION", parameters.CloseCalculation ? 1 : 0),
            ("JOURNALSUM", R(run.JournalTotal)),
            ("MK", R(f.MaterialMarginal)),
            ("MK_SOLL", R(f.PlannedMaterialMarginal)),
            ("FKGK", R(f.LabourMarginal)),
            ("FKVK", R(f.LabourFull)),
            ("FKGK_SOLL", R(f.PlannedLabourMarginal)),
            ("FKVK_SOLL", R(f.PlannedLabourFull)),
            ("FAG_GK_SOLL", R(f.PlannedExternalMarginal)),
            ("FAG_GK_IST", R(f.ExternalMarginal)),
            ("FAG_VK_SOLL", R(f.PlannedExternalFull)),
            ("FAG_VK_IST", R(f.ExternalFull)),
            ("MIN_SOLL", R(f.PlannedMinutes)),
            ("MIN_IST", R(f.Minutes)),
        };

        // Each call adds four columns (GK/VK by SOLL/IST) for one surcharge measure.
        values.AddRange(Columns("MATERIAL", s, x => x.MaterialCost));
        values.AddRange(Columns("MATERIALZUSCHLAG", s, x => x.MaterialSurcharge));
        values.AddRange(Columns("FERTIGUNG", s, x => x.LabourCost));
        values.AddRange(Columns("FERTIGUNG_ZUSCHLAG", s, x => x.LabourSurcharge));
        values.AddRange(Columns("HERSTELLUNG", s, x => x.ProductionCost));
        values.AddRange(Columns("SELBSTKOSTEN", s, x => x.CostOfSales));
        values.AddRange(Columns("NETTO", s, x => x.Net));
        values.AddRange(Columns("BRUTTO", s, x => x.Gross));
        // Adds VALUE1 to VALUE10. The Values array of surcharge entries 1 to 4 needs at least ten
        // items.
        for (var i = 0; i < 10; i++)
        {
            // Each lambda gets its own copy of the index, because the for-loop variable is shared
            // across iterations.
            var index = i;
            values.AddRange(Columns("VALUE" + (i + 1).ToString(CultureInfo.InvariantCulture), s, x => x.Values[index]));
        }
        return InsertHeaderRowAsync(values, ct);
    }

    /// <summary>
    /// Column names and placeholders are produced in the same order as the list. For example, three
    /// entries give ("A", "B", "C") VALUES ({0}, {1}, {2}), with the values passed as arguments in
    /// that order.
    /// </summary>
    private Task InsertHeaderRowAsync(List<(string Name, object? Value)> values, CancellationToken ct)
    {
        var columns = string.Join(", ", values.Select(static v => $"\"{v.Name}\""));
        var placeholders = string.Join(", ", values.Select(static (_, i) => "{" + i.ToString(CultureInfo.InvariantCulture) + "}"));
        return sql.ExecuteAsync($"INSERT INTO \"BEAS_FTPOS_SCHEMA_HEADER\" ({columns}) VALUES ({placeholders})", ct, values.Select(static v => v.Value).ToArray());
    }

    /// <summary>
    /// Surcharge entries 1 to 4 map to GK_SOLL, GK_IST, VK_SOLL and VK_IST, and entry 0 is not read
    /// here. The array therefore needs at least five entries.
    /// </summary>
    private static IEnumerable<(string Name, object? Value)> Columns(string prefix, GalsalorSurcharge[] s, Func<GalsalorSurcharge, decimal> value)
    {
        return new (string Name, object? Value)[]
        {
            (prefix + "_GK_SOLL", R(value(s[1]))),
            (prefix + "_GK_IST", R(value(s[2]))),
            (prefix + "_VK_SOLL", R(value(s[3]))),
            (prefix + "_VK_IST", R(value(s[4])))
        };
    }

    /// <summary>
    /// Material columns include the material surcharge, planned or actual. LETZTE_GALSALOR takes a
    /// fresh DateTime.Now rather than the save's shared timestamp.
    /// </summary>
    private Task UpdateStructurePositionAsync(int docEntry, GalsalorPositionUpdate update, string period, HashSet<string> columns, CancellationToken ct)
    {
        var f = update.Figures;
        return UpdatePositionColumnsAsync(docEntry, update.LineNumber, columns,
        [
            ("LETZTE_GALSALOR", DateTime.Now),
            ("FERTIGUNG_GK_SOLL", R(f.PlannedLabourMarginal)),
            ("FERTIGUNG_VK_SOLL", R(f.PlannedLabourFull)),
            ("MATERIAL_GK_SOLL", R(f.PlannedMaterialMarginal + update.PlannedMaterialSurchargeMarginal)),
            ("MATERIAL_VK_SOLL", R(f.PlannedMaterialFull + update.PlannedMaterialSurchargeFull)),
            ("MIN_SOLL", R(f.PlannedMinutes)),
            ("FERTIGUNG_GK_IST", R(f.LabourMarginal)),
            ("FERTIGUNG_VK_IST", R(f.LabourFull)),
            ("MATERIAL_GK_IST", R(f.MaterialMarginal + f.MaterialSurchargeMarginal)),
            ("MATERIAL_VK_IST", R(f.MaterialFull + f.MaterialSurchargeFull)),
            ("FAG_GK_IST", R(f.ExternalMarginal)),
            ("FAG_VK_IST", R(f.ExternalFull)),
            ("MIN_IST", R(f.Minutes)),
            ("LK_BEWERTUNGSZEITRAUM", period),
            ("STRUCTURESORT", update.StructureSort)
        ], ct);
    }

    /// <summary>
    /// Uses the same surcharge index mapping as Columns: 1 and 3 are planned, 2 and 4 are actual, 1
    /// and 2 are GK, and 3 and 4 are VK. Only VALUE1 of the ten surcharge values is copied onto the
    /// position.
    /// </summary>
    private Task UpdatePositionAsync(int docEntry, GalsalorPositionRun run, HashSet<string> columns, CancellationToken ct)
    {
        var s = run.Surcharges;
        var f = run.Totals;
        return UpdatePositionColumnsAsync(docEntry, run.LineNumber, columns,
        [
            ("SELBSTKOSTEN_GK_IST", R(s[2].CostOfSales)),
            ("SELBSTKOSTEN_VK_IST", R(s[4].CostOfSales)),
            ("SELBSTKOSTEN_GK_SOLL", R(s[1].CostOfSales)),
            ("SELBSTKOSTEN_VK_SOLL", R(s[3].CostOfSales)),
            ("HERSTELLUNG_GK_IST", R(s[2].ProductionCost)),
            ("HERSTELLUNG_VK_IST", R(s[4].ProductionCost)),
            ("HERSTELLUNG_GK_SOLL", R(s[1].ProductionCost)),
            ("HERSTELLUNG_VK_SOLL", R(s[3].ProductionCost)),
            ("FERTIGUNG_GK_SOLL", R(f.PlannedLabourMarginal)),
            ("FERTIGUNG_VK_SOLL", R(f.PlannedLabourFull)),
            ("FERTIGUNG_GK_IST", R(f.LabourMarginal)),
            ("FERTIGUNG_VK_IST", R(f.LabourFull)),
            ("LOHNZUSCHLAG_GK_IST", R(s[2].LabourSurcharge)),
            ("LOHNZUSCHLAG_VK_IST", R(s[4].LabourSurcharge)),
            ("MATERIAL_GK_SOLL", R(s[1].MaterialCost)),
            ("MATERIAL_GK_IST", R(s[2].MaterialCost)),
            ("MATERIAL_VK_SOLL", R(s[3].MaterialCost)),
            ("MATERIAL_VK_IST", R(s[4].MaterialCost)),
            ("MATZUSCHLAG_GK_IST", R(s[2].MaterialSurcharge)),
            ("MATZUSCHLAG_VK_IST", R(s[4].MaterialSurcharge)),
            ("VALUE1ZUSCHLAG_GK_IST", R(s[2].Values[0])),
            ("VALUE1ZUSCHLAG_VK_IST", R(s[4].Values[0])),
            ("STRUCTURESORT", run.StructureSort)
        ], ct);
    }

    /// <summary>
    /// Values for columns missing from BEAS_FTPOS are dropped, so a table without optional columns
    /// still updates. If none of the columns exist, no statement runs.
    /// </summary>
    private async Task UpdatePositionColumnsAsync(int docEntry, int lineNumber, HashSet<string> existing, List<(string Name, object? Value)> values, CancellationToken ct)
    {
        // The set holds upper-case names and this match is case-sensitive, so column names in the
        // value lists must be written in upper case.
        var present = values.Where(v => existing.Contains(v.Name)).ToList();
        if (present.Count == 0)
            return;
        // Each kept column gets placeholders {0} to {n-1}, matching the order of the arguments
        // added next.
        var setClause = string.Join(", ", present.Select(static (v, i) => $"\"{v.Name}\" = {{{i.ToString(CultureInfo.InvariantCulture)}}}"));
        var args = new List<object?>();
        args.AddRange(present.Select(static v => v.Value));
        args.Add(docEntry);
        args.Add(lineNumber);
        // The key placeholders follow the values. For example, three present columns give SET ...
        // = {0}, {1}, {2} and WHERE BELNR_ID = {3} AND BELPOS_ID = {4}.
        await sql.ExecuteAsync($"UPDATE \"BEAS_FTPOS\" SET {setClause} WHERE \"BELNR_ID\" = {{{present.Count.ToString(CultureInfo.InvariantCulture)}}} AND \"BELPOS_ID\" = {{{(present.Count + 1).ToString(CultureInfo.InvariantCulture)}}}", ct, args.ToArray());
    }

    private async Task<HashSet<string>> PositionColumnsAsync(CancellationToken ct)
    {
        // A provider name containing "Hana" reads the current schema's TABLE_COLUMNS. Any other
        // provider is queried through sys.columns and OBJECT_ID.
        var rows = beasContext.Database.ProviderName?.Contains("Hana", StringComparison.OrdinalIgnoreCase) == true
            ? await sql.AllAsync("SELECT \"COLUMN_NAME\" FROM \"SYS\".\"TABLE_COLUMNS\" WHERE \"SCHEMA_NAME\" = CURRENT_SCHEMA AND \"TABLE_NAME\" = 'BEAS_FTPOS'", ct)
            : await sql.AllAsync("SELECT \"name\" FROM \"sys\".\"columns\" WHERE \"object_id\" = OBJECT_ID('BEAS_FTPOS')", ct);
        // Names are upper-cased, and a null name becomes an empty string, so the set can be
        // matched case-insensitively against upper-case column names.
        return rows.Select(static r => (PkSql.Str(r[0]) ?? "").ToUpperInvariant()).ToHashSet();
    }

    /// <summary>
    /// Every amount, quantity and minute value written by this class passes through this call with
    /// 6 as the second argument to Pb.Round. Changing the 6 affects every stored figure.
    /// </summary>
    private static decimal? R(decimal? value) => Pb.Round(value, 6);
}
