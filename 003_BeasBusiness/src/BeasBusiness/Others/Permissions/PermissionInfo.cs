namespace BeasBusiness.Others.Permissions;

/// <summary>
/// Metadata for one permission.
/// </summary>
/// <param name="Code">The permission's code; the same as its resource, e.g. <c>/r/Documents</c>.</param>
/// <param name="Resource">The protected resource, e.g. <c>/r/Documents</c>.</param>
/// <param name="Category">Resource domain, e.g. <c>SAP</c>, <c>Manufacturing</c>.</param>
/// <param name="Module">Functional module, e.g. <c>MRP</c>, <c>Documents</c>.</param>
/// <param name="Description">Audit / display text.</param>
/// <param name="SupportsFullControl">
/// Whether the resource may be granted up to FullControl; otherwise Read is the maximum grant.
/// </param>
/// <param name="ExplicitGrantOnly">
/// Whether the resource may only be granted by its exact code.
/// </param>
public sealed record PermissionInfo(
	string Code,
	string Resource,
	string Category,
	string Module,
	string Description,
	bool SupportsFullControl,
	bool ExplicitGrantOnly = false);
