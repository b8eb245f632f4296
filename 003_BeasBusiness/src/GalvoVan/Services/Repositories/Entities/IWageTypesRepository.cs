using BeasBusiness.Models.WageType;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for wage types keyed by the wage type string. Create and update record the current
/// user, while delete takes only the key.
/// </summary>
public interface IWageTypesRepository {
    IQueryable<WageTypeDto> Get();
    Task<WageTypeDto> GetByKeyAsync(string wageType);
    Task<WageTypeDto> CreateAsync(WageTypeDto dto, string currentUser);
    Task<WageTypeDto> UpdateAsync(string wageType, WageTypeDto dto, string currentUser);
    Task DeleteAsync(string wageType);
}
