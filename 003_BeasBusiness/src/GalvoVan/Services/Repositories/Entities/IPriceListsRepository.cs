using BeasBusiness.Models.Item.PriceList;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository interface for price lists (ODataController-projection).</summary>
public interface IPriceListsRepository
{
    /// <summary>
    /// Read-only query with no write counterpart.
    /// </summary>
    IQueryable<PriceListDto> Get();

    /// <summary>
    /// Returns null for an unknown listNum.
    /// </summary>
    Task<PriceListDto?> GetByKeyAsync(int listNum);
}
