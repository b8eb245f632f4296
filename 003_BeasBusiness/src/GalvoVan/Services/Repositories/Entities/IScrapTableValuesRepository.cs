/*
 * CRUD over scrap table value rows keyed by table code plus a double from value, and a bulk delete
 * of one table's rows.
 */
using BeasBusiness.Models.Item.ScrapTable;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IScrapTableValuesRepository
{
    IQueryable<ScrapTableValueDto> Get();
    Task<ScrapTableValueDto> GetByKeyAsync(string scrapTableCode, double from);
    Task<ScrapTableValueDto> CreateAsync(ScrapTableValueDto dto, string currentUser);
    Task<ScrapTableValueDto> UpdateAsync(string scrapTableCode, double from, ScrapTableValueDto dto, string currentUser);
    Task DeleteAsync(string scrapTableCode, double from);
    /// <summary>
    /// Removes every value row of the given table in one call.
    /// </summary>
    Task DeleteAllByScrapTableCodeAsync(string scrapTableCode);
}
