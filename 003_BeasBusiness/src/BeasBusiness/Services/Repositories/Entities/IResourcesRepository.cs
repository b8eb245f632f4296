using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Resources; besides CRUD it offers capacity recalculation, detail lists and batch cost updates.
/// </summary>
public interface IResourcesRepository
{
    IQueryable<ResourceDto> Get();
    Task<ResourceDto?> GetByKeyAsync(string code);
    Task<ResourceDto> CreateAsync(ResourceDto dto, string currentUser);
    Task<ResourceDto> UpdateAsync(string code, ResourceDto dto, string currentUser);
    Task DeleteAsync(string code);
    /// <summary>
    /// Recalculates capacity of one resource starting at the given date; earlier dates are passed
    /// as the start only.
    /// </summary>
    Task RecalcCapacityAsync(string code, DateTime fromDate, string currentUser);
    /// <summary>
    /// Same recalculation for several codes with a shared start date; an empty list has nothing to
    /// process.
    /// </summary>
    Task RecalcCapacityBulkAsync(IReadOnlyList<string> codes, DateTime fromDate, string currentUser);

    // Detail queries (OEQP / the material cost UDO's matrix / OHEM / SESSIONS)
    Task<List<ResourceDispatchDto>> GetDispatchesAsync(string code);
    /// <summary>
    /// Usage entries of one resource, returned as a list rather than a composable query.
    /// </summary>
    Task<List<ResourceUsageEntryDto>> GetUsageAsync(string code);
    /// <summary>
    /// Change log entries recorded for the resource code.
    /// </summary>
    Task<List<ChangeLogEntryDto>> GetChangeLogAsync(string code);

    // Search lists
    Task<List<ResourceStatusDto>> GetStatusesAsync();

    // Views
    Task<ResourceCostSetupDto?> GetCostSetupAsync();
    /// <summary>
    /// Scheduling rows for all resources; takes no filter.
    /// </summary>
    Task<List<ResourceSchedulingDto>> GetSchedulingAsync();

    /// <summary>
    /// Work center rows for the Resources/Machines capacity view: resource
    /// properties joined with the work center itself (ORSC, resource type
    /// 291 = work center) and its department (OPIID) — mirrors the SAP B1
    /// query behind <c>Kapazitaeten.srf</c>. Includes the strings needed to
    /// parse the day pattern (shift code per day: ORSC.Shift + Mon-Sun / 8).
    /// </summary>
    Task<List<ResourceOperationalDto>> GetOperationalAsync();

    /// <summary>Scheduling spread (@PeriodicTime): max(MRP range, dispatch horizon) in days.</summary>
    Task<int> GetSchedulingPeriodDaysAsync();

    /// <summary>
    /// Batch-recalculates the cost-element rate (field 8) of the resources:
    /// <c>CST1..CST3</c> → <c>mode</c> 1..3, <c>CST4</c> → the instance's
    /// base currency rate. Returns the number of affected resources.
    /// </summary>
    Task<int> UpdateCostElementsAsync(string code, string mode, string currentUser);
}
