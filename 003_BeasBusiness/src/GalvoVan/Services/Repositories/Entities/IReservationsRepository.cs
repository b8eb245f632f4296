/*
 * Read-only reservations: a composable query and a lookup by document entry plus line number.
 */
using BeasBusiness.Models.Reservation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IReservationsRepository
{
    IQueryable<ReservationDto> Get();
    Task<ReservationDto> GetByKeyAsync(int docEntry, int lineNumber);
}
