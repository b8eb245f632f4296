/*
 * Immutable record of three counts returned after refreshing assembly quantities.
 */
namespace BeasBusiness.Others.WorkOrders;

public sealed record AssemblyQuantityRefreshResult(
    int SubAssembliesUpdated,
    int TotalsUpdated,
    int ReservationsRemoved);
