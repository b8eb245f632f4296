/*
 * Builds the metadata a custom-field designer needs for each entity: whether it maps to the EF
 * Core model, its physical columns, navigations and formula operands. Entity names go through
 * CustomFieldEntityRegistry to a CLR type, then to the model's entity type, whose table or view
 * name drives a query on the DbColumns catalog set. That query prefers rows whose schema matches
 * the tenant id. GetSourcesAsync merges the catalog rows with the model's property-to-column
 * mapping and with existing custom field rows, flagging columns already mapped or claimed. Catalog
 * read failures become empty results or a reason string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

public class CustomFieldMetadataService : ICustomFieldMetadataService
{
    /// <summary>
    /// The context supplies the EF model and the CustomFields and DbColumns sets, and the tenant id
    /// selects catalog rows by schema name.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly TenantProvider tenantProvider;
    private readonly IPermissionRegistry permissionRegistry;

    public CustomFieldMetadataService(
        BeasDbContext beasContext,
        TenantProvider tenantProvider,
        IPermissionRegistry permissionRegistry)
    {
        this.beasContext = beasContext;
        this.tenantProvider = tenantProvider;
        this.permissionRegistry = permissionRegistry;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CustomFieldEntityInfo>> GetEntitiesAsync(CancellationToken cancellationToken = default)
    {
        var result = new List<CustomFieldEntityInfo>();

        // Every catalog entry yields one info, even when unresolved; that info has Supported
        // false, an empty table name, an empty key list and a null permission resource.
        foreach ((var entityName, var displayName, var icon) in CustomFieldEntityRegistry.Catalog)
        {
            var entityType = FindEntityType(entityName);
            // Null when the entity type is unresolved or has no primary key.
            var primaryKey = entityType?.FindPrimaryKey()?.Properties;

            // Grid values need a key of one to four properties: a two-part composite key gives
            // true, while a five-part key or a keyless entity gives false.
            result.Add(new CustomFieldEntityInfo
            {
                EntityName = entityName,
                DisplayName = displayName,
                TableName = GetStoreObjectName(entityType) ?? string.Empty,
                Icon = icon,
                Supported = entityType != null,
                KeyFields = primaryKey?.Select(p => p.Name).ToList() ?? new List<string>(),
                GridValuesSupported = primaryKey != null
                                      && primaryKey.Count > 0
                                      && primaryKey.Count <= 4,
                PermissionResource = entityType == null
                    ? null
                    : permissionRegistry.GetResourceForType(entityType.ClrType)
            });
        }

        // All the work above is synchronous, so the list is just wrapped in a completed task.
        return await Task.FromResult(result);
    }

    /// <inheritdoc />
    public async Task<CustomFieldSourceMetadata> GetSourcesAsync(string entityName, CancellationToken cancellationToken = default)
    {
        var entityType = FindEntityType(entityName);
        // An unresolved name returns early with only the reason set, so callers must check
        // Supported before reading columns or operands.
        if (entityType == null)
        {
            return new CustomFieldSourceMetadata
            {
                EntityName = entityName,
                Supported = false,
                ColumnsUnavailableReason = $"'{entityName}' has no mapped database entity, so its columns cannot be listed."
            };
        }

        // May be null when the entity maps to neither a table nor a view; LoadPhysicalColumnsAsync
        // turns that into a reason string.
        var table = GetStoreObjectName(entityType);

        // Column name -> property name for the entity's scalar properties. Only scalars can be
        // selected or filtered on, so navigations are resolved separately.
        var mappedByColumn = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        // Shadow properties are skipped, and the case-insensitive keys mean columns differing only
        // in case collide, with the last property winning.
        foreach (IProperty property in entityType.GetProperties().Where(p => !p.IsShadowProperty()))
        {
            // Null for a property that has no column, which leaves it out of the map.
            var column = property.GetColumnName();
            if (column != null)
            {
                mappedByColumn[column] = property.Name;
            }
        }

        // Loads every custom field of the entity, whatever its kind, as an untracked projection
        // reused for both column claims and operands.
        var customFields = await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.EntityName == entityName)
            .Select(x => new { x.FieldName, x.Label, x.SourceKind, x.SourceColumn, x.DataType })
            .ToListAsync(cancellationToken);

        // Physical column -> the custom field label already claiming it on this entity.
        var usedByColumn = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        // SourceKind is trimmed, then compared case-sensitively to "OwnColumn"; if two fields
        // claim the same column, the later row's label wins.
        foreach (var r in customFields.Where(r => r.SourceKind.Trim() == "OwnColumn" && !string.IsNullOrWhiteSpace(r.SourceColumn)))
        {
            // A blank label falls back to the trimmed field name, so Label "  " with FieldName "
            // Ref2 " records "Ref2".
            usedByColumn[r.SourceColumn!.Trim()] = string.IsNullOrWhiteSpace(r.Label) ? r.FieldName.Trim() : r.Label.Trim();
        }

        (IReadOnlyList<CustomFieldColumnInfo> columns, string? unavailable) =
            await LoadPhysicalColumnsAsync(table, mappedByColumn, usedByColumn, cancellationToken);

        // Supported stays true even when columns could not be loaded, and ColumnsUnavailableReason
        // then says why; operands with a null data type default to "text".
        return new CustomFieldSourceMetadata
        {
            EntityName = entityName,
            TableName = table ?? string.Empty,
            Supported = true,
            Columns = columns,
            Navigations = BuildNavigations(entityType),
            Operands = BuildOperands(
                entityType,
                customFields.Select(r => (r.FieldName.Trim(), r.Label, r.SourceKind.Trim(), (r.DataType ?? "text").Trim()))),
            ColumnsUnavailableReason = unavailable
        };
    }

    /// <inheritdoc />
    public async Task<IReadOnlySet<string>> GetPhysicalColumnNamesAsync(string entityName, CancellationToken cancellationToken = default)
    {
        // Reuses the type lookup, so the set is empty whenever the entity, its table or the
        // catalog read fails.
        var columns = await GetColumnTypesAsync(entityName, cancellationToken);
        return columns.Keys.ToHashSet(System.StringComparer.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, CustomFieldColumnType>> GetColumnTypesAsync(string entityName, CancellationToken cancellationToken = default)
    {
        var empty = new Dictionary<string, CustomFieldColumnType>(System.StringComparer.OrdinalIgnoreCase);

        // A null entity type flows through GetStoreObjectName as a null table name.
        string? table = GetStoreObjectName(FindEntityType(entityName));
        if (table == null)
        {
            return empty;
        }

        List<DbColumnInfoDB> records;
        try
        {
            records = await QueryCatalogAsync(table, cancellationToken);
        }
        catch
        {
            // An unmapped/unreachable table just means no type information to offer.
            return empty;
        }

        var columns = new Dictionary<string, CustomFieldColumnType>(System.StringComparer.OrdinalIgnoreCase);
        foreach (DbColumnInfoDB r in records)
        {
            // Example: type " NVARCHAR " with length 50 gives ("nvarchar", 50), and a length of 0
            // or -1 gives null. Names that match after trimming overwrite each other.
            columns[r.ColumnName.Trim()] = new CustomFieldColumnType(
                (r.DataType ?? string.Empty).Trim().ToLowerInvariant(),
                r.MaxLength is > 0 ? r.MaxLength : null);
        }

        return columns;
    }

    /// <summary>
    /// Lists the columns physically present on <paramref name="table"/> by reading the column catalog view.
    /// </summary>
    /// <returns>The columns plus a reason when the list could not be loaded; never throws.</returns>
    private async Task<(IReadOnlyList<CustomFieldColumnInfo> Columns, string? Unavailable)> LoadPhysicalColumnsAsync(
        string? table,
        IReadOnlyDictionary<string, string> mappedByColumn,
        IReadOnlyDictionary<string, string> usedByColumn,
        CancellationToken cancellationToken)
    {
        if (table == null)
        {
            return (System.Array.Empty<CustomFieldColumnInfo>(), "The entity is not mapped to a table.");
        }

        List<DbColumnInfoDB> records;
        try
        {
            records = await QueryCatalogAsync(table, cancellationToken);
        }
        catch (System.Exception ex)
        {
            // The exception message is passed through in the reason so the caller can show it.
            return (System.Array.Empty<CustomFieldColumnInfo>(), "The database column catalog could not be read: " + ex.Message);
        }

        // An empty catalog result is reported as unavailable rather than as a valid empty column
        // list.
        if (records.Count == 0)
        {
            return (System.Array.Empty<CustomFieldColumnInfo>(), $"No columns found for table '{table}'.");
        }

        var columns = records
            .Select(r =>
            {
                // Names are trimmed before lookup, and both maps compare case-insensitively, so
                // catalog "custname" matches the mapped column "CustName".
                string name = r.ColumnName.Trim();
                mappedByColumn.TryGetValue(name, out string? mappedTo);
                usedByColumn.TryGetValue(name, out string? usedBy);

                // The suggested and allowed types come from the raw native type, while NativeType
                // stores it trimmed and lowercased.
                return new CustomFieldColumnInfo
                {
                    Name = name,
                    DataType = CustomFieldTypeRules.SuggestDataType(r.DataType),
                    AllowedDataTypes = CustomFieldTypeRules.AllowedDataTypesFor(r.DataType),
                    NativeType = r.DataType?.Trim().ToLowerInvariant(),
                    MaxLength = r.MaxLength,
                    Nullable = IsNullableFlag(r.IsNullable),
                    Mapped = mappedTo != null,
                    MappedTo = mappedTo,
                    InUse = usedBy != null,
                    UsedBy = usedBy
                };
            })
            .OrderBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A null reason signals that the column list loaded successfully.
        return (columns, null);
    }

    /// <summary>
    /// Reads the column catalog view, preferring the rows the active tenant schema belongs to.
    /// The view spans schemas, so falling back to whatever rows it yields handles databases that
    /// do not expose a schema column at all.
    /// </summary>
    private async Task<List<DbColumnInfoDB>> QueryCatalogAsync(string table, CancellationToken cancellationToken)
    {
        // Filters only on table name, so same-named tables from every schema come back.
        List<DbColumnInfoDB> all = await beasContext.DbColumns
            .AsNoTracking()
            .Where(c => c.TableName == table)
            .ToListAsync(cancellationToken);

        // Example: for tenant "acme", rows from schemas "acme" and "dbo" narrow to the acme rows;
        // if no schema matches after trimming, all rows are returned.
        string tenant = tenantProvider.GetTenantId();
        List<DbColumnInfoDB> scoped = all
            .Where(r => string.Equals(r.SchemaName?.Trim(), tenant, System.StringComparison.OrdinalIgnoreCase))
            .ToList();

        return scoped.Count > 0 ? scoped : all;
    }

    /// <summary>
    /// Formula operands: the entity's scalar properties plus the custom fields stored in own columns.
    /// </summary>
    private static IReadOnlyList<CustomFieldFormulaOperand> BuildOperands(
        IEntityType entityType,
        IEnumerable<(string fieldName, string label, string sourceKind, string dataType)> customFields)
    {
        // Model operands use property names, not column names, and get their type from the CLR
        // type.
        var operands = entityType.GetProperties()
            .Where(p => !p.IsShadowProperty())
            .Select(p => new CustomFieldFormulaOperand
            {
                Name = p.Name,
                DataType = DataTypeForClrType(p.ClrType)
            })
            .ToList();

        // Columns that already carry a custom field are also usable as operands.
        operands.AddRange(customFields
            .Where(f => string.Equals(f.sourceKind, "OwnColumn", System.StringComparison.Ordinal))
            .Select(f => new CustomFieldFormulaOperand
            {
                Name = f.fieldName,
                DataType = f.dataType,
                Label = f.label
            }));

        // Grouping keeps the first entry, so a model property beats a custom field whose name
        // differs only in case; property "Ref" and field "REF" keep "Ref" with no label.
        return operands
            .GroupBy(o => o.Name, System.StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(o => o.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The entity's navigations, each with the scalar properties of its target entity.
    /// </summary>
    private static IReadOnlyList<CustomFieldNavigationInfo> BuildNavigations(IEntityType entityType)
    {
        var results = new List<CustomFieldNavigationInfo>();

        foreach (INavigation navigation in entityType.GetNavigations())
        {
            IEntityType targetType = navigation.TargetEntityType;

            // Target columns hold the column name in NativeType and leave the length, mapped and
            // in-use flags unset, unlike catalog columns.
            var columns = targetType.GetProperties()
                .Where(p => !p.IsShadowProperty())
                .Select(p => new CustomFieldColumnInfo
                {
                    Name = p.Name,
                    DataType = DataTypeForClrType(p.ClrType),
                    AllowedDataTypes = CustomFieldTypeRules.AllowedDataTypesLike(DataTypeForClrType(p.ClrType)),
                    NativeType = p.GetColumnName(),
                    Nullable = p.IsNullable
                })
                .OrderBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
                .ToList();

            results.Add(new CustomFieldNavigationInfo
            {
                Name = navigation.Name,
                TargetEntity = targetType.ClrType.Name,
                IsCollection = navigation.IsCollection,
                Columns = columns
            });
        }

        // Navigations are returned sorted case-insensitively by name, just as their columns are.
        return results
            .OrderBy(n => n.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private IEntityType? FindEntityType(string entityName)
    {
        System.Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        // Null when the registry does not know the name or the model has no entity type for that
        // CLR type.
        return clrType != null ? beasContext.Model.FindEntityType(clrType) : null;
    }

    /// <summary>
    /// The physical object an entity is stored in – table first, then view for read-only entities.
    /// </summary>
    private static string? GetStoreObjectName(IEntityType? entityType)
        => entityType?.GetTableName() ?? entityType?.GetViewName();

    /// <summary>
    /// Only "YES" or "TRUE" mean nullable, ignoring case and surrounding spaces, so " yes " is true
    /// and null or "NO" is false.
    /// </summary>
    private static bool IsNullableFlag(string? value)
    {
        string trimmed = (value ?? string.Empty).Trim();
        return trimmed.Equals("YES", System.StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("TRUE", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Logical data type for a CLR property type.
    /// </summary>
    private static string DataTypeForClrType(System.Type clrType)
        => CustomFieldTypeRules.DataTypeForClrType(clrType);
}
