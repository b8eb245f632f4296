using BeasBusiness.Models.ProductionType;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Produktionsarten.
    /// </summary>
    public interface IProductionTypesRepository
    {
        /// <summary>
        /// Liefert den gesamten Bestand der Produktionsarten.
        /// </summary>
        IQueryable<ProductionTypeDto> Get();

        /// <summary>
        /// Liefert eine Produktionsart nach ihrem Code. Bei fehlendem Record <see langword="null"/>.
        /// </summary>
        Task<ProductionTypeDto?> GetByKeyAsync(string code);

        /// <summary>
        /// Legt eine neue Produktionsart an.
        /// </summary>
        Task<ProductionTypeDto> CreateAsync(ProductionTypeDto dto, string currentUser);

        /// <summary>
        /// Ändert eine bestehende Produktionsart. Bei fehlendem Datensatz <see langword="null"/>.
        /// </summary>
        Task<ProductionTypeDto?> UpdateAsync(string code, ProductionTypeDto dto, string currentUser);

        /// <summary>
        /// Löscht eine Produktionsart.
        /// </summary>
        Task DeleteAsync(string code);
    }
}
