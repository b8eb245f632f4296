using BeasBusiness.Models.CalculationSchema;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICalculationSchemasRepository
{
  IQueryable<CalculationSchemaDto> Get();
  /// <summary>
  /// Schemas are keyed by code; null when no schema has it.
  /// </summary>
  Task<CalculationSchemaDto?> GetByKeyAsync(string code);

  Task<CalculationSchemaDto> CreateAsync(CalculationSchemaDto dto, string currentUser);
  /// <summary>
  /// Null when the code does not exist. DuplicateAsync is the way to copy a schema under a new
  /// code.
  /// </summary>
  Task<CalculationSchemaDto?> UpdateAsync(string code, CalculationSchemaDto dto, string currentUser);
  Task DeleteAsync(string code);

  /// <summary>
  /// Where <paramref name="code"/> is in use.
  /// </summary>
  Task<CalculationSchemaUsageDto> GetUsageAsync(string code);

  /// <summary>
  /// Copies a schema under a new code.
  /// </summary>
  Task<CalculationSchemaDto> DuplicateAsync(string sourceCode, CalculationSchemaDuplicateDto dto, string currentUser);

  /// <summary>
  /// Restores the standard schema.
  /// </summary>
  Task<CalculationSchemaDto> RestoreStandardAsync(string currentUser);
}
