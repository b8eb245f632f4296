/*
 * Declares part of the cockpit contract that CockpitService implements: material requirement
 * paging, work-order counts, and several period-based KPIs.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views
{
    public partial interface ICockpitRepository
    {
        /// <summary>
        /// resourceId is required; the date and plant filters are optional.
        /// </summary>
        Task<List<ItemsInManufacturingWithWaitingTimesResponse>> GetItemsInManufacturingWithWaitingTimes(string resourceId, DateTime? recordsFrom = null, int? plantId = null);
        Task<List<MaterialRequirementsDto>> GetMaterialRequirements(int docEntry, GridQuery gridQuery);
        Task<WorkOrdersCountDto> GetWorkOrdersCount();
        Task<List<DurationUsageCategoryDto>> GetDurationUsageByCategory(DateTime periodStart, DateTime periodEnd);
        Task<CustomerOrderFulfillmentKpiDto> GetCustomerOrderFulfillmentKpi(DateTime? periodStart, DateTime? periodEnd);
        Task<CustomerOrderFulfillmentKpiDto> GetMyCustomerOrderFulfillmentKpi(int idUser, DateTime? periodStart, DateTime? periodEnd);
        /// <summary>
        /// months sets how many months the monthly efficiency result covers.
        /// </summary>
        Task<ProductionEfficiencyMonthlyDto> GetProductionEfficiencyMonthly(int months, CancellationToken cancellationToken = default);
        /// <summary>
        /// Both completion KPIs return the same three-period shape: the last 7 days, the last 30
        /// days and the year to date.
        /// </summary>
        Task<KpiPeriodValues> GetWorkOrderCompletionKpi(CancellationToken cancellationToken = default);
        Task<KpiPeriodValues> GetWorkOrderCompletionPercentKpi(CancellationToken cancellationToken = default);
    }
}
