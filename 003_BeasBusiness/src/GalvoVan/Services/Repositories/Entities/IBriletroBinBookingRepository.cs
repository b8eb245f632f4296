using GalvoVan.Models.InventoryTransaction;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Books one bin move.
/// </summary>
public interface IBriletroBinBookingRepository
{
  /// <summary>
  /// One request books one move; the outcome comes back in the result.
  /// </summary>
  Task<BriletroBinBookingResult> BookAsync(BriletroBinBookingRequest request);
}
