/*
 * Declares code-keyed create, read, update and delete for production types as ProductionTypeDto;
 * create and update also receive the acting user's name.
 */
using BeasBusiness.Models.ProductionType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IProductionTypesRepository
{
    IQueryable<ProductionTypeDto> Get();
    Task<ProductionTypeDto> GetByKeyAsync(string code);
    Task<ProductionTypeDto> CreateAsync(ProductionTypeDto dto, string currentUser);
    Task<ProductionTypeDto> UpdateAsync(string code, ProductionTypeDto dto, string currentUser);
    Task DeleteAsync(string code);
}
