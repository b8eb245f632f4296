using BeasBusiness.Models.ProductConfiguration;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Produktkonfigurationen. Read-only.
    /// </summary>
    public interface IProductConfigurationsRepository
    {
        /// <summary>
        /// Liefert den gesamten Bestand der Konfigurationen.
        /// </summary>
        IQueryable<ProductConfigurationDto> Get();
    }
}
