/*
 * Journal vouchers keyed by docEntry, read as a queryable set or one at a time, with a per-voucher
 * price history.
 */
using BeasBusiness.Models.BeasJournal;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBeasJournalsRepository
{
  IQueryable<BeasJournalDto> Get();
  Task<BeasJournalDto?> GetByKeyAsync(int docEntry);

  /// <summary>Price history for one journal voucher.</summary>
  Task<BeasJournalPriceHistoryDto> GetPriceHistoryAsync(int docEntry);
}
