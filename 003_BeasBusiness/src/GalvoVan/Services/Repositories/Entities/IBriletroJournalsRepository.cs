using GalvoVan.Models.BriletroJournal;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBriletroJournalsRepository
{
  IQueryable<BriletroJournalDto> Get();
  /// <summary>
  /// Null when no journal has this docEntry.
  /// </summary>
  Task<BriletroJournalDto?> GetByKeyAsync(int docEntry);

  /// <summary>Price history for one journal voucher.</summary>
  Task<BriletroJournalPriceHistoryDto> GetPriceHistoryAsync(int docEntry);
}
