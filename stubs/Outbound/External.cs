// Stand-in for Google's and Microsoft's sign-in as AuthService.ExchangeCodeForTokensAsync and
// GetExternalUserInfoAsync call them, on the paths of the real hosts: Google's authorization page
// (/o/oauth2/v2/auth, no login page: login_hint names the user), token endpoint (/token, oauth2.googleapis.com)
// and user info (/oauth2/v2/userinfo, www.googleapis.com); Microsoft's authorization and token endpoints
// (/{tenant}/oauth2/v2.0/authorize|token, login.microsoftonline.com) and Graph's /v1.0/me (graph.microsoft.com).
// Codes are one-shot, bound to the client, redirect URI and PKCE challenge; access tokens are opaque.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace OutboundStandIn;

public sealed class External(IConfiguration config)
{
    private sealed record Code(string Provider, string ClientId, string RedirectUri, string? Challenge, string? Method, IConfigurationSection User);

    private readonly ConcurrentDictionary<string, Code> codes = new();
    private readonly ConcurrentDictionary<string, (string Provider, IConfigurationSection User)> accessTokens = new();

    public void Map(IEndpointRouteBuilder app)
    {
        app.MapGet("/o/oauth2/v2/auth", (HttpRequest r) => Authorize(r, "Google", "Email"));
        // The {tenant} segment is never read, so any tenant name or id is accepted here.
        // Microsoft's endpoints reject a tenant they do not know.
        app.MapGet("/{tenant}/oauth2/v2.0/authorize", (HttpRequest r) => Authorize(r, "Microsoft", "UserPrincipalName"));
        app.MapPost("/token", (HttpRequest r) => Token(r, "Google"));
        app.MapPost("/{tenant}/oauth2/v2.0/token", (HttpRequest r) => Token(r, "Microsoft"));
        app.MapGet("/oauth2/v2/userinfo", (HttpRequest r) => UserInfo(r, "Google", user => new JsonObject
        {
            ["id"] = user["Id"],
            ["email"] = user["Email"],
            ["verified_email"] = user.GetValue("VerifiedEmail", false),
            ["name"] = user["Name"],
            ["picture"] = user["Picture"],
        }));
        app.MapGet("/v1.0/me", (HttpRequest r) => UserInfo(r, "Microsoft", user => new JsonObject
        {
            ["id"] = user["Id"],
            ["userPrincipalName"] = user["UserPrincipalName"],
            ["mail"] = user["Mail"],
            ["displayName"] = user["DisplayName"],
        }));
    }

    private IResult Authorize(HttpRequest request, string provider, string loginField)
    {
        var q = request.Query;
        string? redirect = q["redirect_uri"];
        if (q["client_id"] != config[provider + ":ClientId"] || string.IsNullOrEmpty(redirect))
            return Iam.Error(400, "invalid_client", "The OAuth client was not found.");
        var user = config.GetSection(provider + ":Users").GetChildren()
            .FirstOrDefault(u => string.Equals(u[loginField], q["login_hint"], StringComparison.OrdinalIgnoreCase));
        var query = user is null ? QueryString.Create("error", "access_denied") : QueryString.Create("code", NewCode(provider, q, redirect, user));
        if (!string.IsNullOrEmpty(q["state"])) query = query.Add("state", q["state"]!);
        return Results.Redirect(redirect + (redirect.Contains('?') ? "&" + query.Value![1..] : query.Value));
    }

    private string NewCode(string provider, IQueryCollection q, string redirect, IConfigurationSection user)
    {
        var code = (provider == "Google" ? "4/" : "M.") + Jwt.Random();
        codes[code] = new Code(provider, q["client_id"]!, redirect, q["code_challenge"], q["code_challenge_method"], user);
        return code;
    }

    private async Task<IResult> Token(HttpRequest request, string provider)
    {
        if (!request.HasFormContentType) return Iam.Error(400, "invalid_request", "form body expected");
        var form = await request.ReadFormAsync();
        var (clientId, secret) = Iam.ClientCredentials(request, form);
        if (clientId != config[provider + ":ClientId"] || secret != config[provider + ":ClientSecret"])
            return Iam.Error(401, "invalid_client", "Unauthorized");
        if (form["grant_type"] != "authorization_code")
            return Iam.Error(400, "unsupported_grant_type", "Invalid grant_type");
        if (!codes.TryRemove((string?)form["code"] ?? "", out var code) || code.Provider != provider || code.ClientId != clientId)
            return Iam.Error(400, "invalid_grant", "Malformed auth code.");
        if (code.RedirectUri != form["redirect_uri"])
            return Iam.Error(400, "redirect_uri_mismatch", "Bad Request");
        if (!Jwt.PkceMatches(code.Challenge, code.Method, form["code_verifier"]))
            return Iam.Error(400, "invalid_grant", "Missing code verifier.");

        // An access token stays in accessTokens for the life of the process. expires_in is only
        // reported and never enforced, whereas the real providers' tokens lapse after about an
        // hour.
        var accessToken = (provider == "Google" ? "ya29." : "EwB") + Jwt.Random();
        accessTokens[accessToken] = (provider, code.User);
        // The response always claims the fixed scope "openid email profile", whatever was asked.
        // It never carries an id_token or a refresh_token, which Google and Microsoft add for
        // openid and offline requests.
        return Results.Json(new JsonObject
        {
            ["access_token"] = accessToken,
            ["expires_in"] = 3599,
            ["token_type"] = "Bearer",
            ["scope"] = "openid email profile",
        });
    }

    private IResult UserInfo(HttpRequest request, string provider, Func<IConfigurationSection, JsonObject> body)
    {
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
        if (!accessTokens.TryGetValue(token, out var grant) || grant.Provider != provider)
            return Results.Json(new { error = new { code = 401, message = "Request had invalid authentication credentials." } }, statusCode: 401);
        return Results.Json(body(grant.User));
    }
}
