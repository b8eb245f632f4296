/*
 * Builds read-only metadata for an editor of user-defined fields by combining the EF Core model,
 * the stored custom-field definitions, the linked user-field definitions and the live database
 * column catalog. An entity name is resolved through CustomFieldEntityRegistry to a CLR type, then
 * to an EF entity type, and that type's table or view name drives every catalog and user-field
 * lookup. GetSourcesAsync is the main path: it indexes mapped properties, custom fields and linked
 * user fields by column name, case-insensitively, and LoadPhysicalColumnsAsync joins them onto
 * each catalog row. Catalog queries depend on the tenant id and provider name from TenantProvider.
 * Catalog read failures become an empty result or a reason string instead of an exception.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

/// <summary>
/// Read-only metadata used by the user-defined-fields editor: which columns a host
/// exposes, and which of those are already used by user-defined fields.
/// </summary>
public class CustomFieldMetadataService : ICustomFieldMetadataService
{
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Supplies the tenant id and provider name that QueryCatalogAsync uses to pick schema rows.
    /// </summary>
    private readonly TenantProvider tenantProvider;
    private readonly IPermissionRegistry permissionRegistry;

    public CustomFieldMetadataService(
        BeasDbContext beasContext, TenantProvider tenantProvider, IPermissionRegistry permissionRegistry)
    {
        this.beasContext = beasContext;
        this.tenantProvider = tenantProvider;
        this.permissionRegistry = permissionRegistry;
    }

    /// <summary>
    /// Produces one entry per registry catalog entry, in catalog order, and reads only the model,
    /// not the database. Entries the model does not know are still returned, with an empty table
    /// name, no key fields and no permission resource.
    /// </summary>
    public async Task<IReadOnlyList<CustomFieldEntityInfo>> GetEntitiesAsync(CancellationToken cancellationToken = default)
    {
        var entities = new List<CustomFieldEntityInfo>();
        foreach (var (entityName, displayName, icon) in CustomFieldEntityRegistry.Catalog)
        {
            var entityType = FindEntityType(entityName);
            // Null when the entity type is unknown or keyless. Grid values then need one to four
            // key properties: a five-part composite key or a keyless type gives false.
            var key = entityType?.FindPrimaryKey()?.Properties;

            entities.Add(new CustomFieldEntityInfo
            {
                EntityName = entityName,
                DisplayName = displayName,
                Icon = icon,
                // A definition on a type the model does not know could never be materialised.
                Supported = entityType is not null,
                TableName = GetStoreObjectName(entityType) ?? string.Empty,
                GridValuesSupported = key is not null && key.Count > 0 && key.Count <= 4,
                KeyFields = key?.Select(p => p.Name).ToList() ?? new List<string>(),
                PermissionResource = entityType is null
                    ? null
                    : permissionRegistry.GetResourceForType(entityType.ClrType)
            });
        }

        return await Task.FromResult(entities);
    }

    public async Task<CustomFieldSourceMetadata> GetSourcesAsync(
        string entityName, CancellationToken cancellationToken = default)
    {
        var entityType = FindEntityType(entityName);
        // An unresolvable name returns before any database query, with no columns, navigations or
        // operands.
        if (entityType is null)
        {
            return new CustomFieldSourceMetadata
            {
                EntityName = entityName,
                Supported = false,
                ColumnsUnavailableReason = $"'{entityName}' has no mapped database entity, so its columns cannot be listed."
            };
        }
        var table = GetStoreObjectName(entityType);

        // Maps column name to property name, skipping shadow properties and properties without a
        // column. Keys are case-insensitive, so catalog rows in a different case still match.
        var mappedByColumn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in entityType.GetProperties().Where(p => !p.IsShadowProperty()))
        {
            var column = property.GetColumnName();
            if (column is not null)
                mappedByColumn[column] = property.Name;
        }

        var customFields = await beasContext.CustomFields.AsNoTracking()
            .Where(x => x.EntityName == entityName)
            .Select(r => new { r.FieldName, r.Label, r.SourceKind, r.SourceColumn, r.DataType })
            .ToListAsync(cancellationToken);

        var usedByColumn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Only OwnColumn definitions with a non-blank column occupy a physical column. SourceKind
        // is trimmed but compared case-sensitively. If two definitions name the same column, the
        // later row overwrites the earlier one. The value is the trimmed label, or the trimmed
        // field name when the label is blank: a label of "  Weight " gives "Weight".
        foreach (var field in customFields
                     .Where(r => r.SourceKind.Trim() == "OwnColumn"
                                 && !string.IsNullOrWhiteSpace(r.SourceColumn)))
        {
            usedByColumn[field.SourceColumn.Trim()] = string.IsNullOrWhiteSpace(field.Label)
                ? field.FieldName.Trim()
                : field.Label.Trim();
        }

        // Without a table there is nothing to join user fields to, so no user-field query is made.
        var linkedByColumn = table is null
            ? new Dictionary<string, string>()
            : await LinkedUserFieldsOfTableAsync(table, cancellationToken);

        var (columns, columnsUnavailableReason) = await LoadPhysicalColumnsAsync(
            table, mappedByColumn, usedByColumn, linkedByColumn, cancellationToken);

        // Supported stays true even when the catalog could not be read; in that case Columns is
        // empty and ColumnsUnavailableReason explains why.
        return new CustomFieldSourceMetadata
        {
            EntityName = entityName,
            TableName = table ?? string.Empty,
            Supported = true,
            Columns = columns,
            Navigations = BuildNavigations(entityType),
            Operands = BuildOperands(entityType, customFields
                .Select(r => (r.FieldName.Trim(), r.Label, r.SourceKind.Trim(), (r.DataType ?? "text").Trim()))),
            ColumnsUnavailableReason = columnsUnavailableReason
        };
    }

    /// <summary>
    /// Returns the same names as GetColumnTypesAsync, so the set is empty for an unknown entity or
    /// an unreadable catalog.
    /// </summary>
    public async Task<IReadOnlySet<string>> GetPhysicalColumnNamesAsync(
        string entityName, CancellationToken cancellationToken = default)
    {
        var columns = await GetColumnTypesAsync(entityName, cancellationToken);
        return columns.Keys.ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Any catalog exception is swallowed and gives an empty map. Keys are trimmed column names.
    /// The type is trimmed and lower-cased, and the length is kept only when positive: 0 or -1
    /// becomes null. A name repeated across rows keeps its last row, which can happen when
    /// QueryCatalogAsync falls back to every schema.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, CustomFieldColumnType>> GetColumnTypesAsync(
        string entityName, CancellationToken cancellationToken = default)
    {
        var empty = new Dictionary<string, CustomFieldColumnType>(StringComparer.OrdinalIgnoreCase);
        var table = GetStoreObjectName(FindEntityType(entityName));
        if (table is null)
            return empty;

        List<DbColumnInfoDB> rows;
        try
        {
            rows = await QueryCatalogAsync(table, cancellationToken);
        }
        catch
        {
            return empty;
        }

        var byName = new Dictionary<string, CustomFieldColumnType>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            byName[row.ColumnName.Trim()] = new CustomFieldColumnType(
                (row.DataType ?? string.Empty).Trim().ToLowerInvariant(),
                row.MaxLength is > 0 ? row.MaxLength : null);
        }
        return byName;
    }

    /// <summary>
    /// The entity's columns as the database catalog reports them. Returns a reason
    /// instead of throwing when the catalog cannot be read.
    /// </summary>
    private async Task<(IReadOnlyList<CustomFieldColumnInfo> Columns, string? Reason)> LoadPhysicalColumnsAsync(
        string? table,
        IReadOnlyDictionary<string, string> mappedByColumn,
        IReadOnlyDictionary<string, string> usedByColumn,
        IReadOnlyDictionary<string, string> linkedByColumn,
        CancellationToken cancellationToken)
    {
        // Checked before the catalog query, so an entity mapped to neither a table nor a view
        // never reaches the database.
        if (table is null)
            return (Array.Empty<CustomFieldColumnInfo>(), "The entity is not mapped to a table.");

        List<DbColumnInfoDB> rows;
        try
        {
            rows = await QueryCatalogAsync(table, cancellationToken);
        }
        catch (Exception ex)
        {
            // The exception message is passed to the editor as the reason; the empty column list
            // still lets the rest of the sources metadata be returned.
            return (Array.Empty<CustomFieldColumnInfo>(), $"The database column catalog could not be read: {ex.Message}");
        }
        if (rows.Count == 0)
            return (Array.Empty<CustomFieldColumnInfo>(), $"No columns found for table '{table}'.");

        // Each row is looked up by its trimmed name in the three indexes, and a missing key leaves
        // the matching value null. The result is sorted by name, ignoring case.
        IReadOnlyList<CustomFieldColumnInfo> columns = rows
            .Select(r =>
            {
                var name = r.ColumnName.Trim();
                mappedByColumn.TryGetValue(name, out var mappedTo);
                usedByColumn.TryGetValue(name, out var usedBy);
                linkedByColumn.TryGetValue(name, out var linkedTo);
                return new CustomFieldColumnInfo
                {
                    Name = name,
                    DataType = CustomFieldTypeRules.SuggestDataType(r.DataType),
                    AllowedDataTypes = CustomFieldTypeRules.AllowedDataTypesFor(r.DataType),
                    NativeType = r.DataType?.Trim().ToLowerInvariant(),
                    MaxLength = r.MaxLength,
                    Nullable = IsNullableFlag(r.IsNullable),
                    Mapped = mappedTo is not null,
                    MappedTo = mappedTo,
                    InUse = usedBy is not null,
                    UsedBy = usedBy,
                    LinkedTo = linkedTo
                };
            })
            .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return (columns, null);
    }

    public async Task<IReadOnlyDictionary<string, string>> GetLinkedUserFieldsAsync(
        string entityName, CancellationToken cancellationToken = default)
    {
        var table = GetStoreObjectName(FindEntityType(entityName));
        return table is null
            ? new Dictionary<string, string>()
            : await LinkedUserFieldsOfTableAsync(table, cancellationToken);
    }

    /// <summary>
    /// The user-defined fields of one table that link to another object, keyed by
    /// their column name.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> LinkedUserFieldsOfTableAsync(
        string table, CancellationToken cancellationToken)
    {
        // The database filter keeps rows with any link column set, then LinkTargetOf drops rows
        // whose set values are all blank. Keys are "U_" plus the trimmed alias, compared ignoring
        // case. ToDictionary throws if two aliases differ only in case.
        return (await beasContext.UserFieldDefinitions.AsNoTracking()
                .Where(f => f.TableId == table
                            && (f.LinkedTable != null || f.LinkedUdo != null || f.LinkedSystemObject != null || f.LinkedThirdPartyTable != null))
                .ToListAsync(cancellationToken))
            .Where(f => LinkTargetOf(f) is not null)
            .ToDictionary(
                f => "U_" + f.AliasId.Trim(),
                f => LinkTargetOf(f)!,
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Picks the first non-blank trimmed target in a fixed order: table, UDO, third-party table,
    /// system object. This differs from the filter order above. Example: a LinkedTable of "  " and
    /// a LinkedUdo of "Obj" give "Obj".
    /// </summary>
    private static string? LinkTargetOf(UserFieldDefinitionDB field)
        => new[] { field.LinkedTable, field.LinkedUdo, field.LinkedThirdPartyTable, field.LinkedSystemObject }
            .Select(target => target?.Trim())
            .FirstOrDefault(target => !string.IsNullOrEmpty(target));

    /// <summary>
    /// Reads the live database's own catalog for one table or view. On HANA the tenant
    /// schema (in either spelling) is tried first; otherwise the rows of the tenant's
    /// schema are preferred, and when none match, every row for the table is returned.
    /// </summary>
    private async Task<List<DbColumnInfoDB>> QueryCatalogAsync(string table, CancellationToken cancellationToken)
    {
        // Kept as an unexecuted query, so each branch below adds its own filter and runs it
        // separately.
        var columns = beasContext.DbColumns.AsNoTracking().Where(c => c.TableName == table);
        var tenant = tenantProvider.GetTenantId();

        // On HANA the schema is matched in SQL against the tenant id as given and against its
        // upper-case form. When neither matches, the general path below runs.
        if (tenantProvider.GetProvider() == "HANA")
        {
            var unquotedSchema = tenant.ToUpperInvariant();
            var matched = await columns
                .Where(c => c.SchemaName == tenant || c.SchemaName == unquotedSchema)
                .ToListAsync(cancellationToken);
            if (matched.Count > 0)
                return matched;
        }

        // Loads every row for the table and keeps those whose trimmed schema equals the tenant,
        // ignoring case. If none match, all rows are returned, and these may repeat column names
        // from other schemas.
        var all = await columns.ToListAsync(cancellationToken);
        var sameTenant = all.Where(r => string.Equals(r.SchemaName?.Trim(), tenant, StringComparison.OrdinalIgnoreCase)).ToList();
        return sameTenant.Count > 0 ? sameTenant : all;
    }

    /// <summary>
    /// Lists, for each navigation, the target's non-shadow properties with types derived from their
    /// CLR types. NativeType holds the column name here, not a database type, and MaxLength is
    /// never set. Navigations and their columns are each sorted by name, ignoring case.
    /// </summary>
    private static IReadOnlyList<CustomFieldNavigationInfo> BuildNavigations(IEntityType entityType)
    {
        var navigations = new List<CustomFieldNavigationInfo>();
        foreach (var navigation in entityType.GetNavigations())
        {
            var target = navigation.TargetEntityType;
            var columns = target.GetProperties()
                .Where(p => !p.IsShadowProperty())
                .Select(p => new CustomFieldColumnInfo
                {
                    Name = p.Name,
                    DataType = DataTypeForClrType(p.ClrType),
                    AllowedDataTypes = CustomFieldTypeRules.AllowedDataTypesLike(DataTypeForClrType(p.ClrType)),
                    NativeType = p.GetColumnName(),
                    Nullable = p.IsNullable
                })
                .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            navigations.Add(new CustomFieldNavigationInfo
            {
                Name = navigation.Name,
                TargetEntity = target.ClrType.Name,
                IsCollection = navigation.IsCollection,
                Columns = columns
            });
        }

        return navigations.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Entity properties are added before OwnColumn custom fields, and duplicates are removed by
    /// name ignoring case, keeping the first. A property "Weight" and a field "weight" therefore
    /// yield only the property, without a label. SourceKind arrives already trimmed, so the
    /// comparison is ordinal.
    /// </summary>
    private static IReadOnlyList<CustomFieldFormulaOperand> BuildOperands(
        IEntityType entityType,
        IEnumerable<(string FieldName, string? Label, string SourceKind, string DataType)> customFields)
    {
        var operands = entityType.GetProperties()
            .Where(p => !p.IsShadowProperty())
            .Select(p => new CustomFieldFormulaOperand { Name = p.Name, DataType = DataTypeForClrType(p.ClrType) })
            .ToList();
        operands.AddRange(customFields
            .Where(f => string.Equals(f.SourceKind, "OwnColumn", StringComparison.Ordinal))
            .Select(f => new CustomFieldFormulaOperand { Name = f.FieldName, DataType = f.DataType, Label = f.Label }));

        return operands
            .GroupBy(o => o.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Returns null when the registry cannot resolve the name or when the EF model has no entity
    /// for the resolved type.
    /// </summary>
    private IEntityType? FindEntityType(string entityName)
    {
        var clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        return clrType is null ? null : beasContext.Model.FindEntityType(clrType);
    }

    /// <summary>
    /// The table name takes precedence; the view name is used only for view-mapped entities, and
    /// null means neither.
    /// </summary>
    private static string? GetStoreObjectName(IEntityType? entityType)
        => entityType?.GetTableName() ?? entityType?.GetViewName();

    /// <summary>
    /// Only "YES" or "TRUE", trimmed and ignoring case, count as nullable. Null, "no" or "1" give
    /// false.
    /// </summary>
    private static bool IsNullableFlag(string? value)
    {
        var normalized = (value ?? string.Empty).Trim();
        return normalized.Equals("YES", StringComparison.OrdinalIgnoreCase)
               || normalized.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
    }

    private static string DataTypeForClrType(Type clrType) => CustomFieldTypeRules.DataTypeForClrType(clrType);
}
