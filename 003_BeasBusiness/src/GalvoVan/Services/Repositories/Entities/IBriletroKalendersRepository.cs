using GalvoVan.Models.BriletroKalender;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBriletroKalendersRepository
{
  /// <summary>
  /// Query only; there are no calendar writes through this repository.
  /// </summary>
  IQueryable<BriletroKalenderDto> Get();
}
