/*
 * Declares create, read, update and delete operations for calculation schemas, each addressed by a
 * string code.
 */
using BeasBusiness.Models.CalculationSchema;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for calculation schemas (<c>S_Kalkschemata</c>).
/// </summary>
public interface ICalculationSchemasRepository
{
    IQueryable<CalculationSchemaDto> Get();
    /// <summary>
    /// Yields null instead of a DTO when no schema carries that code.
    /// </summary>
    Task<CalculationSchemaDto?> GetByKeyAsync(string code);
    Task<CalculationSchemaDto> CreateAsync(CalculationSchemaDto dto, string currentUser);
    Task<CalculationSchemaDto> UpdateAsync(string code, CalculationSchemaDto dto, string currentUser);
    Task DeleteAsync(string code);
}
