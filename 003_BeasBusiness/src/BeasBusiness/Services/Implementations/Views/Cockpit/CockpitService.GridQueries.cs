using System.Globalization;
using System.Linq.Expressions;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

/// <summary>
/// Implementierung des <see cref="ICockpitRepository"/>-Services.
/// </summary>
public partial class CockpitService : ICockpitRepository
{
    /// <summary>
    /// Baut die Filter-Map fuer <see cref="ResourceDB"/>-Daten (Ressourcen-Gantt).
    /// </summary>
    /// <returns>Konfigurierte <see cref="Formatters.ExpressionFilterMap{TSource}"/>.</returns>
    private Formatters.ExpressionFilterMap<ResourceDB> BuildResourcesGridMap()
    {
        // Captured once so that every interruption check in this map compares against the same
        // instant. Null start and end dates count as open-ended through the sentinels.
        var now = DateTime.Now;

        // Status: 'I' = aktive Stoerung, 'P' = Rueckmeldung vorhanden, sonst 'W'.
        Expression<Func<ResourceDB, string>> statusExpression = r =>
            beasContext.Interruptions.Any(i =>
                i.AplatzId == r.Code &&
                i.StatusId == 0 &&
                (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                ? "I"
                : beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code)
                    ? "P"
                    : "W";

        // The status filter repeats the status expression inline and compares its result with the
        // requested value. An active interruption wins over a time receipt, and a machine with
        // neither is 'W'.
        return new Formatters.ExpressionFilterMap<ResourceDB>()
            .Text("id", r => r.Code.TrimEnd())
            .Text("description", r => r.Description == null
                ? null
                : r.Description.TrimEnd())
            .Custom("status", (value, _, _, _) => r =>
                (beasContext.Interruptions.Any(i =>
                    i.AplatzId == r.Code &&
                    i.StatusId == 0 &&
                    (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                    (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                    ? "I"
                    : beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code)
                        ? "P"
                        : "W") == value,
                statusExpression);
    }

    /// <summary>
    /// Liest die konfigurierte Zeitfenster-Breite in Tagen (SYS_SETUP „fert_kapanztag") zuzueglich eines Tages.
    /// </summary>
    /// <param name="cancellationToken">Abbruchtoken.</param>
    /// <returns>Wert aus SYS_SETUP + 1 (Fallback 8).</returns>
    private async Task<int> GetResourcePeriodDays(CancellationToken cancellationToken)
    {
        // A read failure yields the default rather than failing the page.
        try
        {
            // Both the key and the value are trimmed, so padded entries still match and parse. If
            // no row exists, the value is null and the default applies.
            var value = (await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == "fert_kapanztag")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(cancellationToken))
                ?.Trim();

            // A missing, non-numeric, zero or negative setting falls through to the default.
            if (int.TryParse(value, out var days) && days > 0)
            {
                // The extra day widens the window. For example, a configured 7 gives 8 days.
                return days + 1;
            }
        }
        catch
        {
            // Config nicht lesbar -> Default greift
        }

        // Equal to what a configured value of 7 would yield.
        return 8;
    }

    /// <summary>
    /// Baut die Ressourcen-Basis ohne Projektion (ohne Gruppen-Ressourcen).
    /// </summary>
    /// <returns><see cref="IQueryable"/> der <see cref="ResourceDB"/>-Entitaeten.</returns>
    private IQueryable<ResourceDB> BuildResourcesBaseQuery()
        => beasContext.Resources
            .AsNoTracking()
            .Where(r => r.IsGroupResource == null || r.IsGroupResource != "J");

    /// <summary>
    /// Ermittelt die Gesamtanzahl der passenden Ressourcen (alle Seiten).
    /// </summary>
    /// <param name="cancellationToken">Abbruchtoken.</param>
    /// <param name="gridQuery">Grid-Anfrageparameter inkl. Filter.</param>
    /// <returns>Anzahl der passenden Zeilen vor Paginierung.</returns>
    private async Task<int> GetResourcesTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
    {
        // Uses the same base query and filter map as the page query, so the total matches the
        // filtered rows before paging.
        var query = BeasBusiness.Others.Utils.Formatters.BuildFilter(
            BuildResourcesBaseQuery(),
            gridQuery.Filter,
            BuildResourcesGridMap());

        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Formatiert einen Kapazitaetswert fuer die Ressourcenseite ohne nachgestellte Nullen
    /// ("8" statt "8.00", "2.5" statt "2.50").
    /// </summary>
    /// <param name="value">Numerischer Kapazitaetswert.</param>
    /// <returns>Formatierter Wert als String.</returns>
    private static string FormatCapacity(decimal value)
        => value == 0 ? "0" : value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Baut die Arbeitsgaenge-Basis ohne Projektion: offene Positionen mit Produktionszeit
    /// oder Zeitrueckmeldung.
    /// </summary>
    /// <returns><see cref="IQueryable"/> der <see cref="WorkOrderPositionDB"/>-Entitaeten.</returns>
    private IQueryable<WorkOrderPositionDB> BuildWorkOrdersBaseQuery()
        => beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.Closed == false
                && (beasContext.ProductionTimes.Any(l => l.BelnrId == p.DocEntry && l.BelposId == p.LineNumber)
                   || beasContext.WorkOrderTimeReceipts.Any(t => t.DocEntry == p.DocEntry && t.LineNumber == p.LineNumber)));

    /// <summary>
    /// Ermittelt die Gesamtanzahl der passenden Arbeitsgaenge (alle Seiten).
    /// </summary>
    /// <param name="cancellationToken">Abbruchtoken.</param>
    /// <param name="gridQuery">Grid-Anfrageparameter inkl. Filter.</param>
    /// <returns>Anzahl der passenden Zeilen vor Paginierung.</returns>
    private async Task<int> GetWorkOrdersTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
    {
        // Same base query and filter map as the work order page, so the count covers all filtered
        // pages.
        var query = BeasBusiness.Others.Utils.Formatters.BuildFilter(
            BuildWorkOrdersBaseQuery(),
            gridQuery.Filter,
            WorkOrdersGridMap);

        return await query.CountAsync(cancellationToken);
    }
}
