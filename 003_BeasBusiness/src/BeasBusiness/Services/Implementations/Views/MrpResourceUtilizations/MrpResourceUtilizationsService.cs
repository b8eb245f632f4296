/*
 * Measures how heavily each resource is loaded in a calculated MRP scenario by comparing planned
 * hours against calendar capacity. Planned minutes from the scenario rows are turned into hours
 * and split into forecast, sales and production. Capacity is the sum of each calendar row's daily
 * hours multiplied by its machine or person count. GetAsync gives one row per resource up to the
 * end of the scheduling horizon, and GetDaysAsync gives one entry per day for a single resource.
 * Resource codes are compared after trimming and upper-casing, so codes that differ only in
 * spacing or case are merged.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpResource;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.Views.MrpResourceUtilization;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpResourceUtilizations;

/// <summary>
/// Holds no state between calls apart from the injected context, repository and clock. Every query
/// runs without change tracking.
/// </summary>
public class MrpResourceUtilizationsService : IMrpResourceUtilizationsRepository
{
    /// <summary>Smistamento delle ore pianificate per sorgente di origine.</summary>
    private const string ForecastSource = "p";
    /// <summary>
    /// Sources are matched after trimming and lower-casing, so "S" also counts as sales. Rows with
    /// any other source value are left out of all three totals.
    /// </summary>
    private const string SalesSource = "s";
    private const string ProductionSource = "f";

    // Oltre questa quota della capacità la risorsa è segnalata come sovraccarica.
    private static readonly decimal OverloadRatio = 0.9m;
    /// <summary>
    /// Dividing by a decimal keeps fractional hours, so 90 minutes becomes 1.5 hours.
    /// </summary>
    private static readonly decimal MinutesPerHour = 60m;

    /// <summary>Limite di sicurezza del dettaglio: al massimo due anni di
    /// giorni.</summary>
    private const int MaxDetailDays = 731;

    private readonly BeasDbContext beasContext;
    private readonly IResourcesRepository resourcesRepository;
    private readonly TimeProvider timeProvider;

    public MrpResourceUtilizationsService(
        BeasDbContext beasContext,
        IResourcesRepository resourcesRepository,
        TimeProvider timeProvider)
    {
        this.beasContext = beasContext;
        this.resourcesRepository = resourcesRepository;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Returns an empty list when the scenario is missing, has never been calculated, or has no
    /// planned load up to the end of the horizon.
    /// </summary>
    public async Task<IReadOnlyList<MrpResourceUtilizationDto>> GetAsync(int scenarioId, CancellationToken cancellationToken)
    {
        if (!await IsCalculatedAsync(scenarioId, cancellationToken))
            return [];

        // Stesso orizzonte del piano: da oggi per SchedulingPeriod giorni.
        var schedulingDays = await resourcesRepository.GetSchedulingPeriodDaysAsync();
        var today = timeProvider.GetLocalNow().Date;
        var windowStart = today;
        // The end of the window is inclusive. With 30 scheduling days, capacity covers today plus
        // the next 30 days, which is 31 calendar days.
        var windowEnd = today.AddDays(schedulingDays);

        // The load has no lower bound, so planned dates before today are counted as well. The
        // exclusive bound is the day after windowEnd, so rows at any time on the last day are
        // still included.
        var loadByResource = await LoadPlannedHoursAsync(scenarioId, windowEnd.AddDays(1), cancellationToken);
        if (loadByResource.Count == 0)
            return [];

        // A loaded resource with no calendar rows gets capacity 0 from GetValueOrDefault. BuildRow
        // then marks it overloaded and leaves its percentage empty.
        var capacityByResource = await LoadCapacityByResourceAsync(windowStart, windowEnd, cancellationToken);
        var descriptions = await LoadResourceDescriptionsAsync(cancellationToken);

        // Solo le risorse a carico che esistono ancora in anagrafica.
        return loadByResource
            .Where(entry => descriptions.ContainsKey(entry.Key))
            .Select(entry => BuildRow(scenarioId, entry.Key, descriptions[entry.Key], entry.Value,
                capacityByResource.GetValueOrDefault(entry.Key)))
            .OrderBy(row => row.ResourceCode, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Times of day on from and to are dropped. A reversed range returns an empty list, and a range
    /// longer than MaxDetailDays is cut to its first 731 days.
    /// </summary>
    public async Task<IReadOnlyList<MrpResourceUtilizationDayDto>> GetDaysAsync(
        int scenarioId, string resourceCode, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        var firstDay = from.Date;
        var lastDay = to.Date;
        if (lastDay < firstDay)
            return [];
        if (lastDay > firstDay.AddDays(MaxDetailDays - 1))
            lastDay = firstDay.AddDays(MaxDetailDays - 1);

        // The code is normalized to match the trimmed, upper-cased column comparison used in both
        // per-day queries.
        var code = Normalize(resourceCode);
        // For an uncalculated scenario the load is empty, but capacity is still returned day by
        // day.
        var loadByDay = await IsCalculatedAsync(scenarioId, cancellationToken)
            ? await LoadPlannedHoursByDayAsync(scenarioId, code, firstDay, lastDay.AddDays(1), cancellationToken)
            : [];
        var capacityByDay = await LoadCapacityByDayAsync(code, firstDay, lastDay, cancellationToken);

        var result = new List<MrpResourceUtilizationDayDto>();
        // Every day in the range produces an entry. Days with no load or capacity get zeros from
        // the default SourceHours and decimal values.
        for (var day = firstDay; day <= lastDay; day = day.AddDays(1))
        {
            var load = loadByDay.GetValueOrDefault(day);
            result.Add(new MrpResourceUtilizationDayDto
            {
                Date = day,
                Forecast = load.Forecast,
                Sales = load.Sales,
                Production = load.Production,
                Capacity = capacityByDay.GetValueOrDefault(day)
            });
        }
        return result;
    }

    /// <summary>Costruisce la riga del gauge dai carichi per sorgente e dalla
    /// capacità dell'orizzonte; la percentuale si omette senza capacità.</summary>
    private static MrpResourceUtilizationDto BuildRow(int scenarioId, string code, string description,
        SourceHours load, decimal capacity)
    {
        // Example: forecast 10, sales 5 and production 3 give a workload of 18. With a capacity of
        // 40, LoadPercent is 18 / 40 * 100 = 45.00.
        var workload = load.Forecast + load.Sales + load.Production;

        return new MrpResourceUtilizationDto
        {
            ScenarioId = scenarioId,
            ResourceCode = code,
            Description = description,
            Forecast = load.Forecast,
            Sales = load.Sales,
            Production = load.Production,
            Workload = workload,
            Capacity = capacity,
            LoadPercent = capacity > 0 ? Math.Round(workload / capacity * 100m, 2) : null,
            IsOverloaded = IsOverloaded(workload, capacity)
        };
    }

    /// <summary>
    /// The ratio must be strictly above 0.9. With a capacity of 40, a workload of 36 is not
    /// overloaded, while 37 is. With no capacity, the resource is overloaded only if it has any
    /// load at all.
    /// </summary>
    private static bool IsOverloaded(decimal workload, decimal capacity)
    {
        if (capacity <= 0)
            return workload > 0;
        return workload / capacity > OverloadRatio;
    }

    /// <summary>
    /// A scenario counts as calculated only if it exists and has a LastCalculation value.
    /// </summary>
    private Task<bool> IsCalculatedAsync(int scenarioId, CancellationToken cancellationToken) =>
        beasContext.MrpScenarios.AsNoTracking()
            .AnyAsync(scenario => scenario.Id == scenarioId && scenario.LastCalculation != null, cancellationToken);

    /// <summary>Ore pianificate del calcolo fino alla fine dell'orizzonte, per
    /// codice risorsa canonico e sorgente. Conta anche le risorse a carico
    /// senza calendario (capacità 0).</summary>
    private async Task<Dictionary<string, SourceHours>> LoadPlannedHoursAsync(
        int scenarioId, DateTime toExclusive, CancellationToken cancellationToken)
    {
        // The database sums minutes per raw code and source, treating null minutes as 0. The codes
        // are merged again in memory once they have been normalized.
        var minutesBySource = await beasContext.MrpResources.AsNoTracking()
            .Where(row => row.ScenarioId == scenarioId && row.PlannedDate < toExclusive)
            .GroupBy(row => new { row.ResourceCode, row.Source })
            .Select(group => new
            {
                ResourceCode = group.Key.ResourceCode,
                Source = group.Key.Source,
                Minutes = group.Sum(row => row.PlannedMinutes ?? 0)
            })
            .ToListAsync(cancellationToken);

        return minutesBySource
            .GroupBy(sum => Normalize(sum.ResourceCode))
            .ToDictionary(
                group => group.Key,
                group => ToSourceHours(group.Select(sum => (sum.Source, sum.Minutes))));
    }

    /// <summary>Ore pianificate di una risorsa nell'intervallo, per giorno e
    /// sorgente.</summary>
    private async Task<Dictionary<DateTime, SourceHours>> LoadPlannedHoursByDayAsync(
        int scenarioId, string code, DateTime from, DateTime toExclusive, CancellationToken cancellationToken)
    {
        // Rows are fetched one by one rather than summed in the query, so they can be grouped by
        // calendar day in memory with the time of day removed.
        var minutesByDay = await beasContext.MrpResources.AsNoTracking()
            .Where(row => row.ScenarioId == scenarioId
                && row.PlannedDate >= from && row.PlannedDate < toExclusive
                && row.ResourceCode.Trim().ToUpper() == code)
            .Select(row => new
            {
                row.PlannedDate,
                row.Source,
                row.PlannedMinutes
            })
            .ToListAsync(cancellationToken);

        return minutesByDay
            .GroupBy(row => row.PlannedDate!.Value.Date)
            .ToDictionary(
                group => group.Key,
                group => ToSourceHours(group.Select(row => (row.Source, row.PlannedMinutes ?? 0))));
    }

    /// <summary>Capacità in ore del calendario per risorsa nell'intervallo:
    /// somma, per ogni riga di <see cref="ResourceCalendarDB"/>, del prodotto
    /// fra capacità giornaliera in ore e numero di addetti o macchine.</summary>
    private async Task<Dictionary<string, decimal>> LoadCapacityByResourceAsync(
        DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        // A null hour value or a null count makes that row contribute 0. For example, 8 hours with
        // 2 machines gives 16 hours.
        var sums = await beasContext.ResourceCalendars.AsNoTracking()
            .Where(calendar => calendar.DateId >= from && calendar.DateId <= to)
            .GroupBy(calendar => calendar.Resource)
            .Select(group => new
            {
                Resource = group.Key,
                Hours = group.Sum(calendar =>
                    (calendar.CapacityHoursPerDay ?? 0) * (calendar.MachinePersonCount ?? 0))
            })
            .ToListAsync(cancellationToken);

        // Calendar sums for raw codes that normalize to the same value are added together.
        return sums
            .GroupBy(sum => Normalize(sum.Resource))
            .ToDictionary(
                group => group.Key,
                group => group.Sum(sum => sum.Hours));
    }

    /// <summary>Capacità giornaliera in ore di una risorsa per ogni giorno
    /// dell'intervallo.</summary>
    private async Task<Dictionary<DateTime, decimal>> LoadCapacityByDayAsync(
        string code, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        // Several calendar rows on the same day are added together in the grouping below.
        var rows = await beasContext.ResourceCalendars.AsNoTracking()
            .Where(calendar => calendar.DateId >= from
                && calendar.DateId <= to
                && calendar.Resource.Trim().ToUpper() == code)
            .Select(calendar => new
            {
                calendar.DateId,
                Hours = (calendar.CapacityHoursPerDay ?? 0) * (calendar.MachinePersonCount ?? 0)
            })
            .ToListAsync(cancellationToken);

        return rows
            .GroupBy(row => row.DateId.Date)
            .ToDictionary(
                group => group.Key,
                group => group.Sum(row => row.Hours));
    }

    /// <summary>Codice canonico -> descrizione. La descrizione può mancare.</summary>
    private async Task<Dictionary<string, string?>> LoadResourceDescriptionsAsync(CancellationToken cancellationToken)
    {
        // The whole resource table is loaded, because its keys decide which loaded resources
        // appear in GetAsync.
        var resources = await beasContext.Resources.AsNoTracking()
            .Select(resource => new { resource.Code, resource.Description })
            .ToListAsync(cancellationToken);

        // When several codes normalize to the same key, the description of the first one returned
        // is kept. It is trimmed, and a null description stays null.
        return resources
            .GroupBy(resource => Normalize(resource.Code))
            .ToDictionary(group => group.Key, group => group.First().Description?.Trim());
    }

    /// <summary>Ore pianificate per sorgente: i minuti vengono convertiti in
    /// ore e smistati sulla casella della sorgente di origine.</summary>
    private static SourceHours ToSourceHours(IEnumerable<(string? Source, int Minutes)> minutesBySource)
    {
        var forecast = 0m;
        var sales = 0m;
        var production = 0m;

        // Each pair is converted separately and added to its source total, so repeated sources
        // simply accumulate.
        foreach (var (source, minutes) in minutesBySource)
        {
            var hours = minutes / MinutesPerHour;
            switch (source?.Trim().ToLowerInvariant())
            {
                case ForecastSource:
                    forecast += hours;
                    break;
                case SalesSource:
                    sales += hours;
                    break;
                case ProductionSource:
                    production += hours;
                    break;
            }
        }

        return new SourceHours(forecast, sales, production);
    }

    /// <summary>
    /// Applied to every code read from the database, so keys in all the dictionaries line up with
    /// each other.
    /// </summary>
    private static string Normalize(string code) => code.Trim().ToUpperInvariant();

    /// <summary>
    /// Its default value is all zeros, which GetDaysAsync relies on for days that have no planned
    /// rows.
    /// </summary>
    private readonly record struct SourceHours(decimal Forecast, decimal Sales, decimal Production);
}
