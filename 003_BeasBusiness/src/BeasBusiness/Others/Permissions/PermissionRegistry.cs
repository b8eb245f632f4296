using System.Reflection;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Others.Permissions;

/// <summary>
/// Derives every known permission from the <see cref="PermissionResourceAttribute"/>
/// declarations on the assembly's types, plus the <see cref="NoPermissionResourceAttribute"/>
/// map for types covered by another type's resource. <see cref="GetAll"/> lists the
/// permissions; <see cref="GetResourceForType"/> resolves a request type to its resource.
/// </summary>
public sealed class PermissionRegistry : IPermissionRegistry
{
	private readonly IReadOnlyList<PermissionInfo> all;
	private readonly IReadOnlyDictionary<Type, string> typeToResource;

	/// <summary>Reflects the assembly once; the registry is then read-only.</summary>
	public PermissionRegistry()
	{
		List<PermissionInfo> collected = [];
		Dictionary<Type, string> typeMap = [];

		foreach (Type type in typeof(PermissionRegistry).Assembly.GetTypes())
		{
			// Only attributes declared on the type itself count, since inherit is false, so a
			// subclass of an attributed type needs its own declaration.
			if (type.GetCustomAttribute<PermissionResourceAttribute>(false) is { } attribute)
			{
				// A missing or empty description falls back to "Access /r/Documents" for resource
				// /r/Documents.
				string description = string.IsNullOrEmpty(attribute.Description)
					? $"Access {attribute.Resource}"
					: attribute.Description;

				// If a type carries both attributes, the explicit resource wins and CoveredBy is
				// ignored.
				typeMap[type] = attribute.Resource;
				collected.Add(new PermissionInfo(
					attribute.Resource,
					attribute.Resource,
					attribute.Category,
					attribute.Module,
					description,
					SupportsFullControl: !attribute.ReadOnly,
					ExplicitGrantOnly: attribute.ExplicitGrantOnly));
			}
			else if (type.GetCustomAttribute<NoPermissionResourceAttribute>(false) is { CoveredBy: { Length: > 0 } coveredBy })
			{
				typeMap[type] = coveredBy;
			}
		}

		typeToResource = typeMap;
		// Several types may declare the same resource; one entry per code is kept, the last one
		// reflected, and the list is sorted ordinal by category, module, then code.
		all = collected
			.GroupBy(p => p.Code, StringComparer.Ordinal)
			.Select(g => g.Last())
			.OrderBy(p => p.Category, StringComparer.Ordinal)
			.ThenBy(p => p.Module, StringComparer.Ordinal)
			.ThenBy(p => p.Code, StringComparer.Ordinal)
			.ToList();
	}

	/// <inheritdoc />
	public IReadOnlyList<PermissionInfo> GetAll() => all;

	/// <inheritdoc />
	public string? GetResourceForType(Type clrType) =>
		typeToResource.TryGetValue(clrType, out string? resource) ? resource : null;

	/// <inheritdoc />
	public AccessLevel GetMaxGrantableLevel(string resource) =>
		all.FirstOrDefault(p => string.Equals(p.Code, resource, StringComparison.Ordinal))?.SupportsFullControl == true
			? AccessLevel.FullControl
			: AccessLevel.Read;
}
