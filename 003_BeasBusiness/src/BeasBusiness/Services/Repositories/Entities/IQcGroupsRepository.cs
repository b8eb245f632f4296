using BeasBusiness.Models.QcGroup;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat QSC-Gruppe.
    /// </summary>
    public interface IQcGroupsRepository
    {
        /// <summary>Liefert den vollständigen Bestand.</summary>
        IQueryable<QcGroupDto> Get();

        /// <summary>Liefert eine Gruppe. Bei unbekanntem Schlüssel <see langword="null"/>.</summary>
        Task<QcGroupDto?> GetByKeyAsync(string code);

        /// <summary>
        /// Legt eine neue Gruppe an.
        /// </summary>
        Task<QcGroupDto> CreateAsync(QcGroupDto dto, string currentUser);

        /// <summary>
        /// Ändert eine Gruppe; der Schlüssel kann nicht geändert werden.
        /// </summary>
        Task<QcGroupDto?> UpdateAsync(string code, QcGroupDto dto, string currentUser);

        /// <summary>
        /// Löscht eine Gruppe.
        /// </summary>
        Task DeleteAsync(string code);
    }
}
