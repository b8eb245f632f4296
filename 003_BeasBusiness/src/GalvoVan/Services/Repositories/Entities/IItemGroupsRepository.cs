using BeasBusiness.Models.Item.ItemGroup;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for item groups (<c>S_ArtikelGruppen</c>).
/// </summary>
public interface IItemGroupsRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<ItemGroupDto> Get();
}
