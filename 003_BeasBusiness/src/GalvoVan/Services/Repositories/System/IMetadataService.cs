using BeasBusiness.Models.System.Metadata;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Composes per-DTO validation constraints by combining EF entity metadata
/// (MaxLength, IsRequired on the underlying entity) with the live database
/// schema (nullability, default values, UDF flag). The two are merged before
/// being returned so callers see one consistent picture even when the schema
/// column is more relaxed than the entity declares.
/// </summary>
public interface IMetadataService
{
	/// <summary>
	/// Computes the constraints for one table/view. Keys are camelCase DTO
	/// property names (FieldConstraints.Constraint contract).
	/// </summary>
	Task<IReadOnlyDictionary<string, FieldConstraintsDto>> GetConstraintsAsync(
		string entity,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// DTO/view overload: validates constraints against the DTO's own
	/// destination table rather than the view itself, since views propagate
	/// MaxLength/IsRequired from the underlying base table. Defaults to the
	/// nearest registered entity metadata reachable from <paramref name="dtoType"/>
	/// (walking inheritance) when no explicit destination table is registered.
	/// </summary>
	Task<IReadOnlyDictionary<string, FieldConstraintsDto>> GetConstraintsForDtoAsync(
		Type dtoType,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// camelCase names of <paramref name="dtoType"/>'s text properties whose
	/// destination table column doesn't accept NULL. See
	/// <see cref="TextPropertiesNotNullable.ComputeFromColumnFacts"/> for the
	/// full rule this applies — callers (PostAsync/UpdateAsync guards) use this
	/// to substitute empty string instead of writing NULL.
	/// </summary>
	Task<IReadOnlySet<string>> GetTextPropertiesRejectingNullAsync(
		Type dtoType,
		CancellationToken cancellationToken = default);
}
