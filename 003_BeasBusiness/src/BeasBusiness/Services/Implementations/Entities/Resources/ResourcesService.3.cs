/*
 * Builds a live per-resource snapshot from raw SQL, and also passes change-log requests through to
 * the job service. It queries active operator sessions, the names of those operators, job details
 * starting inside a time window, and booked time-entry hours since the window start. Each result
 * is grouped by normalized resource code. One DTO is produced for each resource that has an active
 * session. It combines scheduled hours, worked hours, operator label and login time.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    public async Task<List<BeasBusiness.Models.ChangeLog.ChangeLogEntryDto>> GetResourceChangeLogAsync(string code)
    {
        // The change log is delegated entirely to JobService; no filtering or mapping happens
        // here.
        return await JobService.GetResourceChangeLogAsync(code);
    }

    /// <summary>
    /// Only resources with an active session appear in the result; a resource with scheduled jobs
    /// but no open session is left out.
    /// </summary>
    public async Task<List<ResourceOperationalDto>> GetResourceOperationalListAsync()
    {
        const int windowMinutes = 90;

        // The reference time is local time shifted back one hour, and the window spans 90 minutes
        // either side of it. For example, at 12:00 local the window runs 09:30 to 12:30.
        var now = DateTime.Now.AddHours(-1);
        var windowStart = now.AddMinutes(-windowMinutes);
        var windowEnd = now.AddMinutes(windowMinutes);

        // ── Active operator sessions (LogoutDate IS NULL) ───────────────────────
        const string sessionsSql = @"
            SELECT PCF.[Id] AS [Resource],
                   PP.[OperatorId],
                   PP.[DeactivationA] AS [LoggedInSince]
            FROM [PersProfile] PP
            INNER JOIN [PersCostCtrJobDt] PCCJD ON PP.[OperatorId] = PCCJD.[PersId]
            INNER JOIN [PersCostCtr]      PCC   ON PCCJD.[PCCId]   = PCC.[Id]
            INNER JOIN [ProcFamilyCost]   PFC   ON PCC.[PFCId]     = PFC.[Id]
            INNER JOIN [ProcFamily]       PF    ON PFC.[PrFmId]    = PF.[Id]
            INNER JOIN [ProcCostCtr]      PCCtr ON PFC.[PCCId]     = PCCtr.[Id]
            INNER JOIN [ProcCostCtrForm]  PCF   ON PCCtr.[Id]      = PCF.[PCCtrId]
            WHERE PP.[LogoutDate] IS NULL
              AND PCC.[Cde] IS NULL
              AND PFC.[Cde] IS NULL
              AND PCCtr.[EndDate] = '18991230'";

        // Each row is one join path from a session to a resource, so a resource can appear several
        // times and one operator can appear on several resources.
        var activeSessions = await ctx.Db.Database
            .SqlQueryRaw<(string Resource, string? OperatorId, DateTime? LoggedInSince)>(sessionsSql)
            .ToListAsync();

        // ── Resolve operator names ───────────────────────────────────────────────
        var operatorIds   = activeSessions.Where(s => s.OperatorId != null)
                                          .Select(s => s.OperatorId).Distinct().ToList();

        // Stays empty when no session has an operator, and labels then fall back to the bare id.
        var personById = new Dictionary<string, (string? Name1, string? Name2)>();
        if (operatorIds.Count > 0)
        {
            const string personsSql = @"
                SELECT [Id] AS [PersId], [Name1], [Name2]
                FROM [Person]
                WHERE [PersNotesTyp] = 'O'
                  AND [Id] IN ({0})";
            // Builds one numbered placeholder per id, so each id is passed as its own SQL
            // parameter. With three ids the clause becomes IN ({0},{1},{2}).
            var placeholders = new string[operatorIds.Count];
            for (var i = 0; i < operatorIds.Count; i++)
                placeholders[i] = $"{{{i}}}";
            var sql = string.Format(personsSql, string.Join(",", placeholders));
            var persons = await ctx.Db.Database
                .SqlQueryRaw<(string PersId, string? Name1, string? Name2)>(sql, operatorIds.Cast<object>().ToArray())
                .ToListAsync();
            // Keys are trimmed to match the trimmed id used in the label lookup; if an id repeats,
            // the first row's names win.
            personById = persons.GroupBy(p => p.PersId.Trim())
                                .ToDictionary(g => g.Key, g => (g.First().Name1, g.First().Name2));
        }

        // ── Upcoming jobs in ±90-minute window ──────────────────────────────────
        const string jobsSql = @"
            SELECT PCF.[Id] AS [Resource],
                   DATEDIFF(MINUTE, JD.[StartA], JD.[EndA]) AS [Minutes]
            FROM [Job]              J
            INNER JOIN [JobDetail]       JD  ON J.[Id]  = JD.[JobId]
            INNER JOIN [ProcFamilyCost]  PFC ON JD.[PrFmCdtId] = PFC.[Id]
            INNER JOIN [ProcCostCtr]     PCC ON PFC.[PCCId]    = PCC.[Id]
            INNER JOIN [ProcCostCtrForm] PCF ON PCC.[Id]       = PCF.[PCCtrId]
            WHERE PCC.[EndDate] = '18991230'
              AND PFC.[EndDate] = '18991230'
              AND JD.[StartA] >= {0}
              AND JD.[StartA] <= {1}";
        // Minutes cover each job detail's full start-to-end span, even when it ends outside the
        // window; only StartA is filtered.
        var jobRows = await ctx.Db.Database
            .SqlQueryRaw<(string Resource, int Minutes)>(jobsSql, windowStart, windowEnd)
            .ToListAsync();

        // Hours needed per resource (scheduled from jobs)
        var hoursNeededByResource = jobRows
                            .GroupBy(x => NormalizeResourceCode(x.Resource))
                            .ToDictionary(g => g.Key, g => (decimal)g.Sum(x => x.Minutes) / 60m);

        // ── Time entries → actual worked hours ──────────────────────────────────
        const string timeEntrySql = @"
            SELECT PCF.[Id] AS [Resource],
                   SUM(CONVERT(decimal(10,2), TD.[Hours])) AS [Hours]
            FROM [TimeEntry] TE
            INNER JOIN [TimeDetail]     TD  ON TE.[Id]         = TD.[TimeEntryId]
            INNER JOIN [JobDetail]      JD  ON TD.[JobDetailId]= JD.[Id]
            INNER JOIN [ProcFamilyCost] PFC ON JD.[PrFmCdtId]  = PFC.[Id]
            INNER JOIN [ProcCostCtr]    PCC ON PFC.[PCCId]     = PCC.[Id]
            INNER JOIN [ProcCostCtrForm] PCF ON PCC.[Id]       = PCF.[PCCtrId]
            WHERE PCC.[EndDate] = '18991230'
              AND PFC.[EndDate] = '18991230'
              AND TD.[Hours] IS NOT NULL
              AND TD.[Hours] > 0
              AND TE.[EntryDate] >= {0}
            GROUP BY PCF.[Id]";
        // Entries are taken from the window start onward with no upper bound, so later entries are
        // counted too.
        var timeEntryRows = await ctx.Db.Database
            .SqlQueryRaw<(string Resource, decimal Hours)>(timeEntrySql, windowStart)
            .ToListAsync();

        // Actual worked hours per resource (from time entries)
        var workedHoursByResource = timeEntryRows
                            .GroupBy(x => NormalizeResourceCode(x.Resource))
                            .ToDictionary(g => g.Key, g => g.Sum(x => x.Hours));

        // Per resource: earliest login and the operator, labelled with id and name
        var sessionByResource = activeSessions
                          .GroupBy(s => NormalizeResourceCode(s.Resource))
                          .ToDictionary(g => g.Key, g =>
                          {
                              // Sorting with the default string comparer puts a null OperatorId
                              // first, so any operator-less row leaves the label null.
                              var first = g.OrderBy(s => s.OperatorId).First();
                              string? operatorLabel = null;
                              if (first.OperatorId != null)
                              {
                                  var id = first.OperatorId.Trim();
                                  // Produces "(id) Name1 Name2", and TrimEnd drops the trailing
                                  // space when names are missing; unknown ids become "(id)".
                                  operatorLabel = personById.TryGetValue(id, out var person)
                                      ? $"({id}) {person.Name1?.Trim()} {person.Name2?.Trim()}".TrimEnd()
                                      : "(" + id + ")";
                              }
                              // Min skips null login times and is taken across all rows, so it can
                              // belong to a different operator than the label.
                              return (LoggedInSince: g.Min(s => s.LoggedInSince), Operator: operatorLabel);
                          });

        var result = new List<ResourceOperationalDto>();
        foreach (var code in sessionByResource.Keys.Order())
        {
            var session        = sessionByResource[code];
            // Resources without jobs in the window count as zero required hours.
            var requiredHours  = hoursNeededByResource.TryGetValue(code, out var needed) ? needed : 0m;
            // Always 1.5 hours for a 90-minute window.
            var windowHours    = windowMinutes / 60m;
            // Utilization can exceed 100: 2.25 required hours gives 2.25 × 100 / 1.5 = 150.0.
            var utilizationPct = Math.Round(requiredHours * 100m / windowHours, 1);

            // Status depends only on scheduled hours, not on worked hours or login state.
            var status = requiredHours > 0 ? "inUse" : "available";

            var timeMessage = status switch
            {
                "available" => "Available",
                "inUse"     => $"In use, requires {requiredHours:0.#}h in the next {windowMinutes} min",
                _ => string.Empty
            };

            var workedHours = workedHoursByResource.TryGetValue(code, out var hours) ? hours : 0m;
            // Falls back to scheduled hours when no time has been booked, so the value shown may
            // be planned rather than actual.
            var displayHours = workedHours > 0 ? workedHours : requiredHours;

            result.Add(new ResourceOperationalDto
            {
                Code            = code,
                Operator        = session.Operator,
                WorkedHours     = displayHours == 0 ? null : displayHours,
                Status          = status,
                TimeUntilJob    = new TimeUntilJobDto
                                  {
                                      Category          = status,
                                      Message           = timeMessage,
                                      HoursNeeded       = requiredHours,
                                      WindowMinutes     = windowMinutes,
                                      UtilizationPercent = utilizationPct,
                                      LoggedInSince     = session.LoggedInSince?.ToString("HH:mm")
                                  }
            });
        }

        // Empty when no sessions are open.
        return result;
    }
}
