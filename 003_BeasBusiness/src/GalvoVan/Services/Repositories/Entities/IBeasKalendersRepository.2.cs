using BeasBusiness.Models.BeasKalender;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for the work calendar (<c>X_Kalender</c>) — read-only; rows
/// are BEAS-internal and must never be updated via the API.
/// </summary>
public interface IBeasKalendersRepository
{
    /// <summary>
    /// There are no write members, so the no-update rule holds by the shape of this interface.
    /// </summary>
    IQueryable<BeasKalenderDto> Get();
}
