using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using BeasBusiness.Data;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

public class CustomFieldProjectionService : ICustomFieldProjectionService
{
    private readonly BeasDbContext beasContext;
    private readonly CustomFieldModelState modelState;
    private readonly TenantProvider tenantProvider;
    private readonly IEnumerable<IGridColumnProvider> columnProviders;
    private readonly IPermissionRegistry permissionRegistry;
    private readonly IServiceScopeFactory scopeFactory;
    private readonly CustomFieldDiagnostics diagnostics;
    private readonly ICustomFieldMetadataService metadataService;
    private readonly ISapServiceLayerClient? sapClient;


    public CustomFieldProjectionService(BeasDbContext beasContext, CustomFieldModelState modelState, TenantProvider tenantProvider, IEnumerable<IGridColumnProvider> columnProviders, IPermissionRegistry permissionRegistry, IServiceScopeFactory scopeFactory, CustomFieldDiagnostics diagnostics, ICustomFieldMetadataService metadataService, ISapServiceLayerClient? sapClient = null)
    {
        this.beasContext = beasContext;
        this.modelState = modelState;
        this.tenantProvider = tenantProvider;
        this.columnProviders = columnProviders;
        this.permissionRegistry = permissionRegistry;
        this.scopeFactory = scopeFactory;
        this.diagnostics = diagnostics;
        this.metadataService = metadataService;
        this.sapClient = sapClient;
    }

    /// <summary>How many records the dynamic-model probe reads.</summary>
    internal const int DefinitionSampleRows = 1_000;

    /// <summary>
    /// How many keys one page read may ask about. Above this the query's parameter
    /// count is unbounded, so the request is refused rather than sent.
    /// </summary>
    internal const int MaxPageKeys = 5_000;

    private string TenantId => tenantProvider.GetTenantId();

    /// <summary>
    /// What this tenant's dynamic members could not be built with, recorded as page and
    /// table-designer requests read them. An entity absent from the result has no
    /// failure recorded — it was resolved, or not attempted, without error.
    /// </summary>
    public IReadOnlyList<CustomFieldDiagnostic> GetDiagnostics(string entityName) =>
        diagnostics.GetForEntity(TenantId, entityName);

    /// <summary>
    /// The field definitions for an entity, ordered by FieldId. Read fresh from the
    /// database rather than derived from the model: an aggregation added after the
    /// model was built must still surface without a rebuild.
    /// </summary>
    public async Task<IReadOnlyList<ResolvedCustomColumn>> GetColumnsForEntityAsync(string entityName, CancellationToken cancellationToken = default)
    {
        // Ordered by FieldId explicitly — a field removed and re-added gets a higher id.
        // When two records share a field name, the lower FieldId is the member that was
        // built, so it is the one storage types and formula references must come from.
        if (!modelState.HasTenant(TenantId))
        {
            // The snapshot is taken only once per tenant here, so WithStorageTypes below has
            // shadow types to overlay on the first request.
            await RefreshShadowSnapshotAsync(cancellationToken);
        }

        List<ResolvedCustomColumn> rows = await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.EntityName == entityName)
            .OrderBy(x => x.FieldId)
            .Select(x => new ResolvedCustomColumn
            {
                FieldName = x.FieldName.Trim(),
                Label = x.Label ?? x.FieldName,
                SourceKind = x.SourceKind.Trim(),
                DataType = (x.DataType ?? "text").ToLower(),
                DefaultVisible = x.Visible == 1,
                VisibleInEditView = x.VisibleInEditView == 1,
                FieldId = x.FieldId,
                Editable = x.Editable == 1,
                SourceColumn = x.SourceColumn,
                RelatedNav = x.RelatedNav,
                Aggregation = x.Aggregation,
                Formula = x.Formula,
            })
            .ToListAsync(cancellationToken);

        // An entity whose columns are provided by code rather than BEASCustomField
        // contributes those instead — its catalogue has no recorded definitions.
        Dictionary<string, ResolvedCustomColumn> byField = WithStorageTypes(entityName, rows)
            .GroupBy(c => c.FieldName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        // Providers are matched to the entity by name without regard to case.
        foreach (IGridColumnProvider provider in ProvidersFor(entityName))
        {
            foreach (ResolvedCustomColumn column in provider.GetColumns())
            {
                // A provider's column replaces a recorded definition of the same name, compared
                // case-insensitively, so the provider's definition is the one served.
                byField[column.FieldName] = column;
            }
        }

        // Provider columns often carry FieldId 0, so they sort after every recorded definition and
        // then by name; recorded fields keep their FieldId order.
        return byField.Values.OrderBy(c => c.FieldId == 0 ? int.MaxValue : c.FieldId).ThenBy(c => c.FieldName).ToList();
    }

    /// <summary>
    /// Re-reads the tenant's shadow-column definitions into <see cref="CustomFieldModelState"/>.
    /// The OnModelCreating pass applies that snapshot when the model is (re)built, rather than
    /// querying the tenant's database mid-construction.
    /// </summary>
    public async Task RefreshShadowSnapshotAsync(CancellationToken cancellationToken = default)
    {
        var defs = await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.SourceKind == "OwnColumn")
            .Select(x => new { x.EntityName, x.FieldName, x.SourceColumn, x.DataType })
            .ToListAsync(cancellationToken);

        Dictionary<Type, IReadOnlyList<ShadowColumnDef>> snapshot = new();
        // Definitions are grouped per entity name; a name the registry cannot resolve to a CLR
        // type contributes no shadow columns.
        foreach (var group in defs.GroupBy(x => x.EntityName))
        {
            Type? clrType = CustomFieldEntityRegistry.ResolveClrType(group.Key);
            if (clrType is null)
            {
                continue;
            }

            // A shadow column for a property the model already declares would be shadowed
            // silently (EF keeps the declared one), so those are skipped.
            IReadOnlyDictionary<string, CustomFieldColumnType> columnTypes =
                await metadataService.GetColumnTypesAsync(group.Key, cancellationToken);

            List<ShadowColumnDef> columns = ShadowColumnsFor(
                beasContext.Model.FindEntityType(clrType),
                columnTypes,
                group.Select(g => (g.FieldName, g.SourceColumn, g.DataType)));
            // An entity with no usable column is left out of the snapshot altogether rather than
            // stored with an empty list.
            if (columns.Count > 0)
            {
                snapshot[clrType] = columns;
            }
        }

        // The whole tenant snapshot is replaced, so an entity whose definitions were all removed
        // loses its shadow columns.
        modelState.SetTenantShadowColumns(TenantId, snapshot);
    }

    /// <summary>
    /// Confirms an entity's BEASCustomField catalogue is internally consistent for
    /// the async read path — the entity must be mapped, and a Related definition must
    /// name a navigation and column the model has.
    ///
    /// Everything here is decidable without reading a row: table and column existence
    /// from the model, navigations likewise. What it cannot see — a type mismatch —
    /// still fails at read time and is recorded in <see cref="GetDiagnostics"/>.
    /// </summary>
    public async Task ValidateCatalogIntegrityAsync(string entityName, CancellationToken cancellationToken = default)
    {
        if (!CustomFieldEntityRegistry.IsSupported(entityName))
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Entity '{entityName}' is not supported for custom fields.");
        }

        // IsSupported has just passed, so the registry is assumed to resolve the type here.
        Type clrType = CustomFieldEntityRegistry.ResolveClrType(entityName)!;
        IEntityType? entityType = beasContext.Model.FindEntityType(clrType)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Entity '{entityName}' is not mapped.");

        List<CustomFieldDB> definitions = await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.EntityName == entityName && x.SourceKind == "Related")
            .ToListAsync(cancellationToken);

        // Every Related definition is checked and all problems are reported together in one
        // message, rather than stopping at the first.
        List<string> problems = definitions.Select(row => RelatedDefinitionError(entityType, entityName, row)).OfType<string>().ToList();

        if (problems.Count > 0)
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", problems));
        }
    }

    /// <summary>
    /// Resolves the projected custom fields for a page of records, keyed by the record key.
    /// Values are loosely typed scalars (string/int/decimal/…) or null.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, Dictionary<string, object?>>> ResolveValuesAsync(
        string entityName,
        IReadOnlyList<string> keys,
        IReadOnlyList<string>? fields = null,
        CancellationToken cancellationToken = default)
    {
        // A page is one page — it is not a bulk read. An unbounded key list becomes an
        // unbounded parameter count; refusing it keeps every screen honest about what
        // it asks for.
        if (keys.Count > MaxPageKeys)
        {
            throw new FieldValidationException([new FieldError(
                "Keys", FieldRule.Range) { Max = MaxPageKeys }]);
        }

        // Duplicate keys collapse to one entry, compared ordinally, so a key repeated on the page
        // still maps to a single value dictionary.
        Dictionary<string, Dictionary<string, object?>> result = keys
            .Distinct(StringComparer.Ordinal)
            .ToDictionary(k => k, _ => new Dictionary<string, object?>(), StringComparer.Ordinal);

        // An empty page returns before any definition is read.
        if (keys.Count == 0)
        {
            return result;
        }

        // The page's keys in their original shapes, grouped by trimmed form, so each
        // resolved value is handed back under every key the page holds it for.
        ILookup<string, string> originalsByRowKey = keys.ToLookup(CustomFieldKeyFilter.NormaliseRowKey, StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<ResolvedCustomColumn> columns = await GetColumnsForEntityAsync(entityName, cancellationToken);
        IReadOnlyList<ResolvedCustomColumn> allColumns = columns;
        if (fields is { Count: > 0 })
        {
            // An empty or null field list means every column; a non-empty one keeps only the named
            // columns, case-insensitively.
            columns = columns.Where(c => fields.Contains(c.FieldName, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        if (clrType is not null)
        {
            // Identifying by the declared keys rather than the literal "Code" column.
            IReadOnlyList<CustomFieldKeyProperty> keyProperties =
                CustomFieldKeyFilter.RowKeyPropertiesOf(beasContext.Model.FindEntityType(clrType));

            // A fixed-shape query filters by position, so a page with no resolvable key
            // must not fall through to one — that would attach some unrelated row's values.
            IReadOnlyList<LambdaExpression> filters = CustomFieldKeyFilter.ForPages(clrType, keyProperties, keys);
            // Only when at least one filter was built does the projected query run; otherwise the
            // page gets provider values alone.
            if (filters.Count > 0)
            {
                CustomFieldReadResult projected = await ReadProjectedAsync(entityName, clrType, filters, keyProperties, columns, cancellationToken, allColumns);

                foreach ((string rowKey, Dictionary<string, object?> fieldValues) in projected.ValuesByRowKey)
                {
                    foreach ((string fieldName, object? value) in fieldValues)
                    {
                        foreach (string original in originalsByRowKey[CustomFieldKeyFilter.NormaliseRowKey(rowKey)])
                        {
                            result[original][fieldName] = value;
                        }
                    }
                }
            }
        }

        // Provider-resolved columns, asked for in chunks of keys, keeping identifier and
        // provider failures apart — a record the provider cannot value is not a broken SELECT.
        await ReadProviderColumnsAsync(entityName, columns, keys.Cast<object>().ToList(), (rowKey, fieldName, value) =>
        {
            foreach (string original in originalsByRowKey[CustomFieldKeyFilter.NormaliseRowKey(rowKey)])
            {
                result[original][fieldName] = value;
            }
        }, cancellationToken);

        return result;
    }

    public IReadOnlyList<string> GetKeyPropertyNames(string entityName)
    {
        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        // An unknown entity or one without a primary key yields an empty list rather than an
        // error.
        IKey? key = clrType == null ? null : beasContext.Model.FindEntityType(clrType)?.FindPrimaryKey();
        return key?.Properties.Select(p => p.Name).ToList() ?? new List<string>();
    }

    public string? GetPermissionResourceForEntity(string entityName)
    {
        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        return clrType is null ? null : permissionRegistry.GetResourceForType(clrType);
    }

    public async Task<Dictionary<string, object?>> GetRecordValuesAsync(
        string entityName,
        IReadOnlyDictionary<string, string> key,
        CancellationToken cancellationToken = default)
    {
        Dictionary<string, object?> result = new(StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<ResolvedCustomColumn> columns = await GetColumnsForEntityAsync(entityName, cancellationToken);

        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        IEntityType? entityType = clrType is null ? null : beasContext.Model.FindEntityType(clrType);
        // A key that does not match the primary key yields no filter, and the method then returns
        // an empty result.
        LambdaExpression? recordFilter = entityType is null ? null : CustomFieldKeyFilter.ForRecord(entityType, key);
        if (clrType is null || recordFilter is null)
        {
            return result;
        }

        // The edit view reads only what its tenant has chosen to present.
        List<ResolvedCustomColumn> editViewColumns = columns.Where(c => c.VisibleInEditView).ToList();

        // The tenant's own Related/OwnColumn/Formula fields in one projected query.
        CustomFieldReadResult projected = await ReadProjectedAsync(
            entityName, clrType, new[] { recordFilter }, Array.Empty<CustomFieldKeyProperty>(), editViewColumns, cancellationToken, columns);
        // The filter selects a single record, so only the first row's values are taken even if
        // more came back.
        foreach (Dictionary<string, object?> values in projected.ValuesByRowKey.Values.Take(1))
        {
            foreach ((string fieldName, object? value) in values)
            {
                result[fieldName] = value;
            }
        }

        // CodeProvider fields for this one record — resolved the same way the grid does.
        if (key.Count == 1)
        {
            List<object> providerKey = new(1) { key.Values.First() ?? string.Empty };
            await ReadProviderColumnsAsync(entityName, editViewColumns, providerKey, (_, fieldName, value) => result[fieldName] = value, cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// Persists the supplied custom-field values on one record. Only OwnColumn fields that
    /// are editable and visible in the edit view are written — a caller cannot touch a field
    /// the tenant did not define, and a stale form still cannot write a no-longer-editable one.
    /// Returns the names of the fields written.
    /// </summary>
    public async Task<IReadOnlyList<string>> SaveRecordValuesAsync(
        string entityName,
        IReadOnlyDictionary<string, string> key,
        IReadOnlyDictionary<string, object?> values,
        string? sapSessionId = null,
        CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ResolvedCustomColumn> columns = await GetColumnsForEntityAsync(entityName, cancellationToken);

        // Only fields present in the values are written; a field defined but not supplied is left
        // unchanged rather than cleared.
        List<ResolvedCustomColumn> writable = columns
            .Where(c => c.SourceKind == "OwnColumn" && c.Editable && c.VisibleInEditView && values.ContainsKey(c.FieldName))
            .ToList();

        // When nothing is writable, nothing is validated or saved and an empty list comes back,
        // even for an unsupported entity.
        if (writable.Count == 0)
        {
            return Array.Empty<string>();
        }

        Type clrType = CustomFieldEntityRegistry.ResolveClrType(entityName)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Entity '{entityName}' is not supported for custom fields.");

        IEntityType entityType = beasContext.Model.FindEntityType(clrType)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Entity '{entityName}' is not mapped.");

        // A column keeps its declared length wherever it lives. SAP's U_ fields carry their
        // length in the column itself; a shadow column takes it from the declaration, so
        // over-length text is refused here rather than failing inside the save.
        await EnsureWithinColumnLengthAsync(entityName, writable, values, cancellationToken);

        LambdaExpression recordFilter = CustomFieldKeyFilter.ForRecord(entityType, key)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException($"The supplied key does not match the primary key of '{entityName}'.");

        // A SAP table is written through its Service Layer, the same layer SAP itself uses.
        // Entities that live in BEAS's own tables keep the direct write — which needs no SAP
        // session at all.
        if (IsSapTable(entityType))
        {
            return await SaveThroughServiceLayerAsync(entityName, entityType, key, writable, values, sapSessionId);
        }

        return await SaveThroughModelAsync(entityName, clrType, recordFilter, writable, values, cancellationToken);
    }

    /// <summary>
    /// Runs one Formula or Related definition against a sample of the entity's rows.
    /// Null when it executes (or is of another kind); otherwise a description of the failure.
    /// </summary>
    public async Task<string?> TryExecuteDefinitionAsync(ResolvedCustomColumn column, string entityName, CancellationToken cancellationToken = default)
    {
        if (column.SourceKind != "Formula" && column.SourceKind != "Related")
        {
            return null;
        }

        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        if (clrType is null)
        {
            return null;
        }

        IReadOnlyList<ResolvedCustomColumn> columns = await GetColumnsForEntityAsync(entityName, cancellationToken);

        using ProjectionContextLease contextLease = LeaseProjectionContext();
        try
        {
            LambdaExpression value = CustomFieldExpressionBuilder.Build(clrType, column, FormulaOperands(columns));
            // SampleColumnAsync is generic over the entity type, so it is closed over the CLR type
            // and invoked through reflection.
            await (Task)SampleMethod.MakeGenericMethod(clrType).Invoke(null, new object[] { contextLease.Context, value, cancellationToken })!;
            return null;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            return CustomFieldDiagnostics.Describe(ex);
        }
    }

    /// <summary>
    /// Whether an entity's table is a SAP table rather than one of BEAS's own.
    /// </summary>
    private static bool IsSapTable(IEntityType entityType)
    {
        string? table = entityType.GetTableName();
        // A table without a name, such as a type mapped to a view or query, is treated as one of
        // BEAS's own.
        return table is not null && !table.StartsWith("BEAS", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes the user fields through the entity's Service Layer resource, addressed by its
    /// single-column key.
    /// </summary>
    private async Task<IReadOnlyList<string>> SaveThroughServiceLayerAsync(
        string entityName,
        IEntityType entityType,
        IReadOnlyDictionary<string, string> key,
        IReadOnlyList<ResolvedCustomColumn> writable,
        IReadOnlyDictionary<string, object?> values,
        string? sapSessionId)
    {
        // The entity's own Service Layer resource — Service Layer does not name an entity's
        // resource after its table.
        string container = CustomFieldEntityRegistry.ServiceLayerResourceFor(entityName)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                $"'{entityName}' is stored in a SAP table without a Service Layer resource, so its custom fields cannot be saved.");

        if (sapClient == null || string.IsNullOrEmpty(sapSessionId))
        {
            throw new InvalidOperationException(
                $"Custom fields of '{entityName}' are saved through the SAP Service Layer, and this session has none. " +
                "Sign in with your SAP user and password to save them.");
        }

        // Only user fields (U_) are written here. A standard column slipping through would
        // reach the Service Layer, which refuses it on grounds that mention nothing of
        // custom fields.
        ResolvedCustomColumn? userField = writable.FirstOrDefault(c => !c.SourceColumn.Trim().StartsWith("U_", StringComparison.OrdinalIgnoreCase));
        if (userField != null)
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                $"'{userField.SourceColumn}' is a standard SAP column of '{entityName}'; only user fields (U_) can be saved as custom fields.");
        }

        IReadOnlyList<IProperty> keyParts = entityType.FindPrimaryKey()?.Properties ?? Array.Empty<IProperty>();
        if (keyParts.Count != 1)
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                $"'{entityName}' does not have a single-column key, so it cannot be addressed in Service Layer.");
        }

        IProperty keyProperty = keyParts[0];
        // The key dictionary must hold the primary-key property, matched case-insensitively; First
        // throws when it does not.
        string keyText = key.First(k => string.Equals(k.Key, keyProperty.Name, StringComparison.OrdinalIgnoreCase)).Value ?? string.Empty;
        // A string key must be quoted in the address, and an apostrophe inside it doubled.
        // A numeric key travels unquoted.
        string keyToken = keyProperty.ClrType == typeof(string)
            ? $"'{Uri.EscapeDataString(keyText.Replace("'", "''"))}'"
            : Uri.EscapeDataString(keyText);

        // The provider's CLR type, the same one the value is written to the model's
        // shadow column as, so the two stores cannot disagree.
        Dictionary<string, object?> patch = writable.ToDictionary(
            c => c.SourceColumn.Trim(),
            c => CustomFieldValueConverter.ToClrValue(values[c.FieldName], CustomFieldExpressionBuilder.StorageTypeOf(c)));

        // The tenant and database come from the caller's SAP session.
        await sapClient.PatchAsync<Dictionary<string, object?>>($"{container}({keyToken})", patch, sapSessionId);

        return writable.Select(c => c.FieldName).ToList();
    }

    /// <summary>
    /// A custom field keeps whatever limit is declared for its column — SAP's U_ fields carry
    /// theirs in the column itself, and a shadow column takes it from the declaration. Checked
    /// here so over-length text is said to be over length rather than failing inside the save.
    /// </summary>
    private async Task EnsureWithinColumnLengthAsync(
        string entityName,
        IReadOnlyList<ResolvedCustomColumn> writable,
        IReadOnlyDictionary<string, object?> values,
        CancellationToken cancellationToken)
    {
        // The entity's own table columns, so a column without the U_ prefix is checked too.
        IReadOnlyDictionary<string, CustomFieldColumnType> columnTypes =
            await metadataService.GetColumnTypesAsync(entityName, cancellationToken);

        foreach (ResolvedCustomColumn column in writable)
        {
            string? text = CustomFieldValueConverter.TextOf(values[column.FieldName]);

            // A null value, a field without a source column, a column of unknown type, or a column
            // without a declared length is not checked.
            if (text is null
                || string.IsNullOrEmpty(column.SourceColumn)
                || !columnTypes.TryGetValue(column.SourceColumn, out CustomFieldColumnType declared)
                || declared.MaxLength is not { } max
                || text.Length <= max)
            {
                continue;
            }

            // The message names the field by its label when it has one, else by its field name.
            string label = string.IsNullOrEmpty(column.Label) ? column.FieldName : column.Label;
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                $"'{label}' allows at most {max} characters; {text.Length} were entered.");
        }
    }

    /// <summary>
    /// Writes the fields into the entity's shadow columns through the change tracker.
    /// </summary>
    private async Task<IReadOnlyList<string>> SaveThroughModelAsync(
        string entityName,
        Type clrType,
        LambdaExpression recordFilter,
        IReadOnlyList<ResolvedCustomColumn> writable,
        IReadOnlyDictionary<string, object?> values,
        CancellationToken cancellationToken)
    {
        using ProjectionContextLease contextLease = LeaseProjectionContext();
        BeasDbContext context = contextLease.Context;

        IEntityType entityType = context.Model.FindEntityType(clrType)
            ?? throw new global::System.ComponentModel.DataAnnotations.ValidationException($"Entity '{entityName}' is not mapped.");

        // LoadTrackedAsync is generic over the entity type, so it is closed over the CLR type and
        // invoked through reflection.
        object? loaded = await (Task<object?>)LoadTrackedMethod.MakeGenericMethod(clrType).Invoke(null, new object[] { context, recordFilter, cancellationToken })!;
        if (loaded is null)
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException($"No '{entityName}' record matches the supplied key.");
        }

        // The entity is tracked, so only the properties set below are marked modified and sent in
        // the update.
        EntityEntry entry = context.Entry(loaded);

        foreach (ResolvedCustomColumn column in writable)
        {
            // The leased context's model may still predate this field's shadow column; the save is
            // refused with a retry hint rather than writing to a missing property.
            if (entityType.FindProperty(column.FieldName) == null)
            {
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    $"Custom field '{column.FieldName}' is not available on the current model yet. Retry the save.");
            }

            // The provider's CLR type, rather than a mapping re-derived from the column name.
            entry.Property(column.FieldName).CurrentValue = CustomFieldValueConverter.ToClrValue(values[column.FieldName], CustomFieldExpressionBuilder.StorageTypeOf(column));
        }

        // All fields of the record are saved in one call.
        await context.SaveChangesAsync(cancellationToken);

        return writable.Select(c => c.FieldName).ToList();
    }

    /// <summary>
    /// The context a projected read or a save runs on: the request's own, or — when its model
    /// lacks the tenant's shadow columns — one from a fresh scope, disposed with the lease.
    /// </summary>
    private readonly struct ProjectionContextLease : IDisposable
    {
        private readonly IServiceScope? scope;

        public ProjectionContextLease(BeasDbContext context, IServiceScope? scope)
        {
            Context = context;
            this.scope = scope;
        }

        public BeasDbContext Context { get; }

        public void Dispose()
        {
            scope?.Dispose();
        }
    }

    private ProjectionContextLease LeaseProjectionContext()
    {
        // The request's context is reused whenever its model already has every shadow column in
        // the tenant's snapshot.
        if (!IsModelMissingShadowColumns())
        {
            return new ProjectionContextLease(beasContext, null);
        }

        IServiceScope scope = scopeFactory.CreateScope();
        try
        {
            TenantProvider scopedTenantProvider = scope.ServiceProvider.GetRequiredService<TenantProvider>();
            // The new scope's tenant is pinned to the current one so its context is built for the
            // same tenant's database and model.
            if (scopedTenantProvider.GetTenantId() != TenantId)
            {
                scopedTenantProvider.SetTenantOverride(TenantId);
            }

            return new ProjectionContextLease(scope.ServiceProvider.GetRequiredService<BeasDbContext>(), scope);
        }
        catch
        {
            scope.Dispose();
            throw;
        }
    }

    private bool IsModelMissingShadowColumns()
    {
        // The model counts as missing columns when any snapshot column has no property on a mapped
        // entity; entities the model does not map are ignored.
        foreach ((Type entityClrType, IReadOnlyList<ShadowColumnDef> columns) in modelState.GetTenantShadowColumns(TenantId))
        {
            IEntityType? entityType = beasContext.Model.FindEntityType(entityClrType);
            if (entityType != null && columns.Any(c => entityType.FindProperty(c.PropertyName) == null))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds and executes one query over the entity's CLR type, projecting every
    /// resolvable custom column for the rows the filters select. A column that cannot
    /// be built or read is recorded in the diagnostics rather than failing the page.
    /// </summary>
    private async Task<CustomFieldReadResult> ReadProjectedAsync(
        string entityName,
        Type clrType,
        IReadOnlyList<LambdaExpression> rowFilters,
        IReadOnlyList<CustomFieldKeyProperty> keyProperties,
        IReadOnlyList<ResolvedCustomColumn> columns,
        CancellationToken cancellationToken,
        IReadOnlyList<ResolvedCustomColumn>? formulaScope = null)
    {
        // A formula references the entity's custom fields by their name —
        // land_price_total = plots_area * paid_up_value — so its operands are resolved
        // against the definitions. The whole scope is visible, not just what is
        // projected: a field outside the projection is still a field a formula may reference.
        IReadOnlyDictionary<string, Type> fieldTypes = FormulaOperands(formulaScope ?? columns);

        List<CustomFieldProjection> projections = new();
        // Only projected columns are built; a column that cannot be built is recorded and left
        // out, so the rest of the page still reads.
        foreach (ResolvedCustomColumn column in columns.Where(c => c.IsProjected))
        {
            try
            {
                projections.Add(new CustomFieldProjection(column.FieldName, CustomFieldExpressionBuilder.Build(clrType, column, fieldTypes)));
            }
            catch (Exception ex)
            {
                diagnostics.RecordFailure(TenantId, entityName, column.FieldName, ex);
            }
        }

        // With nothing to project, no context is leased and no query runs.
        if (projections.Count == 0)
        {
            return new CustomFieldReadResult();
        }

        using ProjectionContextLease contextLease = LeaseProjectionContext();
        CustomFieldReadResult result = await CustomFieldValueReader.ReadAsync(
            contextLease.Context, clrType, rowFilters, keyProperties, projections, cancellationToken);

        // Each projected field either records its read failure or clears an earlier one, so
        // diagnostics reflect the latest read.
        foreach (CustomFieldProjection projection in projections)
        {
            if (result.Failures.TryGetValue(projection.FieldName, out Exception? failure))
            {
                diagnostics.RecordFailure(TenantId, entityName, projection.FieldName, failure);
            }
            else
            {
                diagnostics.Clear(TenantId, entityName, projection.FieldName);
            }
        }

        return result;
    }

    /// <summary>
    /// The scope a formula may reference fields from: every definition passed in, with
    /// its storage type. A list filtered to the page must never be what decides whether
    /// a field "exists", or a formula could flip truth between two computations of the
    /// same data.
    /// </summary>
    private static IReadOnlyDictionary<string, Type> FormulaOperands(IEnumerable<ResolvedCustomColumn> columns) =>
        CustomFieldExpressionBuilder.FormulaOperandsFrom(
            columns.Select(c => (c.FieldName, c.SourceKind, CustomFieldExpressionBuilder.StorageTypeOf(c))));

    /// <summary>
    /// Resolves CodeProvider columns through their provider.
    /// A provider's failure is recorded against the column and resolves to empty, so
    /// one broken provider cannot break the rest of the page.
    /// </summary>
    private async Task ReadProviderColumnsAsync(
        string entityName,
        IReadOnlyList<ResolvedCustomColumn> columns,
        List<object> keys,
        Action<string, string, object?> assign,
        CancellationToken cancellationToken)
    {
        // Only CodeProvider columns are resolved here; other kinds were handled by the projected
        // query.
        var wanted = columns.Where(c => c.SourceKind == "CodeProvider")
            .Select(c => c.FieldName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (wanted.Count == 0)
        {
            return;
        }

        foreach (IGridColumnProvider provider in ProvidersFor(entityName))
        {
            // Each provider is asked only for the wanted fields it declares itself.
            List<string> fields = provider.GetColumns().Select(c => c.FieldName).Where(wanted.Contains).ToList();
            if (fields.Count == 0)
            {
                continue;
            }

            try
            {
                // Keys go to the provider in chunks, keeping each query's parameter count bounded.
                const int chunkSize = 500;

                // Values from all chunks are gathered before any is assigned, so a failing chunk
                // leaves none of that provider's values on the page.
                var values = new List<KeyValuePair<(string FieldName, object Key), object?>>();
                foreach (object[] chunk in keys.Chunk(chunkSize))
                {
                    values.AddRange(await provider.ResolveValuesAsync(fields, chunk, cancellationToken));
                }

                foreach (KeyValuePair<(string FieldName, object Key), object?> entry in values)
                {
                    (string fieldName, object recordKey) = entry.Key;
                    // Values for non-string keys are dropped, since the page is keyed by text.
                    if (recordKey is string text)
                    {
                        assign(text, fieldName, entry.Value);
                    }
                }
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                foreach (string field in fields)
                {
                    diagnostics.RecordFailure(TenantId, entityName, field, ex);
                }
            }
        }
    }

    private IEnumerable<IGridColumnProvider> ProvidersFor(string entityName) => columnProviders.Where(p => string.Equals(p.EntityName, entityName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The shadow columns an entity's OwnColumn definitions declare: one per field name and
    /// one per table column, never over a property or column the model already maps.
    /// </summary>
    private static List<ShadowColumnDef> ShadowColumnsFor(
        IEntityType? entityType,
        IReadOnlyDictionary<string, CustomFieldColumnType> columnTypes,
        IEnumerable<(string FieldName, string SourceColumn, string DataType)> rows)
    {
        HashSet<string> taken = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> takenColumns = new(StringComparer.OrdinalIgnoreCase);

        // A shadow column may only be named after a column the entity genuinely lacks.
        // Re-declaring a mapped property silently shadows it, so the declared properties
        // and their columns are reserved whether or not the definitions reference them.
        if (entityType is not null)
        {
            // Only declared properties are reserved; shadow properties do not block a definition.
            foreach (IProperty declared in entityType.GetProperties().Where(p => !p.IsShadowProperty()))
            {
                taken.Add(declared.Name);
                if (declared.GetColumnName() is { } declaredColumn)
                {
                    takenColumns.Add(declaredColumn);
                }
            }
        }

        List<ShadowColumnDef> columns = new();

        foreach ((string fieldName, string sourceColumn, string dataType) in rows)
        {
            // A definition with no source column has nothing to map and gets no shadow column.
            if (string.IsNullOrWhiteSpace(sourceColumn))
            {
                continue;
            }

            string propertyName = fieldName.Trim();
            if (taken.Contains(propertyName))
            {
                continue;
            }

            // One column mapped once. Two members on one property and one column are
            // ambiguous: there is no key to match a projected value back to one of them.
            string column = sourceColumn.Trim();
            // When two definitions name the same column, the one listed first keeps it and later
            // ones are skipped.
            if (!takenColumns.Add(column))
            {
                continue;
            }

            taken.Add(propertyName);

            // The column's own declared type, not the data type the definition names;
            // the latter only applies when the column's type is unknown.
            Type? clrType = CustomFieldTypeRules.ClrTypeForNativeType(
                columnTypes.TryGetValue(column, out CustomFieldColumnType declared) ? declared.NativeType : null);
            // When the column's native type is unknown, the definition's data type decides, with a
            // missing type taken as text.
            clrType ??= CustomFieldExpressionBuilder.ClrTypeForDataType((dataType ?? "text").ToLowerInvariant());

            columns.Add(new ShadowColumnDef(propertyName, column, clrType));
        }

        return columns;
    }

    /// <summary>
    /// Diagnoses a Related definition against the model: its navigation must exist on the
    /// entity's CLR type and its column on the related type. Null when both are present.
    /// </summary>
    private static string? RelatedDefinitionError(IEntityType entityType, string entityName, CustomFieldDB row)
    {
        // Null when both the navigation and its column exist.
        INavigation? nav = entityType.GetNavigations().FirstOrDefault(n => string.Equals(n.Name, row.RelatedNav, StringComparison.OrdinalIgnoreCase));
        if (nav is null)
        {
            return $"'{row.FieldName}': navigation property '{row.RelatedNav}' does not exist on {entityName}.";
        }

        IEntityType related = nav.TargetEntityType;
        if (!related.GetProperties().Any(p => string.Equals(p.Name, row.SourceColumn, StringComparison.OrdinalIgnoreCase)))
        {
            return $"'{row.FieldName}': column '{row.SourceColumn}' does not exist on related entity '{related.ClrType.Name}'.";
        }

        return null;
    }

    /// <summary>
    /// Overlays each OwnColumn column with the CLR type its shadow property was projected
    /// as, so the reader decodes to exactly what the shadow-column snapshot
    /// built — the two must never disagree or the value silently fails to convert.
    /// Columns this tenant holds no shadow for are left untouched.
    /// </summary>
    private List<ResolvedCustomColumn> WithStorageTypes(string entityName, List<ResolvedCustomColumn> columns)
    {
        Type? clrType = CustomFieldEntityRegistry.ResolveClrType(entityName);
        if (clrType is null || !modelState.GetTenantShadowColumns(TenantId).TryGetValue(clrType, out var shadows))
        {
            return columns;
        }

        // First member per field wins, exactly as the projector builds it — one column
        // cannot be declared two types.
        Dictionary<string, Type> storageByField = shadows
            .ToDictionary(s => s.PropertyName, s => s.ClrType, StringComparer.OrdinalIgnoreCase);

        // Only OwnColumn fields take a storage type from the snapshot; Formula, Related and
        // CodeProvider columns keep whatever type they resolve to themselves.
        return columns.Select(c => c.SourceKind == "OwnColumn" && storageByField.TryGetValue(c.FieldName, out Type? type)
            ? c with { StorageClrType = type }
            : c).ToList();
    }

    /// <summary>
    /// Reads a sample of the entity's rows through one definition's projection, so a
    /// definition that cannot be translated or executed fails here.
    /// </summary>
    private static async Task SampleColumnAsync<TDb>(BeasDbContext context, LambdaExpression value, CancellationToken cancellationToken) where TDb : class
    {
        // The builder's expression is rewrapped as an object-returning lambda over the same
        // parameter so Select can take it whatever its value type.
        Expression<Func<TDb, object?>> projection = Expression.Lambda<Func<TDb, object?>>(value.Body, value.Parameters[0]);
        // Reading is capped at DefinitionSampleRows and untracked, so the probe only proves the
        // query translates and runs.
        await context.Set<TDb>().AsNoTracking().Select(projection).Take(DefinitionSampleRows).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A tracked load of the one record the save path writes to.
    /// </summary>
    private static async Task<object?> LoadTrackedAsync<TDb>(BeasDbContext context, LambdaExpression recordFilter, CancellationToken cancellationToken) where TDb : class
    {
        // The filter is cast to a typed predicate; FirstOrDefault yields null when no record
        // matches.
        return await context.Set<TDb>().Where((Expression<Func<TDb, bool>>)(object)recordFilter).FirstOrDefaultAsync(cancellationToken);
    }

    // The helpers below are dispatched by name through reflection; the generic methods
    // have no non-generic caller.
    private static readonly MethodInfo SampleMethod = typeof(CustomFieldProjectionService)
        .GetMethod(nameof(SampleColumnAsync), BindingFlags.NonPublic | BindingFlags.Static)!;

    private static readonly MethodInfo LoadTrackedMethod = typeof(CustomFieldProjectionService)
        .GetMethod(nameof(LoadTrackedAsync), BindingFlags.NonPublic | BindingFlags.Static)!;
}
