using System;
using System.Linq;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData.Edm;

namespace ValdaVex.Others.Shared;

/// <summary>
/// Applies the OData query with the configured page size and enables stable ordering
/// only when the element type is an entity type with a key.
/// </summary>
public sealed class RenrizaEnableQueryAttribute : EnableQueryAttribute
{
    public override IQueryable ApplyQuery(IQueryable queryable, ODataQueryOptions queryOptions)
    {
        ArgumentNullException.ThrowIfNull(queryOptions);

        var elementType = queryOptions.Context?.ElementType as Microsoft.OData.Edm.IEdmEntityType;
        // A non-entity element type, or one without key properties, leaves stable ordering off,
        // since there is no key to order by.
        var hasUniqueKey = elementType is not null && elementType.Key().Any();

        var settings = new ODataQuerySettings
        {
            PageSize = PageSize > 0 ? PageSize : null,
            EnsureStableOrdering = hasUniqueKey,
            EnableConstantParameterization = true,
            HandleNullPropagation = HandleNullPropagationOption.False
        };

        return queryOptions.ApplyTo(queryable, settings);
    }
}
