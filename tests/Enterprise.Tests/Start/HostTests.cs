using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Enterprise.Tests.Start;

/// <summary>The web API's host as Program.cs builds it, on an in-memory server.</summary>
public class HostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task UnknownApiPathAnswersTheErrorEnvelopeWithTheCataloguedText()
    {
        using var client = factory.CreateClient();

        using var response = await client.GetAsync("/api/no-such-thing");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.True(response.Headers.Contains("X-Trace-Id"));
        using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var error = body.RootElement.GetProperty("error");
        Assert.Equal("NotFound", error.GetProperty("code").GetString());
        Assert.Equal("The requested resource was not found.", error.GetProperty("message").GetString());
    }
}
