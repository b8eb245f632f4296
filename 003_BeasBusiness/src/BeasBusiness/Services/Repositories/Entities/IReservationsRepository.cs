using BeasBusiness.Models.Reservation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Reservations are read-only here; rows are addressed by document entry plus line number.
/// </summary>
public interface IReservationsRepository
{
    IQueryable<ReservationDto> Get();
    /// <summary>
    /// Both parts of the key are required; a document entry alone does not identify a row.
    /// </summary>
    Task<ReservationDto?> GetByKeyAsync(int docEntry, int lineNumber);

    /// <summary>
    /// Unreserved stock quantities per batch/serial bin in the warehouse for an item.
    /// Free = warehouse stock minus confirmed reservations from other documents.
    /// <paramref name="ownReservationsOf"/>: own entities whose locked reservations should NOT count as
    /// reserved (SAP counteractive reservation via IDs) — their planned quantity is made available.
    /// </summary>
    Task<IReadOnlyList<UnreservedStockDto>> GetUnreservedStockAsync(string itemCode, string warehouseCode, WorkOrderReservationOwner? ownReservationsOf = null, CancellationToken ct = default);
}
