using BeasBusiness.Data;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Resource;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.System.SystemSetting;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// The mutations of a calculation's own items: scrap, the valuation of the raw parts, the
/// calculation schema and an inserted new position.
///
/// They share one shape: load the items, write the change into them, save them back and
/// recalculate the header.
/// </summary>
public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Inserts an item or a new assembly after the line <paramref name="lineId"/>, values and
    /// numbers the new line, then recalculates.
    /// </summary>
    private async Task<int> InsertExplodedAsync(int precalculationId, int lineId, int type, string itemCode, string version, CancellationToken ct)
    {
        const int sn = 1;

        var store = new PkStore(beasContext, settingsService, unitsOfMeasure);
        var loaded = await store.LoadAsync(precalculationId, ct)
            ?? throw new KeyNotFoundException($"Precalculation {precalculationId} has no structure.");

        var header = await beasContext.Precalculations.AsNoTracking().FirstAsync(x => x.Id == precalculationId, ct);
        var rows = loaded.Buffer.Rows.Select(ToPlacementRow).ToList();

        // FindIndex gives -1 when no row has this buchnr_id, so index becomes 0. Otherwise it is
        // the 1-based buffer position of the line, matching the buffer's 1-based indexer.
        var index = loaded.Buffer.Rows.ToList().FindIndex(r => r.Dec("buchnr_id") == lineId) + 1;
        var place = PrecalculationStructurePlacement.FindMaterialRow(rows, index)
            ?? throw new ValidationException(
                type == NewAssembly ? "An assembly cannot be inserted at this line." : "An item cannot be inserted at this line.");
        // The new line never goes to row 1. That row holds the root item, which ApplySchemaAsync
        // reads from the first row.
        var position = Math.Max(place.Row, 2);
        var setup = await settingsService.GetMapAsync(
            ["st_quellkaufteil", "st_stl_schritt", "item_routing_choose"], null);

        try
        {
            var explosion = await PkExplosion.CreateAsync(beasContext, settingsService, unitsOfMeasure, header, loaded.Buffer, ct, true, itemPrices);

            // Type 50 inserts an item in the requested version. Any other type inserts a new
            // assembly.
            if (type == 50)
            {
                var version_info = await ResolveItemVersionAsync(itemCode, version, setup, ct);
                await explosion.InsertItemAsync(position, place.Level, itemCode, version_info.Version, sn, 0m, "", version_info.StlItemCode, version_info.RoutingId, ct);
                // The new item line is valued at its own position, by its item code.
                await explosion.ValuateAsync(itemCode, position, ct);
            }
            else
            {
                var source = setup.String("st_quellkaufteil") ?? "";
                // A new assembly: a material line from st_quellkaufteil, marked with KE "E"
                // and the assembly icon.
                await explosion.InsertItemAsync(position, place.Level, source, "", sn, 0m, "", "", "", ct);
                var added = loaded.Buffer[position];
                added.Set("st_itemcode", "");
                added.Set("st_ke", "E");
                added.Set("bmpname", "item_assembly.png");
            }
        }
        catch (PkUnsupportedException ex)
        {
            // The structure is replaced only after this block, so failing here leaves the stored
            // calculation unchanged.
            throw new RenrizaOperationException(
                "This line can only be inserted in the beas desktop: " + ex.Message + ". Nothing was saved.", 422);
        }

        // The new line's own position number is cleared first, so it is numbered from the
        // structure rather than kept on the requested one.
        var added_row = loaded.Buffer[position];
        added_row.Set("pos_o", 0m);

        var rows_after = loaded.Buffer.Rows.Select(ToPlacementRow).ToList();
        // A missing, zero or negative st_stl_schritt falls back to a step of 10.
        var step = setup.Int("st_stl_schritt", 10);
        // Numbering runs on the rows as they are after the insert, so the neighbours of the new
        // line decide its number.
        var number = PrecalculationStructurePlacement.MaterialPositionNumber(rows_after, position, step > 0 ? step : 10);
        added_row.Set("pos_o", number);
        added_row.Set("pos_text", number.ToString(CultureInfo.InvariantCulture));

        // A transaction is opened only on a relational store with none already running. Inside a
        // caller's transaction, the caller commits. If anything throws before CommitAsync,
        // disposal rolls the saved rows back.
        await using var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;

        // The whole buffer, including the new line, replaces the stored rows. The header is
        // recalculated from them in the same transaction.
        await store.ReplaceAsync(precalculationId, [.. loaded.Buffer.Rows], loaded.Columns, ct);
        await calculator.RecalculateAsync(precalculationId, ct);
        if (transaction is not null) await transaction.CommitAsync(ct);
        // The insert position is returned, which is the new line's row in the buffer.
        return position;
    }

    private static PrecalculationStructurePlacement.Row ToPlacementRow(PkRow r) => new(
        (short)(r.Dec("art") ?? 0),
        r.Dec("s_level") is not null ? (short)r.Dec("s_level")!.Value : null,
        r.Str("st_ke"),
        r.Dec("pos_o") is not null ? (int)r.Dec("pos_o")!.Value : null);

    /// <summary>
    /// Applies the scrap percentage to every item line and recalculates the header.
    /// </summary>
    public async Task ApplyScrapAsync(int precalculationId, decimal scrapPercent, CancellationToken ct = default)
    {
        var (store, loaded, _) = await LoadRowsAsync(precalculationId, ct);

        // Four decimals, with midpoints rounded away from zero: 2.34565 becomes 2.3457 and
        // -2.34565 becomes -2.3457.
        var rounded = Math.Round(scrapPercent, 4, MidpointRounding.AwayFromZero);
        foreach (var row in loaded.Buffer.Rows)
        {
            // Only item lines (art 50) take the scrap. All other lines keep their own percentage.
            if (Pb.Eq(row.Dec("art"), 50m))
                row.Set("st_ausschproz", rounded);
        }

        await InTransactionAsync(async () =>
        {
            await store.SaveAsync(precalculationId, loaded, ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// Re-values the calculation with a new material valuation and reprices the item and
    /// part lines.
    /// </summary>
    public async Task RevaluateAsync(int precalculationId, string valuation, string? valuation2, CancellationToken ct = default)
    {
        // A blank valuation returns before anything is loaded or saved, so the header is
        // unchanged.
        if (string.IsNullOrWhiteSpace(valuation)) return; // A blank valuation changes nothing.

        var header = await beasContext.Precalculations.FirstAsync(x => x.Id == precalculationId, ct);
        header.MaterialValuation = valuation.Trim();
        // A blank second valuation is stored as null, not as an empty string.
        header.MaterialValuation2 = string.IsNullOrWhiteSpace(valuation2) ? null : valuation2.Trim();

        await InTransactionAsync(async () =>
        {
            // The header is saved first, inside the same transaction, before the lines are
            // repriced with it.
            await beasContext.SaveChangesAsync(ct);
            await RepriceAsync(precalculationId, header, ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// Applies another calculation schema to the calculation and its items.
    /// <see cref="PkSchemaLines"/> builds the schema's lines, which replace the schema-owned
    /// lines (art 2, art 200–250) in the item's structure.
    /// </summary>
    public async Task ReplaceSchemaAsync(int precalculationId, string? schemaId, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations.FirstAsync(x => x.Id == precalculationId, ct);
        await InTransactionAsync(async () =>
        {
            var schema = await ApplySchemaAsync(precalculationId, header, schemaId, ct);

            var (calculateAutomatic, actualPrice) = PrecalculationSchemaHeader.Template(
                await beasContext.CalculationSchemas.AsNoTracking().FirstOrDefaultAsync(x => x.Code == schema, ct));

            // The header keeps the template flags as 1 or 0.
            header.ActualPrice = actualPrice ? 1 : 0;
            header.CalculateAutomatic = calculateAutomatic ? 1 : 0;

            await beasContext.SaveChangesAsync(ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// Sets the short variant (A to Z) of the calculation and recalculates it, so that only the
    /// lines whose variant definition admits it count.
    /// </summary>
    public async Task ReplaceVariantAsync(int precalculationId, string variant, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations.FirstAsync(x => x.Id == precalculationId, ct);
        header.ShortVariant = variant.Trim().ToUpperInvariant();
        await InTransactionAsync(async () =>
        {
            await beasContext.SaveChangesAsync(ct);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// Applies the root item's calculation schema to the calculation and its items.
    /// Unlike <see cref="ReplaceSchemaAsync"/> the schema itself is taken from the root item
    /// and the header's schema and template flags are left as they are.
    /// </summary>
    public async Task RefreshSchemaAsync(int precalculationId, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations.FirstAsync(x => x.Id == precalculationId, ct);
        await InTransactionAsync(async () =>
        {
            await ApplySchemaAsync(precalculationId, header, null, ct, fromItem: true);
            await calculator.RecalculateAsync(precalculationId, ct);
        }, ct);
    }

    /// <summary>
    /// Values the part lines evaluated by their matchcode and the item lines by their item
    /// code again, then saves the structure.
    /// </summary>
    private async Task RepriceAsync(int precalculationId, PrecalculationDB header, CancellationToken ct)
    {
        var (store, loaded, _) = await LoadRowsAsync(precalculationId, ct);

        try
        {
            var explosion = await PkExplosion.CreateAsync(beasContext, settingsService, unitsOfMeasure, header, loaded.Buffer, ct, false, itemPrices);

            // The buffer is 1-based, so rows run from 1 to RowCount.
            for (long row = 1; row <= loaded.Buffer.RowCount; row++)
            {
                var line = loaded.Buffer[row];
                // A part line (art 52) is revalued by its matchcode only when the matchcode is not
                // blank and ag_auswertsbearbeitung is "J". Other part lines keep their price.
                if (Pb.Eq(line.Dec("art"), 52m)
                    && (line.Str("st_matchcode")?.Trim() ?? "") != ""
                    && line.Str("ag_auswertsbearbeitung") == "J")
                {
                    await explosion.ValuateAsync(line.Str("st_matchcode"), row, ct);
                }
                else if (Pb.Eq(line.Dec("art"), 50m) && (line.Str("st_itemcode") ?? "") != "")
                {
                    await explosion.ValuateAsync(line.Str("st_itemcode"), row, ct);
                }
            }
        }
        catch (PkUnsupportedException ex)
        {
            // The exception is thrown before SaveAsync, so the structure is not written. The
            // surrounding transaction also leaves the header's valuation unsaved.
            throw new RenrizaOperationException(
                "The prices can only be updated in the beas desktop: " + ex.Message + ". Nothing was saved.", 422);
        }

        await store.SaveAsync(precalculationId, loaded, ct);
    }

    /// <summary>
    /// Replaces the schema-owned lines with those of the chosen schema (or, with
    /// <paramref name="fromItem"/>, the root item's schema), fills the customer lines from
    /// the header and stores the schema detail. Returns the schema applied.
    /// </summary>
    private async Task<string> ApplySchemaAsync(int precalculationId, PrecalculationDB header, string? schemaId, CancellationToken ct, bool fromItem = false)
    {
        var (store, loaded, rows) = await LoadRowsAsync(precalculationId, ct);
        var sql = new PkSql(beasContext);

        // With an empty structure the root item is "", so the group lookup finds nothing and the
        // group is "".
        var rootItem = rows.Count > 0 ? rows[0].Str("st_itemcode") ?? "" : "";
        var found = await sql.FirstAsync("SELECT \"U_gruppe\" FROM \"OITM\" WHERE \"ItemCode\" = {0}", ct, new object[] { rootItem });
        var group = PkSql.Str(found?[0]) ?? "";

        // This drops every schema-owned line: art 2 and art 200 through 250 inclusive. The chosen
        // schema's lines are added back below, so applying a schema twice does not duplicate them.
        rows.RemoveAll(r => r.Dec("art") is decimal art && (art == SurchargeLine || art >= 200 && art <= 250));

        if (fromItem)
        {
            found = await sql.FirstAsync("SELECT \"U_kalksche\" FROM \"OITM\" WHERE \"ItemCode\" = {0}", ct, new object[] { rootItem });
            schemaId = PkSql.Str(found?[0]);
        }

        // The separator comes from the header's current detail, which is read here before the
        // UPDATE below overwrites it with the new schema's detail.
        var separator = DecimalSeparator(await HeaderSchemaDetailAsync(sql, precalculationId, ct));
        var translate = dictionary is null ? null : await dictionary.ForUserInterfaceAsync(ct);

        var (schema, lines, detail) = await PkSchemaLines.BuildAsync(beasContext, settingsService, group, schemaId, separator, ct, translate);
        rows.AddRange(lines);

        // schemadetail is cleared on every row, old and new. The detail is kept only on the
        // header.
        foreach (var row in rows)
            row.Set("schemadetail", "");

        // The lines with ag_anzls 12 carry the customer's data from the header.
        foreach (var row in rows.Where(r => Pb.Eq(r.Dec("art"), 1m) && Pb.Eq(r.Dec("ag_anzls"), 12m)))
        {
            // The customer query is the same for every matching row. When the header has no
            // customer joined in OCRD, the row keeps its values.
            var customer = await sql.FirstAsync(
                "SELECT \"OCRD\".\"U_beas_fht\", \"OCRD\".\"U_beas_fkm\", \"BEAS_PK_HAUPT\".\"KNDNAME\", \"BEAS_PK_HAUPT\".\"KND_ID\" FROM \"BEAS_PK_HAUPT\" INNER JOIN \"OCRD\" ON \"OCRD\".\"CardCode\" = \"BEAS_PK_HAUPT\".\"KND_ID\" WHERE \"BEAS_PK_HAUPT\".\"BELNR_ID\" = {0}",
                ct, new object[] { precalculationId });
            if (customer is not null)
            {
                row.Set("st_itemcode", PkSql.Str(customer[3]));
                row.Set("st_menge_lager", PkSql.Dec(customer[1]));
                row.Set("st_znr", PkSql.Str(customer[0]));
                row.Set("st_verfahrensbeschreibung", PkSql.Str(customer[2]));
            }
        }

        // With fromItem the header's SchemaId stays untouched. Only the lines and the detail
        // change.
        if (!fromItem)
        {
            header.SchemaId = schema;
            await beasContext.SaveChangesAsync(ct);
        }

        await sql.ExecuteAsync("UPDATE \"BEAS_PK_HAUPT\" SET \"SCHEMADETAIL\" = {0} WHERE \"BELNR_ID\" = {1}", ct, new object[] { detail, precalculationId });
        await store.ReplaceAsync(precalculationId, rows, loaded.Columns, ct);
        return schema;
    }

    private static async Task<string> HeaderSchemaDetailAsync(PkSql sql, int precalculationId, CancellationToken ct)
    {
        var found = await sql.FirstAsync("SELECT \"SCHEMADETAIL\" FROM \"BEAS_PK_HAUPT\" WHERE \"BELNR_ID\" = {0}", ct, new object[] { precalculationId });
        return PkSql.Str(found?[0]) ?? "";
    }

    /// <summary>
    /// The decimal separator of a schema detail: a point when its <c>gpz=</c> value holds
    /// one, a comma otherwise.
    /// </summary>
    internal static char DecimalSeparator(string detail)
    {
        var start = detail.IndexOf("gpz=", StringComparison.Ordinal);
        if (start < 0) return ',';
        // Only the text up to the next tab counts. "x=1\tgpz=1.5\ty=2" gives '.', and "gpz=1,5"
        // gives ','. A detail without gpz= also gives ','.
        return detail.Substring(start + 4).Split('\t')[0].Contains('.') ? '.' : ',';
    }

    private async Task InTransactionAsync(Func<Task> work, CancellationToken ct)
    {
        await using var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;

        await work();
        if (transaction is not null) await transaction.CommitAsync(ct);
    }

    public async Task<List<PrecalculationBlanketAgreementDto>> GetBlanketAgreementsAsync(int precalculationId, int lineId, CancellationToken ct)
    {
        string itemCode = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .Where(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId && x.LineType == MaterialLine)
            .Select(x => x.ItemCode)
            .FirstOrDefaultAsync(ct) ?? string.Empty;
        // Lines without a type-50 item row have no item to price, so no agreements apply.
        if (string.IsNullOrWhiteSpace(itemCode)) return [];

        bool pricingAgreements = await AgreementPricesAsync();
        if (!pricingAgreements) return [];

        List<PrecalculationBlanketAgreementDto> rows = await PricingAgreements(itemCode).ToListAsync(ct);

        // Keeps the first row per customer code, trimmed so padded codes collapse; which row
        // survives follows the order PricingAgreements returns, and null codes group together
        // under the empty key.
        return rows
            .GroupBy(x => (x.CardCode ?? string.Empty).Trim())
            .Select(group => group.First())
            .ToList();
    }
    public async Task<PrecalculationOperationPositionDto?> GetOperationByLineIdAsync(int precalculationId, int lineId, CancellationToken ct)
    {
        PrecalculationStructureDB? row = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct);
        // Only type-52 lines are operations; a missing row also yields null here because the
        // null-conditional compares null against 52.
        if (row?.LineType != OperationLine) return null;

        PrecalculationOperationPositionDto dto = ToOperationDto(row);
        // Times are reported as all shown only when they are not summed per operation type.
        dto.AllTimesShown = await TimesSummedPerTypeAsync(ct) == false;

        string type = row.OperationType?.Trim() ?? string.Empty;
        var operationType = type.Length == 0 ? null : await beasContext.OperationTypes
            .AsNoTracking()
            .Where(x => x.Code == type)
            .Select(x => new
            {
                x.ExternalId,
                x.Milestone,
                x.WithoutTime
            })
            .FirstOrDefaultAsync(ct);

        if (operationType is not null)
        {
            dto.IsExternal = operationType.ExternalId.GetValueOrDefault() != 0;
            dto.IsMilestone = operationType.Milestone.GetValueOrDefault() != 0;
            // WithoutTime must equal exactly 1, while the other flags accept any non-zero value.
            dto.WithoutTime = operationType.WithoutTime == 1;
        }
        else
        {
            string? resource = row.ResourceCode?.Trim();
            if (resource is { Length: > 0 })
            {
                dto.IsExternal = await beasContext.Resources
                    .AsNoTracking()
                    .AnyAsync(x => x.Code == resource && x.Outsourcing == "J", ct);
            }
        }

        return dto;
    }
}
