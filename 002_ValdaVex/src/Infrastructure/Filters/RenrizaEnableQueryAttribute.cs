using System.Linq;

using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData.Edm;

namespace ValdaVex.Infrastructure.Filters;

/// <summary>
/// EnableQuery with constant parameterization for query plan reuse,
/// null propagation only for in-memory queries, and stable ordering
/// only for entity types that declare a key.
/// </summary>
internal sealed class RenrizaEnableQueryAttribute : EnableQueryAttribute
{
    /// <inheritdoc />
    public override IQueryable ApplyQuery(IQueryable queryable, ODataQueryOptions queryOptions)
    {
        ArgumentNullException.ThrowIfNull(queryOptions);

        // Stable ordering needs a key to order by.
        var keyed = queryOptions.Context?.ElementType is Microsoft.OData.Edm.IEdmEntityType entity
                    && entity.Key().Any();

        // Page size zero or below means no server paging, so null is passed rather than a limit of
        // zero rows.
        var settings = new ODataQuerySettings
        {
            PageSize = this.PageSize > 0 ? this.PageSize : null,
            EnsureStableOrdering = keyed,
            EnableConstantParameterization = true,
            HandleNullPropagation = queryable is EnumerableQuery
                ? HandleNullPropagationOption.True
                : HandleNullPropagationOption.False,
            TimeZone = queryOptions.Request?.ODataOptions()?.TimeZone,
        };

        return queryOptions.ApplyTo(queryable, settings);
    }
}
