/*
 * Lists APS orders for a scenario and builds a Gantt view for the chosen docEntries in that
 * scenario.
 */
using BeasBusiness.Models.Views.Aps;

namespace BeasBusiness.Services.Repositories.Views;

public interface IApsRepository
{
    Task<List<ApsOrderDto>> GetOrdersAsync(string scenarioId, CancellationToken cancellationToken);
    Task<ApsGanttDto> GetGanttAsync(string scenarioId, IReadOnlyCollection<int> docEntries, CancellationToken cancellationToken);
}
