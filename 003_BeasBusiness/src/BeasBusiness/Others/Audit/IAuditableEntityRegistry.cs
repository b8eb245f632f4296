namespace BeasBusiness.Others.Audit
{
    /// <summary>
    /// Registry of the entities that can be audited.
    /// </summary>
    public interface IAuditableEntityRegistry
    {
        /// <summary>
        /// Lists the names of the entities that can be audited.
        /// </summary>
        IReadOnlyList<string> GetEntityNames();

        IReadOnlyList<AuditableEntityInfo> GetAll();

        /// <summary>
        /// Returns null when the CLR type is not registered.
        /// </summary>
        string? TryGetEntityName(Type clrType);

        /// <summary>
        /// Returns null for an unknown entity name.
        /// </summary>
        AuditableEntityInfo? TryGetByName(string entityName);
    }
}
