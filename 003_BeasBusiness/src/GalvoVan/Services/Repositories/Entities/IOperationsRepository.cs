/*
 * Declares create, read, update and delete access to operations keyed by a string code.
 * GetByKeyAsync may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.Operation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOperationsRepository
{
    IQueryable<OperationDto> Get();
    Task<OperationDto?> GetByKeyAsync(string code);
    Task<OperationDto> CreateAsync(OperationDto dto, string currentUser);
    Task<OperationDto> UpdateAsync(string code, OperationDto dto, string currentUser);
    Task DeleteAsync(string code);
}
