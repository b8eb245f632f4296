namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Names the row a public operation could not find.
///
/// <para>
/// It remains a <see cref="KeyNotFoundException"/>, so every site that catches the generic type keeps
/// working.
/// </para>
/// </summary>
public sealed class EntityNotFoundException : KeyNotFoundException
{
    public EntityNotFoundException(string entity, params object?[] key)
        : this(new EntityReference(entity, key)) { }

    private EntityNotFoundException(EntityReference record) : base($"{record} was not found.") => Record = record;

    /// <summary>The row the caller named.</summary>
    public EntityReference Record { get; }
}
