/*
 * Starts the follow-up calls in the background so the caller does not wait for them. RunAsync
 * reads the company from the current request's CompanyDB claim and returns a completed task at
 * once. The work runs on the thread pool in its own DI scope, with that company set as the tenant
 * override. The budget timer bounds the whole run, including creating the scope. If no company is
 * found, or anything throws, a warning is logged and nothing is rethrown.
 */
using BeasBusiness.Others.Tenant;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.LegacyApi;

public sealed class BackgroundLegacyApiFollowUps : ILegacyApiFollowUps
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor;
    private readonly ILogger<BackgroundLegacyApiFollowUps> logger;

    public BackgroundLegacyApiFollowUps(IServiceScopeFactory scopeFactory, Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, ILogger<BackgroundLegacyApiFollowUps> logger)
    {
        this.scopeFactory = scopeFactory;
        this.httpContextAccessor = httpContextAccessor;
        this.logger = logger;
    }

    public Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what)
    {
        // Read now, while the request is still live. The detached task may run after the request's
        // HttpContext is gone.
        var companyDB = httpContextAccessor.HttpContext?.User.FindFirst("CompanyDB")?.Value;

        if (string.IsNullOrEmpty(companyDB))
        {
            logger.LogWarning("{What} was not started: the current request carries no company. The save stands; this step did not run.", what);
            return Task.CompletedTask;
        }

        // Suppressing flow keeps the request's AsyncLocal state, such as what IHttpContextAccessor
        // returns, out of the background task. The task is not awaited.
        using (System.Threading.ExecutionContext.SuppressFlow())
        {
            _ = Task.Run(() => RunDetachedAsync(endpoints, budget, what, companyDB));
        }

        return Task.CompletedTask;
    }

    private async Task RunDetachedAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what, string companyDB)
    {
        try
        {
            using var budgetCts = new CancellationTokenSource(budget);
            await using var scope = scopeFactory.CreateAsyncScope();
            // Set on the new scope before the client is resolved from it, because the request's
            // own scope and tenant are not available here.
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);

            var client = scope.ServiceProvider.GetRequiredService<ILegacyApiClient>();

            await LegacyApiFollowUpSequence.RunAsync(client, endpoints, what, logger, budgetCts.Token);
        }
        catch (Exception e)
        {
            // This task has no awaiter, so any failure has to be logged here or it is lost.
            logger.LogWarning(e, "{What} could not be run. The save stands; this step did not run.", what);
        }
    }
}
