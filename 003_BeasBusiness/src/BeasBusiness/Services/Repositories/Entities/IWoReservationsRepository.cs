using System.Threading.Tasks;
using BeasBusiness.Models.Reservation.WoReservation;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Work-order reservations.
    /// </summary>
    public interface IWoReservationsRepository
    {
        /// <summary>
        /// Reserves against an explicit stock location.
        /// </summary>
        Task<Models.Reservation.ReservationDto> CreateAsync(WoReservationRequestDto request, string currentUser);

        /// <summary>
        /// Reserves components for one demand line, a whole position, or a whole work order.
        /// </summary>
        Task<WoPreAssignResultDto> PreAssignAsync(WoPreAssignRequestDto request, string currentUser);

        /// <summary>
        /// Removes one reservation row by its document entry and line number.
        /// </summary>
        Task DeleteAsync(int docEntry, int lineNumber);

        /// <summary>
        /// Deletes the reservation rows for one demand line (WO header +
        /// position + BOM line). Returns how many were removed.
        /// </summary>
        Task<int> DeleteForDemandLineAsync(int workOrderId, int workOrderPositionId, int bomLineId);
    }
}
