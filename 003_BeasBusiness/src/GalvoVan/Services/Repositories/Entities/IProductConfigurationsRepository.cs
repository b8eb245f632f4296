using GalvoVan.Models.ProductConfiguration;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only interface.
/// </summary>
public interface IProductConfigurationsRepository
{
    /// <summary>
    /// Unfiltered, composable query with no write counterpart.
    /// </summary>
    IQueryable<ProductConfigurationDto> Get();
}
