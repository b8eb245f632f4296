using BeasBusiness.Models.QcBlockageReason;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Sperrungsgründe.
    /// </summary>
    public interface IQcBlockageReasonsRepository
    {
        /// <summary>Liefert den vollständigen Bestand.</summary>
        IQueryable<QcBlockageReasonDto> Get();

        /// <summary>Liefert einen Grund. Bei unbekanntem Schlüssel <see langword="null"/>.</summary>
        Task<QcBlockageReasonDto?> GetByKeyAsync(string code);

        /// <summary>
        /// Legt einen neuen Grund an.
        /// </summary>
        Task<QcBlockageReasonDto> CreateAsync(QcBlockageReasonDto dto, string currentUser);

        /// <summary>Aktualisiert einen Grund; der Code ist Schlüssel.</summary>
        Task<QcBlockageReasonDto?> UpdateAsync(string code, QcBlockageReasonDto dto, string currentUser);

        /// <summary>Löscht die Zeile unter dem gegebenen Code.</summary>
        Task DeleteAsync(string code);
    }
}
