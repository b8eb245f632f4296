using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using ValdaVex.Mcp;
using ValdaVex.Mcp.Auth;

namespace Enterprise.Tests.Mcp;

public class McpApiKeyThrottleTests
{
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2026, 3, 1, 8, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class Options(McpOptions value) : IOptionsMonitor<McpOptions>
    {
        public McpOptions CurrentValue => value;
        public McpOptions Get(string? name) => value;
        public IDisposable? OnChange(Action<McpOptions, string?> listener) => null;
    }

    [Fact]
    public void Wrong_keys_block_the_client_for_the_rest_of_the_window_only()
    {
        var clock = new Clock();
        var throttle = new McpApiKeyThrottle(
            new Options(new McpOptions { ApiKeyRateLimit = { PermitLimit = 2, WindowMinutes = 5 } }), clock);

        throttle.RecordFailure("10.0.0.1");
        Assert.False(throttle.IsBlocked("10.0.0.1", out _));

        clock.Now += TimeSpan.FromMinutes(1);
        throttle.RecordFailure("10.0.0.1");
        Assert.True(throttle.IsBlocked("10.0.0.1", out var retryAfter));
        Assert.Equal(TimeSpan.FromMinutes(4), retryAfter);
        Assert.False(throttle.IsBlocked("10.0.0.2", out _));

        clock.Now += TimeSpan.FromMinutes(4);
        Assert.False(throttle.IsBlocked("10.0.0.1", out _));
    }

    [Fact]
    public void Only_bearer_requests_naming_company_and_user_count_as_api_key_attempts()
    {
        var request = new DefaultHttpContext().Request;
        request.Headers.Authorization = "Bearer abc";
        request.Headers[McpApiKeyAuthenticationHandler.CompanyDbHeader] = "SBODEMO";
        Assert.False(McpApiKeyThrottle.IsApiKeyRequest(request));

        request.Headers[McpApiKeyAuthenticationHandler.UserCodeHeader] = "manager";
        Assert.True(McpApiKeyThrottle.IsApiKeyRequest(request));

        request.Headers.Authorization = "Basic abc";
        Assert.False(McpApiKeyThrottle.IsApiKeyRequest(request));
    }

    [Fact]
    public async Task A_blocked_client_is_refused_when_the_configured_user_stands_in_for_the_user_header()
    {
        var settings = new McpOptions { ApiKeyUser = "manager", ApiKeyRateLimit = { PermitLimit = 1, WindowMinutes = 5 } };
        var throttle = new McpApiKeyThrottle(new Options(settings), new Clock());
        var context = new DefaultHttpContext();
        throttle.RecordFailure(McpApiKeyThrottle.ClientKey(context));
        context.Request.Path = settings.Path;
        context.Request.Headers.Authorization = "Bearer abc";
        context.Request.Headers[McpApiKeyAuthenticationHandler.CompanyDbHeader] = "SBODEMO";

        await new McpApiKeyThrottleMiddleware(_ => Task.CompletedTask, throttle,
            new OptionsWrapper<McpOptions>(settings), NullLogger<McpApiKeyThrottleMiddleware>.Instance).InvokeAsync(context);

        Assert.Equal(StatusCodes.Status429TooManyRequests, context.Response.StatusCode);
    }
}
