using GalvoVan.Models.MrpResult;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source.
/// </summary>
public interface IMrpResultsRepository
{
    IQueryable<MrpResultDto> Get();
}
