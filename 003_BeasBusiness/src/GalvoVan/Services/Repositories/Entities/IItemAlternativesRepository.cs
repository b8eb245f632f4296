using BeasBusiness.Models.ItemAlternative;

namespace BeasBusiness.Services.Repositories.Entities;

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
