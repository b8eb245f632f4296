/*
 * Answers schema questions about the OData entity model. With no entity set name it returns the
 * sorted names of all entity sets. With a name it returns that set's key property names and, for
 * each structural property, its name, full type name, nullability and key flag. The model is built
 * once and shared by every call, and the result object is handed to
 * McpToolExecutor.ExecuteJsonAsync.
 */
using System.ComponentModel;
using BeasBusiness.Data;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OData.Edm;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class SchemaTool
{
	/// <summary>
	/// Lazy waits until the first call to build the EDM model and then reuses it; in its default
	/// mode only one thread runs the factory.
	/// </summary>
	private static readonly Lazy<IEdmModel> Model = new(ODataEdmModel.GetRenrizaEdmModel);

	[McpServerTool(
		Name = "beas_entity_schema",
		ReadOnly = true,
		Idempotent = true,
		OpenWorld = false)]
	[Description("Describes the fields, types, and key of a ValdaVex entity set so you can build correct beas_odata_query $filter/$select expressions. Omit entitySet to list every available entity set name.")]
	public static Task<CallToolResult> DescribeAsync(
		ILogger<SchemaTool> logger,
		[Description("Entity set name, e.g. 'WorkOrders'. Omit to list all entity set names.")] string? entitySet = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(
			logger,
			"beas_entity_schema",
			() =>
			{
				var container = Model.Value.EntityContainer;

				if (string.IsNullOrWhiteSpace(entitySet))
				{
					var names = container.EntitySets()
						.Select(set => set.Name)
						.OrderBy(name => name, StringComparer.Ordinal)
						.ToList();

					return Task.FromResult<object>(new { entitySets = names });
				}

				// Lookup ignores case, so 'workorders' finds 'WorkOrders'; the reply echoes the
				// model's own spelling through match.Name.
				var match = container.EntitySets()
					.FirstOrDefault(set => string.Equals(set.Name, entitySet, StringComparison.OrdinalIgnoreCase));

				if (match is null)
				{
					var available = string.Join(", ", container.EntitySets().Select(set => set.Name).OrderBy(name => name));
					throw new McpException($"Unknown entity set '{entitySet}'. Available entity sets: {available}");
				}

				var entityType = match.EntityType;
				var keyNames = entityType.Key().Select(key => key.Name).ToHashSet(StringComparer.Ordinal);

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
					entitySet = match.Name,
					key = keyNames.OrderBy(name => name, StringComparer.Ordinal).ToList(),
					fields
				});
			});
	}
}
