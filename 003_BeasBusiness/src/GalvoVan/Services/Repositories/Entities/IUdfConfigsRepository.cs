/*
 * Contract for UDF configuration rows keyed by a string code. Its create and update take no
 * current user, and it adds a batch save scoped to one entity name that returns the saved rows.
 */
using BeasBusiness.Models.UdfConfig;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IUdfConfigsRepository {
    IQueryable<UdfConfigDto> Get();
    Task<UdfConfigDto> GetByKeyAsync(string code);
    Task<UdfConfigDto> CreateAsync(UdfConfigDto dto);
    Task<UdfConfigDto> UpdateAsync(string code, UdfConfigDto dto);
    Task DeleteAsync(string code);
    Task<IEnumerable<UdfConfigDto>> BatchSaveAsync(string entityName, IEnumerable<UdfConfigDto> configs);
}
