/*
 * Declares create, read, update and delete access to operation types keyed by a string code. The
 * keyed read may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.Item.OperationType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOperationTypesRepository
{
    IQueryable<OperationTypeDto> Get();
    Task<OperationTypeDto?> GetByKeyAsync(string code);
    Task<OperationTypeDto> CreateAsync(OperationTypeDto dto, string currentUser);
    Task<OperationTypeDto> UpdateAsync(string code, OperationTypeDto dto, string currentUser);
    Task DeleteAsync(string code);
}
