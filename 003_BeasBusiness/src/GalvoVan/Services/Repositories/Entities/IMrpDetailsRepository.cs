using GalvoVan.Models.MrpDetail;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source.
/// </summary>
public interface IMrpDetailsRepository
{
    IQueryable<MrpDetailDto> Get();
}
