using GalvoVan.Models.PostCalculation.PostCalculationResultLine;

namespace GalvoVan.Services.Repositories.Entities;

public interface IPostCalculationResultLinesRepository
{
    /// <summary>
    /// Read-only query source.
    /// </summary>
    IQueryable<PostCalculationResultLineDto> Get();
}
