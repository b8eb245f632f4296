using GalvoVan.Models.BriletroKalender;
namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Repository for the work calendar (<c>X_Kalender</c>) — read-only; rows
/// are BRILETRO-internal and must never be updated via the API.
/// </summary>
public interface IBriletroKalendersRepository
{
    /// <summary>
    /// There are no write members, so the no-update rule holds by the shape of this interface.
    /// </summary>
    IQueryable<BriletroKalenderDto> Get();
}
