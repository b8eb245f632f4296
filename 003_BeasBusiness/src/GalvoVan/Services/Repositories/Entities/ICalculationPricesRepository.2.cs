using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for item calculation prices (<c>E_Preise</c>).
/// </summary>
public interface ICalculationPricesRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<CalculationPriceDto> Get();
}
