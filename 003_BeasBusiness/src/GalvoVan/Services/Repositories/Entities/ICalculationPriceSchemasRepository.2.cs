using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for calculation price schemas (<c>E_KalkPreisSchema</c>).
/// </summary>
public interface ICalculationPriceSchemasRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<CalculationPriceSchemaDto> Get();
}
