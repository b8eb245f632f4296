/*
 * Reads and edits the per-assembly calculation schema held in a precalculation line's
 * "schemadetail" text, copies whole precalculations, and finds and fills assemblies whose
 * structure lacks a BOM or routing. Each public method first loads the rows through LoadRowsAsync,
 * which returns a store, the loaded buffer and the row list. Rows are changed in memory, then
 * saved through the store and recalculated inside one InTransactionAsync call, so save and
 * recalculation go through together. Schema text is parsed with PkEngine.String2Array and
 * rewritten with SetSchemaValues. Both rely on list positions, so an entry's Index is the position
 * that update and copy requests must send back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    private const short MaterialLine = 50;
    private const short RootLine = 100;
    private const short OperationLine = 52;
    private const int NewMaterial = 501;
    private const int InsertCalculationObject = 999;
    private readonly BeasDbContext beasContext;
    private readonly IPrecalculationEngine engine;
    private readonly IPrecalculationCalculator calculator;
    private readonly ISystemSettingsRepository settingsService;
    private readonly IUnitsOfMeasureRepository unitsOfMeasure;
    private readonly ISapItemPriceService itemPrices;
    private readonly IDesktopDictionaryProvider dictionary;
    private const int ManualUomGroup = -1;
    private const short SurchargeLine = 2;
    private const int ScriptReference = 99;
    private const short SalesPriceLine = 210;
    private const int OperationFlagCount = 6;
    private Func<PrecalculationDB, PrecalculationStructureDB, CancellationToken, Task> valuateLine;
    private const int NewAssembly = 500;

    public async Task<PrecalculationAssemblySchemaDto> GetAssemblySchemaAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        var (_, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        // AssemblyLine both finds the line and rejects precalculations without per-assembly
        // schemas or lines that are not assemblies, so reads fail the same way edits do.
        List<PkSurcharge> schema = PkEngine.String2Array(DetailOf(AssemblyLine(rows, loaded, precalculationId, lineId), loaded));
        return new PrecalculationAssemblySchemaDto
        {
            PrecalculationId = precalculationId,
            LineId = lineId,
            Rows = schema.Select((surcharge, index) => new PrecalculationAssemblySchemaRowDto
            {
                Index = index,
                SchemaLineId = (int?)surcharge.BuchnrId,
                Description = surcharge.Bez,
                LineType = (int?)surcharge.Art,
                Reference = (int?)surcharge.Bezug,
                Color = (int?)surcharge.Farbe,
                Bitmap = surcharge.Bmp,
                Editable = IsEditableSchemaRow(surcharge),
                MarginalPercent = surcharge.GkProzent,
                FullPercent = surcharge.VkProzent,
                MarginalValue = surcharge.GkWert,
                FullValue = surcharge.VkWert,
                MarginalPerUnit = surcharge.GkStueck,
                FullPerUnit = surcharge.VkStueck
            }).ToList()
        };
    }

    public async Task<PrecalculationAssemblySchemaDto> UpdateAssemblySchemaAsync(int precalculationId, int lineId, PrecalculationAssemblySchemaDto dto, CancellationToken ct = default)
    {
        var (store, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        PkRow line = AssemblyLine(rows, loaded, precalculationId, lineId);
        string detail = DetailOf(line, loaded);
        List<PkSurcharge> schema = PkEngine.String2Array(detail);
        var changes = new Dictionary<int, decimal?[]>();
        foreach (PrecalculationAssemblySchemaRowDto row in dto.Rows)
        {
            // Both the position and the schema line id must match; a client holding a schema
            // loaded before a change gets a reload error instead of writing values into the wrong
            // entry.
            if (row.Index < 0 || row.Index >= schema.Count || (int?)schema[row.Index].BuchnrId != row.SchemaLineId)
            {
                throw new ValidationException($"Schema line {row.Index + 1} does not match the assembly's schema; reload it.");
            }
            PkSurcharge surcharge = schema[row.Index];
            decimal?[] values = { row.MarginalPercent, row.FullPercent, row.MarginalValue, row.FullValue, row.MarginalPerUnit, row.FullPerUnit };
            decimal?[] current = { surcharge.GkProzent, surcharge.VkProzent, surcharge.GkWert, surcharge.VkWert, surcharge.GkStueck, surcharge.VkStueck };
            // Rows whose six values are unchanged are skipped before the editability check, so a
            // client may send back the whole schema, read-only rows included.
            if (Enumerable.SequenceEqual(values, current))
            {
                continue;
            }
            if (!IsEditableSchemaRow(surcharge))
            {
                throw new ValidationException("Schema line \"" + surcharge.Bez?.Trim() + "\" takes its values from its reference and cannot be changed here.");
            }
            changes[row.Index] = values;
        }
        // Nothing is saved or recalculated when no value changed; the result is then just a fresh
        // read.
        if (changes.Count > 0)
        {
            // All changed rows are written into the one detail string in a single pass, then saved
            // together with the recalculation.
            line.Set("schemadetail", SetSchemaValues(detail, changes));
            await InTransactionAsync(async () =>
            {
                await store.SaveAsync(precalculationId, loaded, ct);
                await calculator.RecalculateAsync(precalculationId, ct);
            }, ct);
        }
        // The schema is read again after recalculation so the caller sees recomputed values, not
        // only the ones it sent.
        return await GetAssemblySchemaAsync(precalculationId, lineId, ct);
    }

    public async Task<PrecalculationSchemaCopyResultDto> CopySchemaLineToAssembliesAsync(int precalculationId, int lineId, int schemaLineId, CancellationToken ct = default)
    {
        var (store, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        PkRow line = AssemblyLine(rows, loaded, precalculationId, lineId);
        List<PkSurcharge> schema = PkEngine.String2Array(DetailOf(line, loaded));
        // The entry is found by its schema line id, and its position is then reused to address the
        // same entry in every other assembly.
        int index = schema.FindIndex(surcharge => surcharge.BuchnrId == schemaLineId);
        if (index < 0)
        {
            throw new KeyNotFoundException($"Schema line {schemaLineId} is not in the assembly's schema.");
        }
        PkSurcharge source = schema[index];
        decimal?[] values = { source.GkProzent, source.VkProzent, source.GkWert, source.VkWert, source.GkStueck, source.VkStueck };
        var result = new PrecalculationSchemaCopyResultDto();
        // The first row is never a copy target; every other assembly line of kind "E" or "M"
        // except the source line is.
        foreach (PkRow row in rows.Skip(1))
        {
            string kind = row.Str("st_ke")?.Trim() ?? "";
            if (ReferenceEquals(row, line) || !Pb.Eq(row.Dec("art"), MaterialLine) || (kind != "E" && kind != "M"))
            {
                continue;
            }
            int assemblyId = (int)row.Dec("buchnr_id").GetValueOrDefault();
            string detail = DetailOf(row, loaded);
            // An assembly with empty schema text is left out of both Updated and Skipped.
            if (detail.Trim() == "")
            {
                continue;
            }
            List<PkSurcharge> target = PkEngine.String2Array(detail);
            // A target is updated only if its schema has the same length and the same line id at
            // this position; otherwise its id goes into Skipped. For example, a target with one
            // extra entry is skipped even if the line id exists at another position.
            if (target.Count != schema.Count || target[index].BuchnrId != source.BuchnrId)
            {
                result.Skipped.Add(assemblyId);
                continue;
            }
            row.Set("schemadetail", SetSchemaValues(detail, new Dictionary<int, decimal?[]> { [index] = values }));
            result.Updated.Add(assemblyId);
        }
        // All updated rows are saved once and recalculated once, and only if at least one assembly
        // changed.
        if (result.Updated.Count > 0)
        {
            await InTransactionAsync(async () =>
            {
                await store.SaveAsync(precalculationId, loaded, ct);
                await calculator.RecalculateAsync(precalculationId, ct);
            }, ct);
        }
        return result;
    }

    private static bool IsEditableSchemaRow(PkSurcharge surcharge)
    {
        // Only rows of type SurchargeLine or 212 whose Bezug is null or 0 may be edited. Rows with
        // a reference take their values from that reference.
        return (surcharge.Art == SurchargeLine || surcharge.Art == 212) && surcharge.Bezug.GetValueOrDefault() == 0;
    }

    private static PkRow AssemblyLine(List<PkRow> rows, PkLoaded loaded, int precalculationId, int lineId)
    {
        PkRow line = rows.FirstOrDefault(r => r.Dec("buchnr_id") == lineId);
        if (line == null)
        {
            throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
        }
        // Both schema flags must equal 1; checked after the line lookup, so an unknown line id is
        // reported first.
        if (!Pb.Eq(SchemaFlag(loaded, "calcsubassembly"), 1m) || !Pb.Eq(SchemaFlag(loaded, "schema_by_subassembly"), 1m))
        {
            throw new BusinessRuleException("PRECALC_SCHEMA_NOT_PER_ASSEMBLY", "SYSTEM.MESSAGES.ERRORS.PRECALC_SCHEMA_NOT_PER_ASSEMBLY", "The calculation schema of this precalculation does not keep a schema per assembly (Calculation surcharges for sub positions and Calculation schema per assembly).");
        }
        string kind = line.Str("st_ke")?.Trim() ?? "";
        if (!Pb.Eq(line.Dec("art"), MaterialLine) || (kind != "E" && kind != "M"))
        {
            throw new ValidationException("Only an assembly has its own calculation schema.");
        }
        return line;
    }

    /// <summary>
    /// Rewrites selected entries of schema text: entries are CRLF-separated lines of tab-separated
    /// "key=value" fields. Empty lines are not counted, so a changes key is the position among
    /// non-empty lines. values[k] pairs with SchemaValueKeys[k], so each array must follow that key
    /// order.
    /// </summary>
    internal static string SetSchemaValues(string detail, IReadOnlyDictionary<int, decimal?[]> changes)
    {
        // The separator detected from the text itself is reused so rewritten numbers match the
        // existing entries.
        string separator = PkEngine.DecimalSeparator(detail);
        List<string> lines = detail.Split("\r\n").ToList();
        int schemaIndex = -1;
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i] == "")
            {
                continue;
            }
            schemaIndex++;
            if (!changes.TryGetValue(schemaIndex, out decimal?[] values))
            {
                continue;
            }
            List<string> fields = lines[i].Split('\t').ToList();
            for (int k = 0; k < SchemaValueKeys.Length; k++)
            {
                string key = SchemaValueKeys[k] + "=";
                // Values are rounded to six places away from zero; e.g. 12.3456789 becomes
                // "12.345679", and with a "," separator "12,345679". A null value leaves the key
                // with empty text.
                string text = values[k].HasValue
                    ? Math.Round(values[k].Value, 6, MidpointRounding.AwayFromZero).ToString("0.000000", CultureInfo.InvariantCulture).Replace(".", separator)
                    : string.Empty;
                string entry = key + text;
                int position = fields.FindIndex(field => field.StartsWith(key, StringComparison.Ordinal));
                if (position >= 0)
                {
                    fields[position] = entry;
                }
                else
                {
                    // A missing key is appended before a trailing empty field, so a line ending in
                    // a tab, e.g. ["a=1", "b=2", ""], keeps that tab with the new entry at
                    // position 2.
                    fields.Insert(fields.Count > 0 && fields[fields.Count - 1] == "" ? fields.Count - 1 : fields.Count, entry);
                }
            }
            lines[i] = string.Join('\t', fields);
        }
        return string.Join("\r\n", lines);
    }

    public async Task<PrecalculationStructureChangeDto> CopyCalculationAsync(int precalculationId, string currentUser, CancellationToken ct = default)
    {
        if (!await beasContext.Precalculations.AsNoTracking().AnyAsync(x => x.Id == precalculationId, ct))
        {
            throw new KeyNotFoundException($"Precalculation {precalculationId} not found.");
        }
        // The source exists at this point, so maxId is at least 1 and the new id is the highest id
        // plus one.
        int maxId = (await beasContext.Precalculations.MaxAsync(x => (int?)x.Id, ct)).GetValueOrDefault();
        int newId = (maxId == 0 ? 1 : maxId) + 1;
        var store = new PkStore(beasContext, settingsService, unitsOfMeasure);
        BusinessRuleException skipped = null;
        await InTransactionAsync(async () =>
        {
            await store.CopyAsync(precalculationId, newId, currentUser, ct);
            // Script failures in the recalculation do not roll back the copy; the exception is
            // kept and reported in the result instead.
            skipped = await RecalculateUnlessAScriptFailsAsync(newId, ct);
        }, ct);
        return StructureChange(newId, skipped);
    }

    private async Task<BusinessRuleException> RecalculateUnlessAScriptFailsAsync(int precalculationId, CancellationToken ct)
    {
        try
        {
            await calculator.RecalculateAsync(precalculationId, ct);
            return null;
        }
        catch (BusinessRuleException error) when (IsScriptFailure(error))
        {
            return error;
        }
    }

    private static bool IsScriptFailure(BusinessRuleException error)
    {
        return error.Code is "CALC_SCRIPT_COMMAND_UNSUPPORTED" or "CALC_SCRIPT_NOT_FOUND" or "CALC_SCRIPT_FAILED";
    }

    private static PrecalculationStructureChangeDto StructureChange(int id, BusinessRuleException skipped)
    {
        return new PrecalculationStructureChangeDto
        {
            Id = id,
            CalculationSkippedCode = skipped?.Code,
            CalculationSkipped = skipped
        };
    }

    /// <summary>
    /// Returns the top-level line and the assemblies of kind "E" with one of the listed dispo codes
    /// whose direct children are only material, only operations or absent. Each is given with
    /// whether its item has a BOM or routing in the BEAS_STL or BEAS_APL master tables.
    /// </summary>
    public async Task<List<PrecalculationCompletenessDto>> GetCompletenessAsync(int precalculationId, CancellationToken ct = default)
    {
        List<PkRow> rows = (await LoadRowsAsync(precalculationId, ct)).Item3;
        var sql = new PkSql(beasContext);
        var result = new List<PrecalculationCompletenessDto>();
        // The index i is 1-based because CompletenessState takes a 1-based start row.
        for (int i = 1; i <= rows.Count; i++)
        {
            PkRow r = rows[i - 1];
            string dispo = r.Str("st_dispo")?.Trim() ?? "";
            bool assembly = Pb.Eq(r.Dec("art"), MaterialLine)
                && r.Str("st_ke")?.Trim() == "E"
                && (dispo is "B" or "S" or "V" or "O" or "A");
            if (!assembly && !Pb.Eq(r.Dec("art"), RootLine))
            {
                continue;
            }
            int state = CompletenessState(rows, i);
            // State 0 means material and operation children are mixed, so the line is treated as
            // complete and left out.
            if (state == 0)
            {
                continue;
            }
            string item = r.Str("st_itemcode")?.Trim() ?? "";
            bool bomInMaster = false;
            bool routingInMaster = false;
            if (item != "")
            {
                object[] bomCount = await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_STL\" WHERE \"ItemCode\" = {0}", ct, new object[] { item });
                bomInMaster = Pb.Nz(PkSql.Dec(bomCount?[0]), 0m) > 0m;
                object[] routingCount = await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_APL\" WHERE \"ItemCode\" = {0}", ct, new object[] { item });
                routingInMaster = Pb.Nz(PkSql.Dec(routingCount?[0]), 0m) > 0m;
            }
            // Lines with dispo "V" or "O" are listed only when they have no children (state 3), or
            // when they have only material and a master routing exists.
            if ((dispo != "V" && dispo != "O") || (state == 1 && routingInMaster) || state == 3)
            {
                result.Add(new PrecalculationCompletenessDto
                {
                    LineId = (int)r.Dec("buchnr_id").GetValueOrDefault(),
                    ItemCode = item == "" ? null : item,
                    Description = r.Str("bez"),
                    HasBom = state == 1,
                    HasRouting = state == 2,
                    BomInMaster = bomInMaster,
                    RoutingInMaster = routingInMaster
                });
            }
        }
        return result;
    }

    public async Task CompleteAsync(int precalculationId, IReadOnlyList<PrecalculationCompleteDto> items, CancellationToken ct = default)
    {
        // Only lines listed by GetCompletenessAsync can be completed; requested ids not listed
        // there, or without an item code, are ignored.
        List<PrecalculationCompletenessDto> open = await GetCompletenessAsync(precalculationId, ct);
        var (store, loaded, _) = await LoadRowsAsync(precalculationId, ct);
        PrecalculationDB precalculation = await beasContext.Precalculations.AsNoTracking().FirstAsync(x => x.Id == precalculationId, ct);
        try
        {
            PkExplosion explosion = await PkExplosion.CreateAsync(beasContext, settingsService, unitsOfMeasure, precalculation, loaded.Buffer, ct, true, itemPrices);
            foreach (PrecalculationCompleteDto item in items)
            {
                PrecalculationCompletenessDto entry = open.FirstOrDefault(x => x.LineId == item.LineId);
                if (entry?.ItemCode == null)
                {
                    continue;
                }
                long row = 0;
                // The buffer is addressed 1-based; row stays 0 when the line is not found, and the
                // request is skipped.
                for (long k = 1; k <= loaded.Buffer.RowCount; k++)
                {
                    if (loaded.Buffer[k].Dec("buchnr_id") == item.LineId)
                    {
                        row = k;
                        break;
                    }
                }
                if (row == 0)
                {
                    continue;
                }
                PkRow line = loaded.Buffer[row];
                // Inserted children go one level below the line, with level 2 used when the line
                // has no level, and take its consumption quantity.
                long level = (long)line.Dec("s_level").GetValueOrDefault(1m) + 1;
                decimal? quantity = line.Dec("st_menge_verbrauch");
                // A routing or BOM is inserted only if asked for, not yet present below the line,
                // and present in the master data.
                if (item.AddRouting && !entry.HasRouting && entry.RoutingInMaster)
                {
                    await explosion.InsertItemAsync(row + 1, level, entry.ItemCode, "", quantity, -2m, "", entry.ItemCode, entry.ItemCode, ct);
                }
                if (item.AddBom && !entry.HasBom && entry.BomInMaster)
                {
                    await explosion.InsertItemAsync(row + 1, level, entry.ItemCode, "", quantity, -1m, "", entry.ItemCode, entry.ItemCode, ct);
                }
            }
        }
        catch (PkUnsupportedException error)
        {
            // The structure is saved only after every insertion succeeded, so this error leaves
            // the stored precalculation unchanged.
            throw new RenrizaOperationException("This can only be completed in the beas desktop: " + error.Message + ". Nothing was saved.", 422);
        }
        await SaveStructureAsync(precalculationId, store, loaded.Buffer.Rows.ToList(), loaded.Columns, ct);
    }

    /// <summary>
    /// Classifies the direct children of the 1-based row start. A level-1 row spans to the end of
    /// the list; any other row spans up to the next row at or above its level. Returns 3 when the
    /// span is empty, 0 when material (art 50) and operation (art 52) children are mixed, 1 for
    /// material only, 2 for operations only, and 3 when neither occurs.
    /// </summary>
    private static int CompletenessState(List<PkRow> rows, int start)
    {
        decimal? level = rows[start - 1].Dec("s_level");
        int end = rows.Count + 1;
        if (!Pb.Eq(level, 1m))
        {
            for (int e = start + 1; e <= rows.Count; e++)
            {
                if (rows[e - 1].Dec("s_level") <= level)
                {
                    end = e;
                    break;
                }
            }
        }
        // Example: levels [1, 2] with start 2 at level 2 give end 3, which equals start + 1, so
        // the row has no children and 3 is returned.
        if (end <= start + 1)
        {
            return 3;
        }
        bool hasMaterial = false;
        bool hasOperation = false;
        for (int h = start + 1; h <= end - 1; h++)
        {
            PkRow child = rows[h - 1];
            // Deeper descendants are skipped; only rows exactly one level below count, so a
            // level-3 operation under a level-2 material does not mix with that material.
            if (!Pb.Eq(child.Dec("s_level"), level.GetValueOrDefault() + 1))
            {
                continue;
            }
            if (Pb.Eq(child.Dec("art"), MaterialLine))
            {
                // With levels [1, 2 material, 2 operation] and start 1, the operation is reached
                // after the material, so 0 is returned.
                if (hasOperation)
                {
                    return 0;
                }
                hasMaterial = true;
            }
            if (Pb.Eq(child.Dec("art"), OperationLine))
            {
                if (hasMaterial)
                {
                    return 0;
                }
                hasOperation = true;
            }
        }
        if (hasMaterial && !hasOperation)
        {
            return 1;
        }
        if (hasOperation && !hasMaterial)
        {
            return 2;
        }
        return 3;
    }
}
