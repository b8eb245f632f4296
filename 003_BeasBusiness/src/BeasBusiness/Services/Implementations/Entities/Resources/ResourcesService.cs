/*
 * Builds read-only EF Core queries for one resource's dispatch view, and serves its change log,
 * status list and cost setup. The three internal builders return queries that have not run yet.
 * They share the (DocEntry, LineNumber, OperationSequence) key, so a caller can combine their
 * results. The public methods run their queries asynchronously. Every query here uses
 * AsNoTracking, so no returned entity is change-tracked.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    /// <summary>
    /// Keeps only downtimes whose StatusId is 1 and whose type is "resource". Each one becomes a
    /// dispatch row with DocEntry, LineNumber and TimeHours set to 0. ReasonId is trimmed into
    /// SalesOrder, and a null stays null.
    /// </summary>
    internal IQueryable<ResourceDispatchDto> BuildPlannedInterruptionDispatchQuery(string code) =>
        beasContext.ResourceDowntimes.AsNoTracking()
            .Where(d => d.ResourceCode == code && d.ResourceType == "resource" && d.StatusId == 1)
            .Select(d => new ResourceDispatchDto
            {
                DocEntry = 0,
                LineNumber = 0,
                OperationSequence = null,
                OperationSequenceInternal = d.InternalNumber,
                Resource = d.ResourceCode,
                Description = d.ReasonInfo,
                SalesOrder = d.ReasonId == null ? null : d.ReasonId.Trim(),
                TimeHours = 0m,
                TotalStartDate = d.DateFrom,
                StartDate = d.DateFrom,
                EndDate = d.DateTo,
                TotalEndDate = d.DateTo
            });

/// <summary>
/// The Where clause drops rows with a null document, position or operation id, which is why the
/// null-forgiving unwraps in the group key hold. A null TimeMinutes counts as 0, so rows of 30,
/// null and 15 under one key give 45 minutes.
/// </summary>
internal IQueryable<ResourceDispatchLoad> BuildDispatchLoadQuery(string code) =>
        beasContext.ResourceAllocations.AsNoTracking()
            .Where(re => re.Resource == code
                && re.Type == ""
                && re.ResourceType == "A"
                && re.DocumentId != null
                && re.DocumentPositionId != null
                && re.PositionId != null)
            .GroupBy(re => new { D = re.DocumentId!.Value, L = re.DocumentPositionId!.Value, P = re.PositionId!.Value })
            .Select(g => new ResourceDispatchLoad
            {
                DocEntry = g.Key.D,
                LineNumber = g.Key.L,
                OperationSequence = g.Key.P,
                Minutes = g.Sum(re => re.TimeMinutes ?? 0)
            });

/// <summary>
/// Contains becomes an IN filter, so an empty docEntries list returns no rows. A null MengeGut adds
/// 0 to the good quantity for its key.
/// </summary>
internal IQueryable<ResourceDispatchReported> BuildReportedQuantityQuery(List<int> docEntries) =>
        beasContext.ProductionTimes.AsNoTracking()
            .Where(t => docEntries.Contains(t.BelnrId))
            .GroupBy(t => new { t.BelnrId, t.BelposId, t.PosId })
            .Select(g => new ResourceDispatchReported
            {
                DocEntry = g.Key.BelnrId,
                LineNumber = g.Key.BelposId,
                OperationSequence = g.Key.PosId,
                Quantity = g.Sum(t => t.MengeGut ?? 0m)
            });

    public async Task<List<ChangeLogEntryDto>> GetChangeLogAsync(string code)
    {
        // Orders entries newest first by ChangedAt.
        var result = BuildChangeLogResources(code)
            .OrderByDescending(x => x.ChangedAt);

        return await result.ToListAsync();
    }

public async Task<List<ResourceStatusDto>> GetStatusesAsync()
    {
        var query = BuildStatusesQuery();
        return await query.ToListAsync();
    }

    public async Task<ResourceCostSetupDto> GetCostSetupAsync()
    {
        // Reads the global setting (blank User) named arbplatz_kstje, trimming both columns before
        // comparing. If no row matches, the value is null.
        var rawKsTje = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(x => x.User.Trim() == "" && x.VariableId.Trim() == "arbplatz_kstje")
            .Select(x => x.Value)
            .FirstOrDefaultAsync();

        // True only when the trimmed value parses as the integer 60. For example, " 60 " gives
        // true, while "3600", a non-numeric value, blank or null all give false.
        var costRateEurPerH = !string.IsNullOrWhiteSpace(rawKsTje)
                              && int.TryParse(rawKsTje.Trim(), global::System.Globalization.NumberStyles.Integer,
                                  global::System.Globalization.CultureInfo.InvariantCulture, out var kstje)
                              && kstje == 60;

        return new ResourceCostSetupDto
        {
            CostRatePerHour = costRateEurPerH
        };
    }
}
