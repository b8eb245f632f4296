using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Options;

namespace ValdaVex.Infrastructure.Authentication;

/// <summary>
/// Provider CORS de l'API.
/// Une origine opaque (<c>Origin: null</c>, envoyée par Firefox pour du JavaScript
/// exécuté depuis un fichier local) reçoit une politique sans identifiants au lieu de
/// la politique demandée.
/// </summary>
internal sealed class BeasCorsPolicyProvider : ICorsPolicyProvider
{
    private readonly IOptions<CorsOptions> _options;

    /// <summary>Politique de la liste blanche, avec identifiants.</summary>
    internal const string CredentialedPolicy = "WhiteListCORS";

    /// <summary>Politique sans identifiants imposée aux origines opaques.</summary>
    internal const string OpaqueOriginPolicy = "OpaqueOriginCORS";

    public BeasCorsPolicyProvider(IOptions<CorsOptions> options)
    {
        _options = options;
    }

    /// <inheritdoc />
    public Task<CorsPolicy?> GetPolicyAsync(HttpContext context, string? policyName)
    {
        // An opaque origin always gets the credential-less policy, whatever policy the endpoint
        // asked for.
        if (HeaderOrCookieManager.IsOpaqueOrigin(context.Request))
        {
            return Task.FromResult<CorsPolicy?>(_options.Value.GetPolicy(OpaqueOriginPolicy));
        }

        // With no named policy the configured default is used; GetPolicy returns null for an
        // unknown name.
        return Task.FromResult<CorsPolicy?>(
            _options.Value.GetPolicy(policyName ?? _options.Value.DefaultPolicyName));
    }
}
