/*
 * Gives a caller an HttpClient plus callbacks to release or flag the instance behind it. Disposing
 * calls the release callback once. MarkUnhealthy does nothing when no callback was given.
 */
using System.Net.Http;

namespace BeasBusiness.Others.LegacyApi;

public class LegacyApiLease : IAsyncDisposable
{
    private readonly Action releaseAction;
    private readonly Action markUnhealthyAction;
    private bool disposed;

    public HttpClient HttpClient { get; }

    internal LegacyApiLease(HttpClient httpClient, Action releaseAction, Action markUnhealthyAction = null)
    {
        HttpClient = httpClient;
        this.releaseAction = releaseAction;
        this.markUnhealthyAction = markUnhealthyAction;
    }

    public void MarkUnhealthy()
    {
        markUnhealthyAction?.Invoke();
    }

    public ValueTask DisposeAsync()
    {
        // The flag makes repeated DisposeAsync calls release only once.
        if (!disposed)
        {
            disposed = true;
            releaseAction();
        }

        return ValueTask.CompletedTask;
    }
}
