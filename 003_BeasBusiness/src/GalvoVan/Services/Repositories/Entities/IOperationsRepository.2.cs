using BeasBusiness.Models.Operation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for operations.
/// Business logic only depends on this interface; HANA specifics live in the concrete repository.
/// </summary>
public interface IOperationsRepository
{
    /// <summary>
    /// Unfiltered query over operations, which callers can compose with OData options.
    /// </summary>
    IQueryable<OperationDto> Get();

    /// <summary>
    /// Returns null for an unknown code.
    /// </summary>
    Task<OperationDto?> GetByKeyAsync(string code);

    /// <summary>
    /// Takes the acting user for the audit fields; delete does not record a user.
    /// </summary>
    Task<OperationDto> CreateAsync(OperationDto dto, string currentUser);

    /// <summary>
    /// Returns null when the code does not exist.
    /// </summary>
    Task<OperationDto?> UpdateAsync(string code, OperationDto dto, string currentUser);

    /// <summary>
    /// Delete by code alone.
    /// </summary>
    Task DeleteAsync(string code);
}
