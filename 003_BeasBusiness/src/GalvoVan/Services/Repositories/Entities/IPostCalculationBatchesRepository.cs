/*
 * Runs a calculation for one calcHeaderId on behalf of a user and returns a batch DTO;
 * cancellation is optional.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationBatch;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPostCalculationBatchesRepository
{
    Task<PostCalculationBatchDto> CalculateAsync(int calcHeaderId, string user, CancellationToken ct = default);
}
