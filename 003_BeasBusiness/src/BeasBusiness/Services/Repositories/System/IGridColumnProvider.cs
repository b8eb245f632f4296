using System.Linq.Expressions;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Resolves the user-defined columns of one entity grid: their schema, an
/// optional projection per column, and values for the cell-expand popup.
/// </summary>
public interface IGridColumnProvider {

    /// <summary>The entity name this provider serves.</summary>
    string EntityName { get; }

    /// <summary>
    /// The user-defined columns this provider exposes.
    /// </summary>
    IReadOnlyList<ResolvedCustomColumn> GetColumns();

    /// <summary>
    /// Projection for a column. Null = no override.
    /// </summary>
    public LambdaExpression? TryGetProjection(string fieldName) => null;

    /// <summary>
    /// Values per (field name, entity key) for the requested fields and
    /// entities.
    /// </summary>
    Task<IReadOnlyDictionary<(string FieldName, object EntityKey), object?>> ResolveValuesAsync(
        IReadOnlyList<string> fieldNames,
        IReadOnlyList<object> entityKeys,
        CancellationToken cancellationToken);
}
