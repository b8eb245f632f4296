using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Read models for the production cockpit. Grid loaders take a GridQuery and return paged results.
/// </summary>
public interface ICockpitRepository
{
	/// <summary>
	/// Loads the lookup of production statuses.
	/// </summary>
	Task<ProductionStatusesDto> LoadProductionStatuses(CancellationToken cancellationToken);
	/// <summary>
	/// The cancellation token comes first here, unlike most repositories.
	/// </summary>
	Task<BeasResults<ResourceDto>> LoadResources(CancellationToken cancellationToken, GridQuery gridQuery);
	Task<BeasResults<CockpitWorkOrderDto>> LoadWorkOrders(CancellationToken cancellationToken, GridQuery gridQuery);
	Task<BeasResults<MaterialRequirementsDto>> LoadMaterialRequirements(CancellationToken cancellationToken,GridQuery gridQuery);
	Task<ResourceStatusInfo> LoadResourceStatusInfo(CancellationToken cancellationToken, string statusCode, string resourceId);
	/// <summary>
	/// Every ID is needed to pinpoint one operation's progression.
	/// </summary>
	Task<WOOperationProgressionInfoDto> LoadWOOperationProgressionInfo(CancellationToken cancellationToken, int progressionId, int woId, int positionId, int woOperationId);

	/// <summary>Dashboard tiles: open-WO age histogram,
	/// planned-vs-actual slip averages, 30-day throughput per resource. Read-side control tiles only —
	/// the learning loop's health itself is measured by the optimization program's previous-run context;
	/// these tiles do not duplicate that signal.</summary>
	Task<CockpitKpisDto> LoadCockpitKpis(CancellationToken cancellationToken);

	/// <summary>Per-month productive-hours factor over the last <paramref name="months"/> calendar
	/// months: for each Stationary/Mobile
	/// capacity resource, SUM(booked times) / SUM(elapsed windows), optionally filtered to one
	/// resource. Read-side analysis — the resource cards apply the factor for display only; the
	/// factor persists only when a user clicks apply (a separate control_study.rconfigurationresource
	/// stored procedure, never part of this read).</summary>
	Task<ProductionEfficiencyMonthlyDto> LoadProductionEfficiencyMonthly(int months, CancellationToken cancellationToken);

	/// <summary>Completed operations (OperationStatus 4 or 5) per ISO week over the last
	/// <paramref name="weeks"/> weeks, per resource — dashboard signal (2), Improvement 3.</summary>
	Task<ThroughputWeeklyDto> LoadThroughputWeekly(int weeks, CancellationToken cancellationToken);
}
