/*
 * Loads the planning pool for a horizon given as a number of days.
 */
using BeasBusiness.Models.Views.PlanningPool;

namespace BeasBusiness.Services.Repositories.Views;

public interface IPlanningPoolRepository
{
    Task<PlanningPoolDto> GetPoolAsync(int horizonDays, CancellationToken cancellationToken);
}
