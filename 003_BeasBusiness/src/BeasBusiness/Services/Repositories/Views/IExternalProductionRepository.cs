/*
 * Declares two calls: one loads external production data for a request, and one places an external
 * production order for a single work order operation. Both cancellation tokens are optional. The
 * operation is identified by work order, position and operation ids, in that order.
 */
using BeasBusiness.Models.ExternalProduction;

namespace BeasBusiness.Services.Repositories.Views;

public interface IExternalProductionRepository
{
    Task<ExternalProductionResult> LoadExternalProductionAsync(
        ExternalProductionRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fremdfertigungsauftrag bestellen
    /// </summary>
    Task<ExternalProductionOrderResultDto> OrderAsync(
        int workOrderId,
        int workOrderPositionId,
        int operationId,
        ExternalProductionOrderRequest request,
        CancellationToken cancellationToken = default);
}
