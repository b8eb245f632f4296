using BeasBusiness.Models.ItemPrice;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for item prices (<c>A_ArtPreise</c>).
/// </summary>
public interface IItemPricesRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<ItemPriceDto> Get();
}
