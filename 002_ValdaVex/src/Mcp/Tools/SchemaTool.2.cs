/*
 * Describes the OData entity model to agents, reading everything from one EDM model that is built
 * once and shared by all calls. With no entity set given, it returns the sorted names of every
 * entity set in the container. With a name, it matches that name case-insensitively, or throws an
 * McpException that lists the valid names. For a match, it returns the key names and the
 * structural fields with their type name, nullability and key flag. All work is synchronous, so
 * results are wrapped in completed tasks.
 */
using System.ComponentModel;
using BeasBusiness.Data;
using Microsoft.OData.Edm;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// MCP tool that describes the queryable OData schema, so an agent can build valid
/// <c>beas_odata_query</c> requests.
/// </summary>
[McpServerToolType]
public sealed class SchemaTool
{
    /// <summary>
    /// The EDM model, built once and lazily on first use.
    /// </summary>
    private static readonly Lazy<IEdmModel> Model = new(ODataEdmModel.GetRenrizaEdmModel);

    [McpServerTool(Name = "beas_entity_schema"), Description("Describes the fields, types, and key of a ValdaVex entity set so you can build correct beas_odata_query $filter/$select expressions. Omit entitySet to list every available entity set name.")]
    public static Task<string> DescribeAsync(ILogger<SchemaTool> logger,
        [Description("Entity set name, e.g. 'WorkOrders'. Omit to list all entity set names.")] string? entitySet = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "beas_entity_schema", () =>
        {
            // Reading Model.Value builds the EDM model on the first call, and later calls reuse
            // it.
            var container = Model.Value.EntityContainer;
            // Whitespace-only input is treated like an omitted name, so the call lists entity
            // sets.
            if (string.IsNullOrWhiteSpace(entitySet))
            {
                return Task.FromResult<object>(new
                {
                    entitySets = container.EntitySets().Select(set => set.Name).OrderBy(name => name, StringComparer.Ordinal).ToList()
                });
            }

            // The match ignores case, so "workorders" finds "WorkOrders", and the reply then uses
            // the model's own spelling.
            var selected = container.EntitySets().FirstOrDefault(set => string.Equals(set.Name, entitySet, StringComparison.OrdinalIgnoreCase));
            if (selected == null)
            {
                var available = string.Join(", ", container.EntitySets().Select(set => set.Name).OrderBy(name => name));
                throw new ModelContextProtocol.McpException($"Unknown entity set '{entitySet}'. Available entity sets: {available}");
            }

            var entityType = selected.EntityType;
            // A set of key names lets each field be flagged as a key with a single lookup.
            var keyNames = entityType.Key().Select(key => key.Name).ToHashSet(StringComparer.Ordinal);

            // Only structural properties are listed, not navigation properties. Key fields come
            // first, then names in ordinal order, so key DocEntry precedes ItemCode.
            var fields = entityType.StructuralProperties()
                .Select(property => new
                {
                    Name = property.Name,
                    Type = property.Type.Definition.FullTypeName(),
                    Nullable = property.Type.IsNullable,
                    IsKey = keyNames.Contains(property.Name)
                })
                .OrderByDescending(field => field.IsKey)
                .ThenBy(field => field.Name, StringComparer.Ordinal)
                .ToList();

            return Task.FromResult<object>(new
            {
                entitySet = selected.Name,
                key = keyNames.OrderBy(name => name, StringComparer.Ordinal).ToList(),
                fields
            });
        });
}
