/*
 * GetDefaultsAsync takes a docEntry number, while CalculateAsync takes a whole request DTO. The
 * cancellation tokens on both methods are optional.
 */
using BeasBusiness.Models.ProductCostingAnalysis;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>Vorkalkulations-(AV)-Analysen einer Fertigungsauftrag-Position: Defaults + Berechnung.</summary>
public interface IProductCostingAnalysesRepository
{
    Task<ProductCostingAnalysisDefaultsDto> GetDefaultsAsync(int docEntry, CancellationToken ct = default);
    Task<ProductCostingAnalysisDto> CalculateAsync(ProductCostingAnalysisRequestDto request, CancellationToken ct = default);
}
