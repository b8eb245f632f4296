using System.Collections.Concurrent;
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations;

/// <summary>
/// Keeps a post-calculation definition from being deleted while a batch run calculates it, and
/// from being run twice at once, per tenant (company) and definition id within this process.
/// The gate is held until the returned handle is disposed; a second entry is refused with
/// <see cref="BusinessRuleException"/> (status 409).
/// </summary>
internal static class PostCalculationRunGate
{
    private static readonly ConcurrentDictionary<(string Tenant, int Id), string> held = new();

    public static IDisposable EnterForRun(string tenant, int calcHeaderId) => Enter(tenant, calcHeaderId, "run");

    public static IDisposable EnterForDelete(string tenant, int calcHeaderId) => Enter(tenant, calcHeaderId, "delete");

    private static IDisposable Enter(string tenant, int calcHeaderId, string purpose)
    {
        var key = (tenant, calcHeaderId);
        if (!held.TryAdd(key, purpose))
            throw new BusinessRuleException("POST_CALC_BUSY", "SYSTEM.MESSAGES.ERRORS.POST_CALC_BUSY",
                $"Post-calculation {calcHeaderId} is being calculated or deleted. Try again when it has finished.")
            {
                Status = 409,
                Params = new Dictionary<string, object?> { ["key"] = calcHeaderId },
                MessageParams = new Dictionary<string, object?> { ["key"] = calcHeaderId }
            };
        return new Release(key);
    }

    private sealed class Release((string, int) key) : IDisposable
    {
        private int disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 0)
                held.TryRemove(key, out _);
        }
    }
}
