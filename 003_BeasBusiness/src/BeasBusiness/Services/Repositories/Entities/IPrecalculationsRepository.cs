using BeasBusiness.Models.Precalculation;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Header-level access to precalculations. GetByKeyAsync returns null for an unknown id, while
/// Update and Delete take the id directly. Only GetDefaultsAsync accepts a CancellationToken. The
/// create and update methods need currentUser as a non-null parameter.
/// </summary>
public interface IPrecalculationsRepository
{
    /// <summary>
    /// Liefert die Vorkalkulationsliste.
    /// </summary>
    IQueryable<PrecalculationDto> Get();

    /// <summary>
    /// Liefert den Kopfdatensatz einer Vorkalkulation. Ist die <paramref name="id"/> unbekannt,
    /// wird null zurückgegeben.
    /// </summary>
    Task<PrecalculationDto?> GetByKeyAsync(int id);

    /// <summary>
    /// Legt einen neuen Kalkulationskopf an.
    /// </summary>
    Task<PrecalculationDto> CreateAsync(PrecalculationDto dto, string currentUser);

    /// <summary>
    /// Aktualisiert einen Kalkulationskopf.
    /// </summary>
    Task<PrecalculationDto> UpdateAsync(int id, PrecalculationDto dto, string currentUser);

    /// <summary>
    /// Löscht eine Kalkulation.
    /// </summary>
    Task DeleteAsync(int id);

    /// <summary>Liefert die Staffelpreise zur gewählten Vorkalkulation.</summary>
    Task<List<PrecalculationScaleStepDto>> GetScalePricesAsync(int id);

    /// <summary>
    /// Liefert die Vorgaben für eine neue Kalkulation zum Artikel.
    /// </summary>
    Task<PrecalculationDefaultsDto> GetDefaultsAsync(string itemCode, CancellationToken ct = default);
}
