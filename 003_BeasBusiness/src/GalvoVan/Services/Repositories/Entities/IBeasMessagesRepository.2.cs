using BeasBusiness.Models.BeasEvent;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Messages are scoped to one user code. Marking one processed also takes that user code, and the
/// returned bool should be checked.
/// </summary>
public interface IBeasMessagesRepository
{
    /// <summary>
    /// Messages (<c>MSG</c>/<c>LOGIN</c> events) addressed to
    /// <paramref name="userCode"/> via <c>eventPara2Text</c>.
    /// </summary>
    Task<List<BeasMessageDto>> GetForUserAsync(string userCode);

    /// <summary>Mark the message Sl_EventNr processed.</summary>
    Task<bool> MarkProcessedAsync(int eventNumber, string userCode, CancellationToken cancellationToken = default);
}
