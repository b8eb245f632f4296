namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Names the row a public operation was asked to add while one with the same identity
/// stood — the duplicate-key condition, stated in the domain's own terms instead of a provider's.
/// </summary>
public sealed class AlreadyExistsException : InvalidOperationException
{
    public AlreadyExistsException(string entity, params object?[] key)
        : this(new EntityReference(entity, key)) { }

    private AlreadyExistsException(EntityReference record) : base($"{record} already exists.") => Record = record;

    /// <summary>The row that already exists.</summary>
    public EntityReference Record { get; }
}
