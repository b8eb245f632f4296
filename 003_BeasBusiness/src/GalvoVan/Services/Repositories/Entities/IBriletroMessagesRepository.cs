using GalvoVan.Models.BriletroEvent;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBriletroMessagesRepository
{
  Task<List<BriletroMessageDto>> GetForUserAsync(string userCode);
  /// <summary>
  /// The bool reports whether the mark took effect for this user.
  /// </summary>
  Task<bool> MarkProcessedAsync(int eventNumber, string userCode,
    CancellationToken cancellationToken = default);
}
