using GalvoVan.Models.MrpOrder;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source.
/// </summary>
public interface IMrpOrdersRepository
{
    IQueryable<MrpOrderDto> Get();
}
