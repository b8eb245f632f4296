using BeasBusiness.Models.InventoryTransaction;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Books one bin move.
/// </summary>
public interface IBeasBinBookingRepository
{
  /// <summary>
  /// One request books one move; the outcome comes back in the result.
  /// </summary>
  Task<BeasBinBookingResult> BookAsync(BeasBinBookingRequest request);
}
