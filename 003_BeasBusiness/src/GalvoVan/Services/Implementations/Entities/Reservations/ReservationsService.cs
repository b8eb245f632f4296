/*
 * Sets up the reservations service by taking a BeasDbContext through its constructor and defining
 * private string constants for flag, reservation-type, base-type, lock-level and bin-type codes.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Reservations;

public partial class ReservationsService : IReservationsRepository
{
    private const string RemoveLockedFlag = "J";
    private const string ReservationTypeStock = "S";
    private const string ReservationTypeInflow = "P";
    private const string WorkOrderBaseType = "wo";
    private const string SalesOrderBaseType = "17";
    private const string DetailLockLevel = "D";
    private const string YesFlag = "Y";
    private const string NoBeasBinType = "0";

    /// <summary>
    /// Set once in the constructor and readonly, so each instance keeps the same context for its
    /// lifetime.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public ReservationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
