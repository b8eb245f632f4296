using GalvoVan.Models.PostCalculation.PostCalculationBatch;

namespace GalvoVan.Services.Repositories.Entities;

public interface IPostCalculationBatchesRepository
{
    /// <summary>
    /// Runs the calculation for one header id.
    /// </summary>
    Task<PostCalculationBatchDto> CalculateAsync(int calcHeaderId, string user, CancellationToken ct = default);
}
