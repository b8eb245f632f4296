/*
 * Declares the cockpit reads: production statuses and KPIs, paged grids of resources, work orders
 * and material requirements, two detail lookups, and the monthly efficiency and weekly throughput
 * series. Every method is asynchronous and takes a cancellation token.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public partial interface ICockpitRepository
{
    Task<ProductionStatusesDto> LoadProductionStatuses(CancellationToken cancellationToken);
    Task<BeasResults<ResourceDto>> LoadResources(CancellationToken cancellationToken, GridQuery gridQuery);
    Task<BeasResults<CockpitWorkOrderDto>> LoadWorkOrders(CancellationToken cancellationToken, GridQuery gridQuery);
    Task<BeasResults<MaterialRequirementsDto>> LoadMaterialRequirements(CancellationToken cancellationToken, GridQuery gridQuery);
    Task<ResourceStatusInfo> LoadResourceStatusInfo(CancellationToken cancellationToken, string statusCode, string resourceId);
    /// <summary>
    /// The four ints are positional and easy to swap: progression, then work order, then position,
    /// then operation.
    /// </summary>
    Task<WOOperationProgressionInfoDto> LoadWOOperationProgressionInfo(CancellationToken cancellationToken, int progressionId, int woId, int positionId, int woOperationId);
    Task<CockpitKpisDto> LoadCockpitKpis(CancellationToken cancellationToken);
    /// <summary>
    /// Unlike most methods here, the period count comes before the cancellation token, and
    /// LoadThroughputWeekly follows the same order.
    /// </summary>
    Task<ProductionEfficiencyMonthlyDto> LoadProductionEfficiencyMonthly(int months, CancellationToken cancellationToken);
    Task<ThroughputWeeklyDto> LoadThroughputWeekly(int weeks, CancellationToken cancellationToken);
}
