using GalvoVan.Models.PostCalculation.PostCalculationResult;

namespace GalvoVan.Services.Repositories.Entities;

public interface IPostCalculationResultsRepository
{
    /// <summary>
    /// Read-only query source.
    /// </summary>
    IQueryable<PostCalculationResultDto> Get();
}
