using GalvoVan.Models.PostCalculation.PostCalculationRun;

namespace GalvoVan.Services.Repositories.Entities;

public interface IPostCalculationRunsRepository
{
    /// <summary>
    /// Read-only query source.
    /// </summary>
    IQueryable<PostCalculationRunDto> Get();
}
