/*
 * Edits the line structure of a precalculation: it inserts a material line, builds a first
 * structure from the header's item, reports a line's schema result and sets sales prices.
 * Inserting reads the lines in BuchnrId order and turns them into placement rows.
 * PrecalculationStructurePlacement picks the target row and the position numbers, then following
 * lines are shifted down, the new line is added, positions are renumbered and the precalculation
 * is recalculated. Building collects the rows of an explosion in a PkBuffer, appends schema lines,
 * then replaces and recalculates through InTransactionAsync. The schema and price methods work on
 * rows from LoadRowsAsync and read schema-header flags through SchemaFlag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Inserts a new material line at the row found for the selected line,
    /// renumbers the material positions and recalculates.
    /// </summary>
    private async Task<PrecalculationStructureChangeDto> InsertNewMaterialAsync(int precalculationId, int lineId, CancellationToken ct)
    {
        var lines = await beasContext.PrecalculationStructures.AsNoTracking()
            .Where(x => x.PrecalculationId == precalculationId).OrderBy(x => x.BuchnrId).ToListAsync(ct);
        var rows = lines.Select(ToPlacementRow).ToList();
        // FindIndex gives -1 for an unknown lineId, so selected becomes 0; otherwise it is the
        // 1-based row, e.g. index 2 gives 3.
        var selected = lines.FindIndex(x => x.BuchnrId == lineId) + 1;
        var place = PrecalculationStructurePlacement.FindMaterialRow(rows, selected)
            ?? throw new ValidationException("A material cannot be inserted at this line.");
        // The row is kept between 2 and one past the last line, so the first row is never taken
        // and a row beyond the end appends. With 5 lines and place.Row 9, row becomes 6.
        var row = Math.Max(place.Row, 2);
        if (row > lines.Count)
        {
            row = lines.Count + 1;
        }
        var setup = await settingsService.GetMapAsync(["st_bomtemplate", "st_quellkaufteil", "st_stl_je", "st_stl_schritt", "artikel_spezgew"], null);
        var templateCode = setup.String("st_bomtemplate");
        // A missing or empty st_bomtemplate falls back to st_quellkaufteil; if that is empty too,
        // no item is read and BuildMaterialPositionAsync gets null.
        if (templateCode is null or { Length: 0 })
        {
            templateCode = setup.String("st_quellkaufteil") ?? string.Empty;
        }
        var item = templateCode.Length == 0 ? null : await beasContext.Items.AsNoTracking().FirstOrDefaultAsync(x => x.ItemCode == templateCode, ct);
        var line = await BuildMaterialPositionAsync(item, setup, ct);
        line.PrecalculationId = precalculationId;
        line.BuchnrId = row;
        line.Level = place.Level;
        // The position step defaults to 10 when the setting is absent.
        var step = setup.Int("st_stl_schritt", 10);
        // The new row is put into the in-memory list first, so the placement helpers number
        // positions as they will be after the insert.
        rows.Insert(row - 1, ToPlacementRow(line));
        line.PositionOverride = PrecalculationStructurePlacement.MaterialPositionNumber(rows, row, step);
        line.PositionText = line.PositionOverride.ToString();
        // A transaction is opened only on a relational provider with none already running;
        // otherwise it stays null, the commit below is skipped and an enclosing transaction
        // decides.
        await using var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;
        // The shift must come before the add and save, so that row is free when the new line takes
        // it.
        await ShiftLinesDownAsync(precalculationId, row, ct);
        beasContext.PrecalculationStructures.Add(line);
        await beasContext.SaveChangesAsync(ct);
        // MaterialRunningNumbers maps BuchnrId to position; the lines are queried after the save
        // so the new line is among them.
        var numbers = PrecalculationStructurePlacement.MaterialRunningNumbers(rows, row, step);
        foreach (var x in await beasContext.PrecalculationStructures
            .Where(x => x.PrecalculationId == precalculationId && numbers.Keys.Contains(x.BuchnrId))
            .ToListAsync(ct))
        {
            x.Position = numbers[x.BuchnrId];
        }
        await beasContext.SaveChangesAsync(ct);
        // Recalculation runs before the commit, and its skipped result is handed on to
        // StructureChange.
        var skipped = await RecalculateUnlessAScriptFailsAsync(precalculationId, ct);
        if (transaction is not null)
        {
            await transaction.CommitAsync(ct);
        }
        return StructureChange(row, skipped);
    }

    /// <summary>Frees the rows from row downwards, so a line can be placed at it.</summary>
    private async Task ShiftLinesDownAsync(int precalculationId, int row, CancellationToken ct)
    {
        var tail = beasContext.PrecalculationStructures.Where(x => x.PrecalculationId == precalculationId && x.BuchnrId >= row);
        if (beasContext.Database.IsRelational())
        {
            // Two steps, through negative numbers, so the rows stay distinct
            // while they move.
            await tail.ExecuteUpdateAsync(s => s.SetProperty(x => x.BuchnrId, x => -(x.BuchnrId + 1)), ct);
            await beasContext.PrecalculationStructures
                .Where(x => x.PrecalculationId == precalculationId && x.BuchnrId < 0)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.BuchnrId, x => -x.BuchnrId), ct);
            return;
        }
        // Without a relational provider, the current values are copied into new objects and the
        // originals are deleted and saved. The copies are added with numbers one higher and are
        // saved by the caller's next SaveChangesAsync.
        var lines = await tail.ToListAsync(ct);
        var moved = lines.Select(x => (PrecalculationStructureDB)beasContext.Entry(x).CurrentValues.ToObject()).ToList();
        foreach (var x in moved)
        {
            x.BuchnrId++;
        }
        beasContext.PrecalculationStructures.RemoveRange(lines);
        await beasContext.SaveChangesAsync(ct);
        beasContext.PrecalculationStructures.AddRange(moved);
    }

    /// <summary>An item is active when both flags are set, its validity period
    /// includes today and no frozen period does.</summary>
    private static bool IsActive(ItemDB item, DateTime today)
    {
        // When Valid is not "Y" the dates are ignored; a missing bound counts as today, so an open
        // range includes today. Since && binds tighter than ||, both bounds must hold.
        var inDate = item.Valid != "Y" || (item.ActiveFrom ?? today).Date <= today && (item.ActiveTo ?? today).Date >= today;
        var frozenInDate = item.Frozen == "Y" && (item.InactiveFrom ?? today).Date <= today && (item.InactiveTo ?? today).Date >= today;
        // Any Valid or Frozen value other than "N" or "Y" makes the item inactive. Valid "Y" with
        // ActiveTo yesterday also gives false.
        return item.Valid is "N" or "Y" && item.Frozen is "N" or "Y" && inDate && !frozenInDate;
    }

    /// <summary>
    /// A missing line type is passed on as 0.
    /// </summary>
    private static PrecalculationStructurePlacement.Row ToPlacementRow(PrecalculationStructureDB x) =>
        new(x.LineType ?? 0, x.Level, x.CostElementKind, x.PositionOverride);

    /// <summary>
    /// Builds the structure of a precalculation that has none yet from the
    /// header's item code and version: the BOM and its routing as lines, the
    /// schema lines after them, then a recalculation. A precalculation that
    /// already has lines is left as it is; one whose structure cannot be
    /// built is removed again.
    /// </summary>
    public async Task BuildNewStructureAsync(int precalculationId, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == precalculationId, ct)
            ?? throw new KeyNotFoundException($"Precalculation {precalculationId} not found.");
        var itemCode = header.ItemCode?.Trim() ?? "";
        // A header without an item code, or a precalculation that already has lines, returns
        // without a change or an error.
        if (itemCode.Length == 0
            || await beasContext.PrecalculationStructures.AnyAsync(x => x.PrecalculationId == precalculationId, ct))
        {
            return;
        }
        try
        {
            await BuildStructureAsync(header, itemCode, ct);
        }
        catch (Exception)
        {
            // A structure that cannot be built leaves no precalculation behind.
            await RemoveUnbuiltHeaderAsync(precalculationId);
            // The original exception is rethrown once the header and any lines are removed.
            throw;
        }
    }

    private async Task BuildStructureAsync(PrecalculationDB header, string itemCode, CancellationToken ct)
    {
        var precalculationId = header.Id;
        var store = new PkStore(beasContext, settingsService, unitsOfMeasure);
        var columns = await store.ColumnsAsync(ct);
        var buffer = new PkBuffer([]);
        try
        {
            // The explosion writes its rows into buffer; the root line is inserted before the BOM
            // and routing are built.
            var explosion = await PkExplosion.CreateAsync(beasContext, settingsService, unitsOfMeasure, header, buffer, ct, true, itemPrices);
            await explosion.InsertRootAsync(ct);
            await explosion.BuildNewAsync(itemCode, header.Version ?? "", header.BomItemCode, header.RoutingId, ct);
        }
        catch (PkUnsupportedException gap)
        {
            // An explosion the code cannot handle is reported as an operation error with status
            // 422.
            throw new RenrizaOperationException("The precalculation was not created: its structure can only be built in the beas desktop: " + gap.Message + ".", 422);
        }
        var sql = new PkSql(beasContext);
        // The item group comes from OITM's U_gruppe and is empty when the item row or value is
        // missing.
        var group = PkSql.Str((await sql.FirstAsync("SELECT \"U_gruppe\" FROM \"OITM\" WHERE \"ItemCode\" = {0}", ct, itemCode))?[0]) ?? "";
        var separator = DecimalSeparator(await HeaderSchemaDetailAsync(sql, precalculationId, ct));
        var t = dictionary is null ? null : await dictionary.ForUserInterfaceAsync(ct);
        var (firstSection, schemaLines, schemaDetail) = await PkSchemaLines.BuildAsync(beasContext, settingsService, group, header.SchemaId, separator, ct, t);
        // Explosion rows come first and schema lines after them, which sets the order that
        // ReplaceAsync stores.
        var rows = new List<PkRow> { };
        rows.AddRange(buffer.Rows);
        rows.AddRange(schemaLines);
        // The schema detail update, the replacement of the rows and the recalculation run together
        // through InTransactionAsync.
        await InTransactionAsync(async () =>
        {
            await sql.ExecuteAsync("UPDATE \"BEAS_PK_HAUPT\" SET \"SCHEMADETAIL\" = {0} WHERE \"BELNR_ID\" = {1}", ct, schemaDetail, precalculationId);
            await store.ReplaceAsync(precalculationId, rows, columns, ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    private async Task RemoveUnbuiltHeaderAsync(int precalculationId)
    {
        // Clearing the tracker keeps half-built entities from the failed build out of this save.
        // The default tokens let the removal run even when ct is cancelled.
        beasContext.ChangeTracker.Clear();
        beasContext.PrecalculationStructures.RemoveRange(await beasContext.PrecalculationStructures
            .Where(x => x.PrecalculationId == precalculationId).ToListAsync(default));
        beasContext.Precalculations.RemoveRange(await beasContext.Precalculations
            .Where(x => x.Id == precalculationId).ToListAsync(default));
        await beasContext.SaveChangesAsync(default);
    }

    public async Task<PrecalculationSchemaResultDto> GetSchemaResultAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        var (_, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        // lineId is matched against the decimal buchnr_id column through Pb.Eq.
        var line = rows.FirstOrDefault(r => Pb.Eq(r.Dec("buchnr_id"), lineId))
            ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
        var result = new PrecalculationSchemaResultDto
        {
            SalesPrices = [line.Dec("vkpreis1"), line.Dec("vkpreis2"), line.Dec("vkpreis3"), line.Dec("vkpreis4")],
            SingleSalesPrice = Pb.Eq(SchemaFlag(loaded, "nobestoffers"), 1m),
        };
        var valuation = line.Str("st_ke")?.Trim() ?? "";
        // The root line always has a schema result. A material line valued "E" or "M" has one only
        // when both subassembly flags are 1; every other line gets ASSEMBLY_ONLY.
        if (Pb.Eq(line.Dec("art"), RootLine))
        {
            result.Available = true;
            result.Rows = ParseSchemaDetail(DetailOf(line, loaded));
        }
        else if (Pb.Eq(line.Dec("art"), MaterialLine) && valuation is "E" or "M")
        {
            if (!Pb.Eq(SchemaFlag(loaded, "calcsubassembly"), 1m) || !Pb.Eq(SchemaFlag(loaded, "schema_by_subassembly"), 1m))
            {
                result.Reason = "SCHEMA_NOT_PER_ASSEMBLY";
            }
            else
            {
                result.Available = true;
                result.Rows = ParseSchemaDetail(DetailOf(line, loaded));
            }
        }
        else
        {
            result.Reason = "ASSEMBLY_ONLY";
        }
        return result;
    }

    private static string DetailOf(PkRow line, PkLoaded loaded)
    {
        var detail = line.Str("schemadetail") ?? "";
        // A blank detail on the line falls back to the environment's schema detail, and to an
        // empty string when that is null too.
        return detail.Trim() == "" ? loaded.Environment.SchemaDetail ?? "" : detail;
    }

    /// <summary>
    /// Sets the sales price of the given scale step (of all four when the
    /// schema allows a single sales price only), rounded to six places, then
    /// saves and recalculates.
    /// </summary>
    public async Task SetSalesPriceAsync(int precalculationId, int lineId, decimal price, int scale, CancellationToken ct = default)
    {
        if (scale is < 1 or > 4)
        {
            throw new ValidationException("The scale step must be 1 to 4.");
        }
        var (store, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        var line = rows.FirstOrDefault(r => Pb.Eq(r.Dec("buchnr_id"), lineId))
            ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
        // Rounding is to six places away from zero, e.g. 1.2345675 becomes 1.234568.
        var value = Math.Round(price, 6, MidpointRounding.AwayFromZero);
        var single = Pb.Eq(SchemaFlag(loaded, "nobestoffers"), 1m);
        // With scale 2 and single off, only vkpreis2 is set; with single on, all four get the
        // value.
        for (var priceIndex = 1; priceIndex <= 4; priceIndex++)
        {
            if (single || priceIndex == scale)
            {
                line.Set($"vkpreis{priceIndex}", value);
            }
        }
        await InTransactionAsync(async () =>
        {
            // The rows are saved before the recalculation, so it works on the new price.
            await store.SaveAsync(precalculationId, loaded, ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// A column missing from the schema header is passed to PkSql.Dec as the dictionary's default
    /// value.
    /// </summary>
    private static decimal? SchemaFlag(PkLoaded loaded, string column) =>
        PkSql.Dec(loaded.Environment.SchemaHeader.GetValueOrDefault(column));
}
