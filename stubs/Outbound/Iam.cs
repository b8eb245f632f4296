// Stand-in for SAP Business One's Identity & Access Management (a Keycloak realm, /auth/realms/<realm>), the
// issuer of Authentication:SapB1Iam (SapB1IamClient, SapB1IamTokenValidator) and Mcp:OAuth:Authority
// (McpOAuthAuthentication's JWT bearer) and the token server of Analytics:Sync:TokenUrl. It serves the OpenID
// discovery document, the JWKS, the authorization endpoint (no login page: login_hint names the signed-in user)
// and the token endpoint with the grants password, authorization_code (PKCE), refresh_token (one-shot refresh
// tokens, as the real server's replay defence) and client_credentials, for the users and clients its settings list.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace OutboundStandIn;

public sealed class IamClient
{
    public string ClientId { get; set; } = "";
    public string Secret { get; set; } = "";
    public string Scopes { get; set; } = "";
    public string Audience { get; set; } = "";
}

public sealed class IamUser
{
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public string Email { get; set; } = "";
    public string Name { get; set; } = "";
    public Dictionary<string, string> Claims { get; set; } = new();
}

public sealed class Iam(IConfiguration config, Jwt jwt, string issuer)
{
    private readonly List<IamClient> clients = config.GetSection("Iam:Clients").Get<List<IamClient>>() ?? [];
    private readonly List<IamUser> users = config.GetSection("Iam:Users").Get<List<IamUser>>() ?? [];
    private readonly int lifetime = config.GetValue("Iam:TokenLifetimeSeconds", 300);
    private readonly ConcurrentDictionary<string, Grant> codes = new();
    private readonly ConcurrentDictionary<string, Grant> refreshTokens = new();

    private sealed record Grant(IamClient Client, IamUser User, string Scope, string? RedirectUri = null,
        string? Challenge = null, string? ChallengeMethod = null);

    public string Issuer => issuer;

    public void Map(IEndpointRouteBuilder app, string realmPath)
    {
        var oidc = realmPath + "/protocol/openid-connect";
        app.MapGet(realmPath + "/.well-known/openid-configuration", () => Results.Json(new JsonObject
        {
            ["issuer"] = issuer,
            ["authorization_endpoint"] = issuer + "/protocol/openid-connect/auth",
            ["token_endpoint"] = issuer + "/protocol/openid-connect/token",
            ["jwks_uri"] = issuer + "/protocol/openid-connect/certs",
            ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token", "password", "client_credentials"),
            ["response_types_supported"] = new JsonArray("code"),
            ["subject_types_supported"] = new JsonArray("public"),
            ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
            ["code_challenge_methods_supported"] = new JsonArray("S256", "plain"),
            ["token_endpoint_auth_methods_supported"] = new JsonArray("client_secret_post", "client_secret_basic", "none"),
            ["scopes_supported"] = new JsonArray(clients.SelectMany(c => Split(c.Scopes)).Distinct().Select(s => (JsonNode)s!).ToArray()),
        }));
        app.MapGet(oidc + "/certs", () => Results.Json(jwt.Jwks()));
        app.MapGet(oidc + "/auth", Authorize);
        app.MapPost(oidc + "/token", Token);
    }

    private IResult Authorize(HttpRequest request)
    {
        var q = request.Query;
        var client = clients.FirstOrDefault(c => c.ClientId == q["client_id"]);
        string? redirect = q["redirect_uri"];
        if (client is null || string.IsNullOrEmpty(redirect))
            return Results.BadRequest(new { error = "invalid_request", error_description = "unknown client_id or no redirect_uri" });
        if (q["response_type"] != "code")
            return Redirect(redirect, "error", "unsupported_response_type", q["state"]);
        var user = users.FirstOrDefault(u => string.Equals(u.UserName, q["login_hint"], StringComparison.OrdinalIgnoreCase));
        if (user is null)
            return Redirect(redirect, "error", "access_denied", q["state"]);
        // A code stays in codes until it is redeemed and has no lifetime here. Keycloak lets an
        // unused code lapse after a short lifespan.
        var code = Jwt.Random();
        codes[code] = new Grant(client, user, ScopeFor(client, q["scope"]), redirect, q["code_challenge"], q["code_challenge_method"]);
        return Redirect(redirect, "code", code, q["state"]);
    }

    private static IResult Redirect(string redirectUri, string name, string value, string? state)
    {
        var url = QueryString.Create(name, value);
        if (!string.IsNullOrEmpty(state)) url = url.Add("state", state);
        return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" + url.Value![1..] : url.Value));
    }

    private async Task<IResult> Token(HttpRequest request)
    {
        if (!request.HasFormContentType) return Error(400, "invalid_request", "form body expected");
        var form = await request.ReadFormAsync();
        var (clientId, secret) = ClientCredentials(request, form);
        var client = clients.FirstOrDefault(c => c.ClientId == clientId);
        if (client is null || (client.Secret.Length > 0 && client.Secret != secret))
            return Error(401, "unauthorized_client", "Invalid client or Invalid client credentials");

        switch ((string?)form["grant_type"])
        {
            case "password":
            {
                var user = users.FirstOrDefault(u => string.Equals(u.UserName, form["username"], StringComparison.OrdinalIgnoreCase));
                if (user is null || user.Password != form["password"])
                    return Error(401, "invalid_grant", "Invalid user credentials");
                return Issue(new Grant(client, user, ScopeFor(client, form["scope"])));
            }
            case "authorization_code":
            {
                if (!codes.TryRemove((string?)form["code"] ?? "", out var grant) || grant.Client != client)
                    return Error(400, "invalid_grant", "Code not valid");
                if (grant.RedirectUri != form["redirect_uri"])
                    return Error(400, "invalid_grant", "Incorrect redirect_uri");
                if (!Jwt.PkceMatches(grant.Challenge, grant.ChallengeMethod, form["code_verifier"]))
                    return Error(400, "invalid_grant", "PKCE verification failed");
                return Issue(grant);
            }
            case "refresh_token":
            {
                // One-shot: a refresh token is spent by its first use, a replay is refused.
                if (!refreshTokens.TryRemove((string?)form["refresh_token"] ?? "", out var grant) || grant.Client != client)
                    return Error(400, "invalid_grant", "Invalid refresh token");
                return Issue(grant);
            }
            case "client_credentials":
            {
                if (client.Secret.Length == 0)
                    return Error(401, "unauthorized_client", "Public client not allowed to retrieve service account");
                var account = new IamUser { UserName = "service-account-" + client.ClientId };
                return Issue(new Grant(client, account, ScopeFor(client, form["scope"])), refresh: false);
            }
            default:
                return Error(400, "unsupported_grant_type", "Unsupported grant_type");
        }
    }

    private IResult Issue(Grant grant, bool refresh = true)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var claims = new JsonObject
        {
            ["exp"] = now + lifetime,
            ["iat"] = now,
            ["jti"] = Guid.NewGuid().ToString(),
            ["iss"] = issuer,
            ["aud"] = grant.Client.Audience.Length > 0 ? grant.Client.Audience : grant.Client.ClientId,
            ["sub"] = grant.User.UserName,
            ["typ"] = "Bearer",
            ["azp"] = grant.Client.ClientId,
            ["scope"] = grant.Scope,
            ["preferred_username"] = grant.User.UserName,
        };
        if (grant.User.Email.Length > 0) claims["email"] = grant.User.Email;
        if (grant.User.Name.Length > 0) claims["name"] = grant.User.Name;
        foreach (var (name, value) in grant.User.Claims) claims[name] = value;

        var response = new JsonObject
        {
            ["access_token"] = jwt.Sign(claims),
            ["expires_in"] = lifetime,
            ["token_type"] = "Bearer",
            ["scope"] = grant.Scope,
        };
        if (refresh)
        {
            var refreshToken = Jwt.Random();
            refreshTokens[refreshToken] = grant with { RedirectUri = null, Challenge = null, ChallengeMethod = null };
            response["refresh_token"] = refreshToken;
            // refresh_expires_in is only reported: a refresh token stays valid here until it is
            // used or the process ends, whereas Keycloak refuses it once that period has passed.
            // The token is also an opaque random string, not the signed JWT that Keycloak issues.
            response["refresh_expires_in"] = 1800;
        }
        if (Split(grant.Scope).Contains("openid"))
        {
            var id = (JsonObject)claims.DeepClone();
            id["typ"] = "ID";
            id["aud"] = grant.Client.ClientId;
            id.Remove("scope");
            response["id_token"] = jwt.Sign(id);
        }
        return Results.Json(response);
    }

    /// <summary>The scopes asked for that the client may have; all of the client's scopes when none are asked for.</summary>
    private static string ScopeFor(IamClient client, string? requested)
    {
        var allowed = Split(client.Scopes);
        var asked = Split(requested);
        // Keycloak also adds the client's default scopes to what is asked; here a request is only
        // filtered. With client Scopes "openid email profile", a request of "openid email" yields
        // just "openid email", and a request of "offline_access" yields an empty scope and
        // therefore no id_token.
        return string.Join(' ', asked.Length == 0 ? allowed : asked.Where(allowed.Contains));
    }

    private static string[] Split(string? scopes) => (scopes ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>client_secret_basic first, else client_secret_post / a public client's client_id.</summary>
    public static (string? Id, string? Secret) ClientCredentials(HttpRequest request, IFormCollection form)
    {
        var header = request.Headers.Authorization.ToString();
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            var pair = global::System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
            return (Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : null);
        }
        return (form["client_id"], form["client_secret"]);
    }

    public static IResult Error(int status, string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: status);
}
