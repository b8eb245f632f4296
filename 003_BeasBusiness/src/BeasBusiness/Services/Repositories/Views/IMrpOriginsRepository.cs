/*
 * Loads the origin tree for one line id within a scenario.
 */
using BeasBusiness.Models.Views.MrpOrigin;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMrpOriginsRepository
{
    Task<MrpOriginTreeDto> GetAsync(int scenarioId, int lineId, CancellationToken cancellationToken);
}
