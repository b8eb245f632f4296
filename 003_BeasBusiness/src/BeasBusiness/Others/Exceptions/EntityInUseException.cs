namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Names the record a public operation could not delete while other objects referenced it, and
/// extends the generic delete fault with the referencing objects.
/// </summary>
public sealed class EntityInUseException : InvalidOperationException
{
    public EntityInUseException(string entity, object?[] key, IReadOnlyList<string> usedBy)
        : this(new EntityReference(entity, key), usedBy) { }

    private EntityInUseException(EntityReference record, IReadOnlyList<string> usedBy)
        : base($"{record} is in use by {string.Join(", ", usedBy)}.") => (Record, UsedBy) = (record, usedBy);

    /// <summary>The record the operation asked to remove.</summary>
    public EntityReference Record { get; }

    /// <summary>
    /// The referencing objects by the names they are known by.
    /// </summary>
    public IReadOnlyList<string> UsedBy { get; }

    /// <summary>
    /// The translation key of a short next step for an operator, or null when there is none.
    /// </summary>
    public string? AdviceKey { get; init; }
}
