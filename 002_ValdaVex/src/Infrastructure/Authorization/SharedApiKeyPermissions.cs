using BeasBusiness.Models.Permission;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Enveloppe de sécurité pour les clés partagées : les droits effectifs sont
/// re-bornés au plafond défini par ressource.
/// </summary>
internal static class SharedApiKeyPermissions
{
    /// <summary>
    /// Plafond de niveau par ressource. Les ressources hors de ce dictionnaire
    /// ne sont pas accordées à une clé partagée.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, AccessLevel> Ceiling =
        new Dictionary<string, AccessLevel>
        {
            ["items"] = AccessLevel.Read,
            ["reservation-lines"] = AccessLevel.Read,
            ["units-of-measure"] = AccessLevel.Read,
            ["raw-materials"] = AccessLevel.Read,
            ["material-groups"] = AccessLevel.Read,
            ["warehouse-rules"] = AccessLevel.Read,
            ["scrap-tables"] = AccessLevel.Read,
            ["calculation-schemas"] = AccessLevel.Read,
            ["expiration-definitions"] = AccessLevel.Read,
            ["work-order-positions"] = AccessLevel.Read,
            ["work-orders"] = AccessLevel.Write,
        };

    /// <summary>
    /// Re-bornage d'un jeu d'accès effectif au plafond. Le résultat n'est jamais
    /// super-utilisateur ; un super-utilisateur est traité comme Write sur chaque
    /// ressource du plafond.
    /// </summary>
    internal static EffectivePermissionsDto Cap(EffectivePermissionsDto effective)
    {
        // Superuser is always cleared so a shared key can never inherit the bypass in the
        // permission handler.
        var capped = new EffectivePermissionsDto { IsSuperuser = false };

        foreach (var (resource, ceiling) in Ceiling)
        {
            // A superuser counts as Write, so after capping it gets exactly the ceiling on every
            // listed resource.
            var current = effective.IsSuperuser
                ? AccessLevel.Write
                : AccessLevelExtensions.ParseCode(effective.Levels.GetValueOrDefault(resource));
            // Takes the lower of current and ceiling by integer value, which relies on AccessLevel
            // values growing with privilege; e.g. Write on items capped to Read.
            var bounded = (AccessLevel)Math.Min((int)current, (int)ceiling);
            // Resources that end up at None are left out of Levels rather than stored as a None
            // code.
            if (bounded != AccessLevel.None)
                capped.Levels[resource] = bounded.ToCode();
        }

        return capped;
    }
}
