using GalvoVan.Models.ItemAlternative;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Repository for item alternatives (<c>S_ErsatzXUKopf</c>).
/// </summary>
public interface IItemAlternativesRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<ItemAlternativeDto> Get();
}
