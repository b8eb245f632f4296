using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Reservation.WoReservation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Reservations for work order demand.
/// </summary>
public interface IWoReservationsRepository {
    Task<ReservationDto> CreateAsync(WoReservationRequestDto request, string currentUser);
    /// <summary>
    /// Runs the Collective Assignment procedure on the supplied position, persists the
    /// (partial) assignment rows and computes a shortage summary.
    /// </summary>
    Task<WoPreAssignResultDto> PreAssignAsync(WoPreAssignRequestDto request, string currentUser);
    /// <summary>
    /// Removes the reservations of one work order position.
    /// </summary>
    Task DeleteAsync(int docEntry, int lineNumber);
    /// <summary>
    /// Returns how many reservations were removed for the demand line; zero means none matched.
    /// </summary>
    Task<int> DeleteForDemandLineAsync(int workOrderId, int workOrderPositionId, int bomLineId);
}
