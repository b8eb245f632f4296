/*
 * Looks up alternatives for one BOM line of an item within a scenario. The results come back as a
 * read-only list.
 */
using BeasBusiness.Models.Views.MrpAlternative;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMrpAlternativesRepository
{
    Task<IReadOnlyList<MrpAlternativeDto>> GetAsync(
        int scenarioId,
        string itemCode,
        MrpAlternativeBomLine bomLine,
        CancellationToken cancellationToken);
}
