using BeasBusiness.Models.BatchCalculation;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only repository for batch-calculation headers (<c>E_KalkHeader</c>).
/// </summary>
public interface IBatchCalculationHeadersRepository
{
    /// <summary>
    /// Only a query is exposed, so headers cannot be written through this interface.
    /// </summary>
    IQueryable<BatchCalculationHeaderDto> Get();
}
