/*
 * CRUD contract for the value rows of scrap tables, each row keyed by its table code plus a
 * numeric from value.
 */
using BeasBusiness.Models.Item.ScrapTable;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IScrapTableValuesRepository
{
    IQueryable<ScrapTableValueDto> Get();
    Task<ScrapTableValueDto?> GetByKeyAsync(string scrapTableCode, double from);
    Task<ScrapTableValueDto> CreateAsync(ScrapTableValueDto dto, string currentUser);
    Task<ScrapTableValueDto> UpdateAsync(string scrapTableCode, double from, ScrapTableValueDto dto, string currentUser);
    Task DeleteAsync(string scrapTableCode, double from);
    /// <summary>
    /// Removes every value row belonging to the given scrap table code in one call.
    /// </summary>
    Task DeleteAllByScrapTableCodeAsync(string scrapTableCode);
}
