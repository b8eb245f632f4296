/*
 * CRUD contract for scrap table headers keyed by code; their value rows go through
 * IScrapTableValuesRepository instead.
 */
using BeasBusiness.Models.Item.ScrapTable;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IScrapTablesRepository
{
    IQueryable<ScrapTableDto> Get();
    Task<ScrapTableDto?> GetByKeyAsync(string code);
    Task<ScrapTableDto> CreateAsync(ScrapTableDto dto, string currentUser);
    Task<ScrapTableDto> UpdateAsync(string code, ScrapTableDto dto, string currentUser);
    Task DeleteAsync(string code);
}
