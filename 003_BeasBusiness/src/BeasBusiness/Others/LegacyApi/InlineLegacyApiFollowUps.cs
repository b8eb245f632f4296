/*
 * Runs the follow-up steps on the caller's own flow, and the caller awaits all of them. A missing
 * logger becomes NullLogger.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BeasBusiness.Others.LegacyApi;

public sealed class InlineLegacyApiFollowUps : ILegacyApiFollowUps
{
    private readonly ILegacyApiClient client;
    private readonly ILogger logger;

    public InlineLegacyApiFollowUps(ILegacyApiClient client, ILogger logger = null)
    {
        this.client = client;
        this.logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }

    public async Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what)
    {
        // When the budget elapses, the token is cancelled and the sequence stops at its current
        // step.
        using var budgetCts = new CancellationTokenSource(budget);

        await LegacyApiFollowUpSequence.RunAsync(client, endpoints, what, logger, budgetCts.Token);
    }
}
