using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// The ordered steps run after a document is already safe in the database.
///
/// A failing step is only logged and must not roll anything back: the save stands. A step that cannot be
/// called at all stops the remaining steps.
/// </summary>
internal static partial class LegacyApiFollowUpSequence
{
    internal static async Task RunAsync(
        ILegacyApiClient client,
        IReadOnlyList<string> endpoints,
        string what,
        ILogger logger,
        CancellationToken ct)
    {
        // Steps run strictly in order. An error answer only logs and moves on, while a call that
        // throws stops the steps that follow.
        foreach (var endpoint in endpoints)
        {
            if (!await TryAsync(client, endpoint, what, logger, ct))
            {
                return;
            }
        }
    }

    private static async Task<bool> TryAsync(
        ILegacyApiClient client,
        string endpoint,
        string what,
        ILogger logger,
        CancellationToken ct)
    {
        try
        {
            // Cancellation when the budget runs out also lands in the catch and stops the
            // sequence.
            var response = await client.GetAsync(endpoint, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "{What} {Endpoint} answered {Status}. The save stands; this step did not run. Body={Body}",
                    what, endpoint, (int)response.StatusCode, body);
            }
            else if (LegacyFunctionResponse.IsFailure(body))
            {
                logger.LogWarning("{What} {Endpoint} reported failure. The save stands; this step did not run.", what, endpoint);
            }

            // True means the endpoint was reached, even if it reported failure, so the next step
            // still runs.
            return true;
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "{What} {Endpoint} could not be called. The save stands; this step did not run.", what, endpoint);
            return false;
        }
    }
}
