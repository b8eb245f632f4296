using System.Linq.Expressions;

using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Source of user-defined columns that get appended to a given grid's display.
/// Each grid owner implements this; the app-layer UDF service routes by entity.
/// </summary>
/// <remarks>
/// Design notes:
/// <list type="bullet">
///   <item>
///     <description>Grids subscribe by entity so the same interface covers document, ticket, item, etc.</description>
///   </item>
///   <item>
///     <description>
///       Non-AF (option-list) types MUST return values pre-resolved by
///       <see cref="ResolveValuesAsync"/> — never the option key. The grid renders them as-is.
///     </description>
///   </item>
///   <item>
///     <description>
///       The <c>entityKey</c> parameter is a composite object array — single integer keys
///       (item code, etc.) box into <c>new object[] { int }</c>; composites carry multiple
///       values in declaration order (e.g. document: ObjType + DocEntry).
///     </description>
///   </item>
/// </list>
/// </remarks>
public interface IGridColumnProvider
{
    /// <summary>
    /// Entity name this provider serves (e.g. "OITM", "OINV"). Dispatched against
    /// the UDF definition's <c>EntityName</c> column.
    /// </summary>
    string EntityName { get; }

    /// <summary>
    /// Return the user-defined columns to project for this entity, filtered by
    /// grid-level flags (e.g. A/R-only for AR invoices).
    /// </summary>
    IReadOnlyList<ResolvedCustomColumn> GetColumns();

    /// <summary>
    /// Resolve display values for open-ended (non-AF) fields on a batch of rows.
    /// Returns a dictionary keyed by <c>(FieldName, entityKey)</c>; rows missing
    /// from the result map to <c>null</c> and the grid renders empty.
    /// </summary>
    Task<IReadOnlyDictionary<(string FieldName, object EntityKey), object?>> ResolveValuesAsync(
        IReadOnlyList<string> fieldNames,
        IReadOnlyList<object> entityKeys,
        CancellationToken cancellationToken);

    /// <summary>
    /// Projection override for a single field on this grid. Returning a non-null
    /// <see cref="LambdaExpression"/> means the grid uses that expression to read
    /// the field's value — bypassing the default <c>FieldValue</c>-join and
    /// short-circuiting the panel-visibility LEFT JOIN. Use case: Mexican CFDI
    /// fields whose storage convention differs from Brazil's per-(object,record)
    /// pattern (e.g. invoice-level scalars stored at OITM idx=1 but no <c>OITM.CFDI=Y</c>
    /// opt-in flag exists). The expression's parameter must be typed to the
    /// entity identity the source uses — for the invoices source that's
    /// <see cref="DocumentPayload"/>; future grids declare their own.
    /// Default null = use the standard projection path.
    /// </summary>
    LambdaExpression? TryGetProjection(string fieldName) => null;
}
