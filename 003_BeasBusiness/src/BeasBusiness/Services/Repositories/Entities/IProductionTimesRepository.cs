using BeasBusiness.Models.ProductionTime;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Time records keyed by an int buchNrId. GetByKeyAsync and UpdateAsync return null when the
    /// record does not exist. Create and update both require the current user, and delete returns
    /// no result.
    /// </summary>
    public interface IProductionTimesRepository
    {
        /// <summary>
        /// Liefert den gesamten Bestand der Zeitinformationen.
        /// </summary>
        IQueryable<ProductionTimeDto> Get();

        /// <summary>
        /// Liefert einen Zeitinformation-Datensatz. Bei unbekanntem Schlüssel wird <c>null</c> zurückgegeben.
        /// </summary>
        Task<ProductionTimeDto?> GetByKeyAsync(int buchNrId);

        /// <summary>
        /// Legt einen neuen Zeitinformation-Datensatz an.
        /// </summary>
        Task<ProductionTimeDto> CreateAsync(ProductionTimeDto dto, string currentUser);

        /// <summary>
        /// Ändert einen Zeitinformation-Datensatz. Bei fehlendem Record <c>null</c>.
        /// </summary>
        Task<ProductionTimeDto?> UpdateAsync(int buchNrId, ProductionTimeDto dto, string currentUser);

        /// <summary>
        /// Löscht einen Zeitinformation-Datensatz.
        /// </summary>
        Task DeleteAsync(int buchNrId);
    }
}
