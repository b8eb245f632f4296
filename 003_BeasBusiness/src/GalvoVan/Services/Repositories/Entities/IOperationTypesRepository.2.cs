/*
 * Declares a queryable read, a lookup by string code, and create, update and delete for operation
 * types.
 */
using BeasBusiness.Models.Item.OperationType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOperationTypesRepository
{
    IQueryable<OperationTypeDto> Get();

    Task<OperationTypeDto?> GetByKeyAsync(string code);

    Task<OperationTypeDto> CreateAsync(OperationTypeDto dto, string currentUser);

    /// <summary>
    /// Update may return null, because its result type is nullable.
    /// </summary>
    Task<OperationTypeDto?> UpdateAsync(string code, OperationTypeDto dto, string currentUser);

    Task DeleteAsync(string code);
}
