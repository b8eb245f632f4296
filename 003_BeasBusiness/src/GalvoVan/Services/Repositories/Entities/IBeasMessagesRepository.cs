/*
 * Messages for a user: lists a user's messages and marks one event number as processed for that
 * user.
 */
using BeasBusiness.Models.BeasEvent;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBeasMessagesRepository
{
  Task<List<BeasMessageDto>> GetForUserAsync(string userCode);
  Task<bool> MarkProcessedAsync(int eventNumber, string userCode,
    CancellationToken cancellationToken = default);
}
