using BeasBusiness.Models.Item.ItemPriceList;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for item price lists (<c>A_Preislisten</c>). Read-only.
/// </summary>
public interface IItemPriceListsRepository
{
    /// <summary>
    /// Query only, matching the read-only note above.
    /// </summary>
    IQueryable<ItemPriceListDto> Get();
}
