/*
 * Builds one APS dashboard for a string scenarioId, with an optional int MRP scenario.
 */
using BeasBusiness.Models.Views.Aps;

namespace BeasBusiness.Services.Repositories.Views;

public interface IApsDashboardRepository
{
    Task<ApsDashboardDto> GetDashboardAsync(string scenarioId, int? mrpScenarioId, CancellationToken cancellationToken);
}
