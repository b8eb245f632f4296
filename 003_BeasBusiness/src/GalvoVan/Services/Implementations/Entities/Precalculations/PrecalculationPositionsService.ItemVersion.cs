using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Разрешение позиций калькуляции.
/// </summary>
public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Выбирает версию изделия, её plan-number и маршрут.
    /// <para>
    /// Машинная версия (routing, plan-number, stl_item_code) - per-itemcode, всегда из базы
    /// (<c>artikel.version_control</c>).
    /// </para>
    /// <para>
    /// Сначала <c>artikel.default_version</c>.
    /// </para>
    /// </summary>
    /// <param name="itemCode">Код изделия.</param>
    /// <param name="version">Версия, запрошенная калькуляцией; пусто - по умолчанию.</param>
    /// <param name="setup">Системные настройки (глобальные, для <c>item_routing_choose</c>).</param>
    public async Task<(string Version, string StlItemCode, string RoutingId)> ResolveItemVersionAsync(
        string itemCode, string version, IReadOnlyDictionary<string, string> setup, CancellationToken ct = default)
    {
        // AnyAsync - без материализации сущности.
        if (!await beasContext.ItemVersions.AsNoTracking().AnyAsync(x => x.ItemCode == itemCode, ct))
        {
            // An item with no version rows resolves to itself: empty version, and its own code as
            // both bill-of-materials item and routing.
            return ("", itemCode, itemCode);
        }

        // FirstAsync throws if version rows exist but the item row itself is missing.
        var item = await beasContext.Items.AsNoTracking().Where(x => x.ItemCode == itemCode)
            .Select(x => new { x.VersionControl, Version = x.IVersionCode }).FirstAsync(ct);
        // A requested version wins after trimming; otherwise the item's default version, or empty
        // when that is null.
        var chosen = !string.IsNullOrWhiteSpace(version) ? version.Trim() : item.Version ?? "";
        var versionControl = item.VersionControl ?? 0;

        var versionRow = await beasContext.ItemVersions.AsNoTracking()
            .Where(x => x.ItemCode == itemCode && x.Version == chosen)
            .Select(x => new { BomItemCode = x.StlItemCode, x.RoutingId }).FirstOrDefaultAsync(ct);

        string? stl = null;
        string? routingId = null;
        // Only version control above 1 lets a version row supply its own bill-of-materials item
        // and routing.
        if (versionControl > 1)
        {
            if (!string.IsNullOrEmpty(versionRow?.BomItemCode))
            {
                stl = versionRow.BomItemCode;
                routingId = versionRow.RoutingId;
            }
        }

        // Кандидаты маршрута из составной спецификации выбранной версии.
        if (versionControl > 1 && setup.Int("item_routing_choose", 0) == 0 && stl != null)
        {
            // With item_routing_choose at 0, the routing comes from the bill-of-materials header
            // of the chosen item, falling back to that item code.
            var bomRouting = await beasContext.BillOfMaterialHeaders.AsNoTracking()
                .Where(x => x.ItemCode == stl)
                .Select(x => x.RoutingId)
                .FirstOrDefaultAsync(ct);

            routingId = string.IsNullOrEmpty(bomRouting)
                ? stl
                : bomRouting;
        }

        // Нет конкретной версии или без plan-number: сами на себя.
        if (versionControl < 2 || string.IsNullOrEmpty(versionRow?.BomItemCode))
        {
            stl = itemCode;
        }
        // This runs after the header lookup and falls back to the item code whenever no routing
        // has been found.
        if (versionControl < 2 || string.IsNullOrEmpty(routingId))
        {
            routingId = itemCode;
        }

        // Both values are non-null here, because each is set to itemCode whenever it could have
        // stayed null.
        return (chosen, stl!, routingId!);
    }
}
