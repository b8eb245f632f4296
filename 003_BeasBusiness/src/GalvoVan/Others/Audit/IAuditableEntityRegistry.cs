namespace BeasBusiness.Others.Audit;

/// <summary>
/// Process-lifetime view of the self-registered auditable entities — their logical
/// <c>sysAuditConfig.entityName</c> and their CLR types.
/// </summary>
public interface IAuditableEntityRegistry
{
    /// <summary>All registered entity names (<c>sysAuditConfig.entityName</c> values).</summary>
    IReadOnlyList<string> GetEntityNames();

    /// <summary>All registered auditable entities.</summary>
    IReadOnlyList<AuditableEntityInfo> GetAll();

    /// <summary>The entity name registered for <paramref name="clrType"/>, or <c>null</c>.</summary>
    string? TryGetEntityName(Type clrType);

    /// <summary>The entity registered under <paramref name="entityName"/>, or <c>null</c>.</summary>
    AuditableEntityInfo? TryGetByName(string entityName);
}
