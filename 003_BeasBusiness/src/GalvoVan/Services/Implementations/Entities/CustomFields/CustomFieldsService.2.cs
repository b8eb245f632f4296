using System.ComponentModel.DataAnnotations;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using BeasBusiness.Mappings.Entities.CustomField;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

/// <summary>
/// Manages the <b>definitions</b> of the custom fields of an entity. A field is backed by
/// one of its own columns, by a property of a related entity (aggregated when the
/// navigation is a collection) or by a formula.
///
/// Every definition is validated against the model and then run once against the data
/// before it is stored, and the projection's shadow snapshot is refreshed after each change.
/// </summary>
public partial class CustomFieldsService : ICustomFieldsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly ICustomFieldProjectionService projectionService;
    private readonly ICustomFieldMetadataService metadataService;

    /// <summary>
    /// Every generated field name carries this exact prefix.
    /// </summary>
    internal const string FieldNamePrefix = "CF_";

    /// <summary>
    /// A generated name may use at most this many characters, prefix included.
    /// </summary>
    private const int MaxFieldNameLength = 50;

    public CustomFieldsService(
        BeasDbContext beasContext,
        ICustomFieldProjectionService projectionService,
        ICustomFieldMetadataService metadataService)
    {
        this.beasContext = beasContext;
        this.projectionService = projectionService;
        this.metadataService = metadataService;
    }

    public async Task<CustomFieldDto?> GetByKeyAsync(int fieldId)
    {
        var config = await beasContext.CustomFields
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.FieldId == fieldId);

        return config is null ? null : CustomFieldMapper.FromDbToDto.Compile()(config);
    }

    public async Task<IReadOnlyList<CustomFieldDto>> GetByEntityAsync(string entityName)
    {
        var configs = await Get()
            .Where(x => x.EntityName == entityName)
            .OrderBy(x => x.FieldId)
            .ToListAsync();

        // The metadata lookup is skipped when the entity has no own-column fields.
        if (!configs.Any(c => c.SourceKind == "OwnColumn"))
        {
            return configs;
        }

        var columnTypes = await metadataService.GetColumnTypesAsync(entityName);
        // Without column metadata the stored MaxLength values are returned unchanged.
        if (columnTypes.Count == 0)
        {
            return configs;
        }

        foreach (var config in configs.Where(c => c.SourceKind == "OwnColumn" && !string.IsNullOrEmpty(c.SourceColumn)))
        {
            if (columnTypes.TryGetValue(config.SourceColumn!, out var column))
            {
                config.MaxLength = column.MaxLength;
            }
        }

        return configs;
    }

    /// <summary>
    /// Validation — including the clash checks and the field name — happens in
    /// <see cref="ValidateDefinitionAsync"/> and <see cref="FinaliseIdentity"/>, so create,
    /// update and the <c>/check</c> endpoint all apply exactly the same rules.
    /// </summary>
    public async Task<CustomFieldDto> CreateAsync(CustomFieldDto dto)
    {
        var entityName = (dto.EntityName ?? string.Empty).Trim();

        var domain = await ValidateDefinitionAsync(dto, entityName, existingFieldName: null);

        var siblings = await LoadCatalogRowsAsync(entityName);
        // Id zero marks the field as new, so its generated name is made unique and checked against
        // the entity's properties.
        FinaliseIdentity(domain, entityName, siblings, fieldId: 0);

        // Some definitions fail while the projection is built rather than while they are
        // checked. Run it against the real connection before persisting, so the caller gets
        // a 400 instead of a 500 on the next request.
        await EnsureRunsOnDataAsync(domain, entityName);

        var config = CustomFieldMapper.FromDomainToDb(domain);
        beasContext.CustomFields.Add(config);
        await beasContext.SaveChangesAsync();

        // Refresh the shadow snapshot so the projection picks up the new field.
        await projectionService.RefreshShadowSnapshotAsync();

        // The row is read back through the query path so the returned DTO matches what a later get
        // would return.
        return (await GetByKeyAsync(config.FieldId))!;
    }

    /// <summary>
    /// A submitted <see cref="CustomFieldDto.FieldName"/> is ignored: once a field exists its
    /// name cannot change. Every column and formula already in use refers to the field by
    /// that name, so renaming it would leave them dangling.
    /// </summary>
    public async Task<CustomFieldDto> UpdateAsync(int fieldId, CustomFieldDto dto)
    {
        var dbEntity = await beasContext.CustomFields.FirstOrDefaultAsync(x => x.FieldId == fieldId)
            ?? throw new KeyNotFoundException($"CustomField with key ({fieldId}) not found.");

        var entityName = dbEntity.EntityName.Trim();
        // The stored entity name is used, so an update cannot move a field to another entity.
        var domain = await ValidateDefinitionAsync(dto, entityName, dbEntity.FieldName.Trim());

        var siblings = await LoadCatalogRowsAsync(entityName);
        FinaliseIdentity(domain, entityName, siblings, fieldId);
        await EnsureRunsOnDataAsync(domain, entityName);

        // The name is written back unchanged, since for an existing field domain.FieldName is the
        // stored one.
        dbEntity.FieldName = domain.FieldName;
        dbEntity.Label = domain.Label;
        dbEntity.SourceKind = domain.SourceKind;
        dbEntity.SourceColumn = domain.SourceColumn;
        dbEntity.RelatedNav = domain.RelatedNav;
        dbEntity.Aggregation = domain.Aggregation;
        dbEntity.Formula = domain.Formula;
        dbEntity.DataType = domain.DataType;
        dbEntity.Visible = domain.Visible;
        dbEntity.VisibleInEditView = domain.VisibleInEditView;
        dbEntity.Editable = domain.Editable;
        dbEntity.MaxLength = domain.MaxLength;

        await beasContext.SaveChangesAsync();

        // The snapshot is refreshed only after the save succeeds, so a failed save leaves the
        // projection as it was.
        await projectionService.RefreshShadowSnapshotAsync();

        return CustomFieldMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<CustomFieldValidationResult> CheckAsync(CustomFieldDto dto)
    {
        var entityName = (dto.EntityName ?? string.Empty).Trim();
        var siblings = await LoadCatalogRowsAsync(entityName);
        // A FieldId that is not among this entity's stored fields is checked as a new field, so a
        // generated name is made unique for it.
        var existing = dto.FieldId > 0 ? siblings.FirstOrDefault(r => r.FieldId == dto.FieldId) : null;

        try
        {
            var domain = await ValidateDefinitionAsync(dto, entityName, existing?.FieldName.Trim());
            FinaliseIdentity(domain, entityName, siblings, existing?.FieldId ?? 0);

            // Unlike create and update, a failed data run is returned as an invalid result rather
            // than thrown.
            var runtimeError = await DataErrorOfAsync(domain, entityName);

            return runtimeError is null
                ? new CustomFieldValidationResult { Valid = true }
                : new CustomFieldValidationResult { Valid = false, Message = runtimeError };
        }
        catch (FormulaValidationException ex)
        {
            return new CustomFieldValidationResult
            {
                Valid = false,
                Message = ex.Message,
                Position = ex.Position,
            };
        }
        catch (ValidationException ex)
        {
            return new CustomFieldValidationResult
            {
                Valid = false,
                Message = ex.Message,
            };
        }
    }

    public async Task DeleteAsync(int fieldId)
    {
        var dbEntity = await beasContext.CustomFields.FirstOrDefaultAsync(x => x.FieldId == fieldId)
            ?? throw new KeyNotFoundException($"CustomField with key ({fieldId}) not found.");

        beasContext.CustomFields.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        // The snapshot refresh after the delete lets the projection drop the removed field.
        await projectionService.RefreshShadowSnapshotAsync();
    }

    /// <summary>
    /// Replaces an entity's whole set of custom fields with what was submitted.
    ///
    /// Every submitted configuration is upserted keyed by <c>FieldId</c>: zero means a new
    /// field, any other value must reference an existing one. Whatever is stored for the
    /// entity but was not submitted is deleted, so the client's list is authoritative.
    ///
    /// Every configuration is validated before the single save, so a 400 leaves the stored
    /// set untouched.
    /// </summary>
    public async Task<IEnumerable<CustomFieldDto>> BatchSaveAsync(string entityName, IEnumerable<CustomFieldDto> configs)
    {
        var stored = await beasContext.CustomFields
            .Where(x => x.EntityName == entityName)
            .ToListAsync();

        var submittedIds = configs.Where(c => c.FieldId > 0).Select(c => c.FieldId).ToHashSet();
        var removed = stored.Where(x => !submittedIds.Contains(x.FieldId)).ToList();

        // The draft starts as the stored rows that survive the batch. Each validated config is
        // upserted into it, so later configs in the same batch are named and clash-checked against
        // earlier ones as well as against the stored fields.
        var draft = stored.Where(x => !removed.Contains(x)).Select(ToCatalogRow).ToList();
        var validated = new List<(CustomFieldDomain domain, int fieldId)>();

        foreach (var config in configs.ToList())
        {
            // The lookup goes through the draft rather than the database, so a FieldId that is
            // positive but not stored for this entity fails here. That happens before anything is
            // saved.
            var existing = config.FieldId > 0 ? draft.FirstOrDefault(r => r.FieldId == config.FieldId) : null;
            if (config.FieldId > 0 && existing is null)
            {
                throw new KeyNotFoundException($"CustomField with key ({config.FieldId}) not found.");
            }

            // An existing field keeps its stored name; a new one (FieldId zero) gets a generated
            // name.
            var domain = await ValidateDefinitionAsync(config, entityName, existing?.FieldName.Trim());
            FinaliseIdentity(domain, entityName, draft, existing?.FieldId ?? 0);
            await EnsureRunsOnDataAsync(domain, entityName);

            validated.Add((domain, config.FieldId));
            // The draft row carries the name FinaliseIdentity settled on, so a later new field
            // with the same base name gets the next suffix. For example, two new fields on column
            // Price become CF_Price and CF_Price2.
            draft = WithUpserted(draft, ToCatalogRow(domain, config.FieldId));
        }

        // Removals, inserts and updates are only queued here. The single SaveChanges below applies
        // them together, and it runs only after every config has passed validation and the data
        // run.
        beasContext.CustomFields.RemoveRange(removed);
        foreach (var (domain, fieldId) in validated)
        {
            var config = CustomFieldMapper.FromDomainToDb(domain);
            // The submitted FieldId is copied over, so zero stays zero for a new row and a
            // positive id matches the stored row it updates.
            config.FieldId = fieldId;

            var dbEntity = stored.FirstOrDefault(x => x.FieldId == fieldId);
            if (dbEntity is null)
            {
                beasContext.CustomFields.Add(config);
            }
            else
            {
                // SetValues overwrites every mapped value of the tracked row with the validated
                // definition. Fields that NormaliseForKind cleared are therefore cleared in
                // storage too.
                beasContext.Entry(dbEntity).CurrentValues.SetValues(config);
            }
        }

        await beasContext.SaveChangesAsync();

        await projectionService.RefreshShadowSnapshotAsync();

        return await Get()
            .Where(x => x.EntityName == entityName)
            .ToListAsync();
    }

    private async Task<CustomFieldDomain> ValidateDefinitionAsync(CustomFieldDto dto, string entityName, string? existingFieldName)
    {
        var domain = CustomFieldMapper.FromDtoToDomain(dto);
        domain.EntityName = entityName;

        // Normalising runs before the name is built, so fields left over from another kind cannot
        // feed into the generated name.
        NormaliseForKind(domain);

        // The name is set before the source checks run; a new field's name is made unique
        // later, once the catalogue is loaded.
        domain.FieldName = existingFieldName ?? BaseFieldName(domain);
        domain.Validate();

        // Entities outside the registry get only the domain's own validation. Column, navigation
        // and formula checks need a mapped CLR type.
        if (!CustomFieldEntityRegistry.IsSupported(entityName))
        {
            // No mapped entity to check the source against.
            return domain;
        }

        switch (domain.SourceKind)
        {
            case "OwnColumn":
                await ValidateOwnColumnAsync(domain);
                break;

            case "Related":
                ValidateRelatedAgainstModel(domain);
                break;

            case "Formula":
                await ValidateFormulaAsync(domain);
                break;
        }

        return domain;
    }

    /// <summary>
    /// A short message for the first thing on the definition that cannot run against the
    /// connection, or <c>null</c> when everything runs. This is one step further than
    /// validation, which only reads the model.
    /// </summary>
    private async Task<string?> DataErrorOfAsync(CustomFieldDomain domain, string entityName)
    {
        // The same registry gate applies, so an unsupported entity is never run against the data
        // and always passes this step.
        if (!CustomFieldEntityRegistry.IsSupported(entityName))
        {
            return null;
        }

        var runtimeError = await projectionService.TryExecuteDefinitionAsync(ToResolvedColumn(domain), entityName);
        return string.IsNullOrWhiteSpace(runtimeError)
            ? null
            : $"The definition is valid, but reading it from the data failed: {runtimeError}";
    }

    /// <summary>
    /// Raises a <see cref="ValidationException"/> with <see cref="DataErrorOfAsync"/>'s
    /// message, the same way the model constraints are reported.
    /// </summary>
    private async Task EnsureRunsOnDataAsync(CustomFieldDomain domain, string entityName)
    {
        var error = await DataErrorOfAsync(domain, entityName);
        if (error is not null)
        {
            throw new ValidationException(error);
        }
    }

    private static ResolvedCustomColumn ToResolvedColumn(CustomFieldDomain domain)
    {
        return new ResolvedCustomColumn
        {
            FieldName = domain.FieldName,
            Label = domain.Label ?? domain.FieldName,
            SourceKind = domain.SourceKind,
            DataType = domain.DataType,
            SourceColumn = domain.SourceColumn,
            RelatedNav = domain.RelatedNav,
            Aggregation = domain.Aggregation,
            Formula = domain.Formula,
        };
    }

    /// <summary>
    /// Makes a new field's generated name unique among its siblings; an existing field's name
    /// is never changed. A new own-column field's name is also checked against the entity's
    /// properties. Finally, no two own-column fields may use the same column.
    /// </summary>
    private void FinaliseIdentity(CustomFieldDomain domain, string entityName, IReadOnlyList<CatalogRow> siblings, int fieldId)
    {
        if (fieldId == 0)
        {
            // A new field's name gets a numeric suffix when needed until it is free among its
            // siblings.
            domain.FieldName = MakeUnique(domain.FieldName, siblings);

            if (CustomFieldEntityRegistry.IsSupported(entityName) && domain.SourceKind == "OwnColumn")
            {
                // The entity-property check runs again here because MakeUnique may have changed
                // the name after validation.
                EnsureFieldNameIsFree(domain);
            }
        }

        // The check runs on the catalogue as it would look after this change. That way the field's
        // own stored version does not count as a second user of its column.
        EnsureDistinctOwnColumns(entityName, WithUpserted(siblings.ToList(), ToCatalogRow(domain, fieldId)));
    }

    /// <summary>
    /// Clears what does not belong to the chosen kind, so the stored definition cannot carry
    /// values left over from another kind.
    /// </summary>
    private static void NormaliseForKind(CustomFieldDomain domain)
    {
        switch (domain.SourceKind)
        {
            case "OwnColumn":
                domain.RelatedNav = null;
                domain.Aggregation = null;
                domain.Formula = null;
                break;

            case "Related":
                domain.Formula = null;
                domain.MaxLength = null;
                break;

            case "Formula":
                domain.SourceColumn = null;
                domain.RelatedNav = null;
                domain.Aggregation = null;
                domain.MaxLength = null;
                break;
        }
    }

    private async Task ValidateOwnColumnAsync(CustomFieldDomain domain)
    {
        var clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
        var entityType = beasContext.Model.FindEntityType(clrType)
            ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

        var ownProperties = entityType.GetProperties().Where(p => !p.IsShadowProperty()).ToList();

        // This runs for existing own-column fields too, so a kept name that now collides with an
        // entity property is rejected.
        EnsureFieldNameIsFree(domain);

        var clash = ownProperties.FirstOrDefault(p => string.Equals(
            p.GetColumnName(),
            domain.SourceColumn,
            StringComparison.OrdinalIgnoreCase));

        // A column already mapped to a property of the entity cannot back a custom field; only
        // unmapped columns qualify.
        if (clash is not null)
        {
            throw new ValidationException(
                $"Column '{domain.SourceColumn}' is already mapped to property '{clash.Name}' of '{domain.EntityName}', " +
                $"so it cannot also back a custom field. It is already available on the entity itself.");
        }

        var columnTypes = await metadataService.GetColumnTypesAsync(domain.EntityName);
        // When no column metadata is returned, the existence and type checks are skipped and
        // MaxLength is left as submitted.
        if (columnTypes.Count == 0)
        {
            return;
        }

        if (!columnTypes.TryGetValue(domain.SourceColumn, out var column))
        {
            throw new ValidationException(
                $"Column '{domain.SourceColumn}' does not exist on the table behind '{domain.EntityName}'.");
        }

        if (!CustomFieldTypeRules.IsCompatible(domain.DataType, column.NativeType))
        {
            throw new ValidationException(
                $"Column '{domain.SourceColumn}' is {column.NativeType}, which cannot be shown as '{domain.DataType}'. " +
                $"Allowed for this column: {string.Join(", ", CustomFieldTypeRules.AllowedDataTypesFor(column.NativeType))}.");
        }

        // MaxLength always comes from the live column, overriding whatever was submitted.
        domain.MaxLength = column.MaxLength;
    }

    /// <summary>
    /// The generated name must not already be a property of the entity.
    /// </summary>
    private void EnsureFieldNameIsFree(CustomFieldDomain domain)
    {
        var clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
        var entityType = beasContext.Model.FindEntityType(clrType)
            ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

        var ownProperties = entityType.GetProperties()
            .Where(p => !p.IsShadowProperty())
            .ToList();

        if (ownProperties.Any(p => string.Equals(p.Name, domain.FieldName, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ValidationException(
                $"The generated field name '{domain.FieldName}' is already a property of '{domain.EntityName}'. " +
                $"Use a different label.");
        }
    }

    /// <summary>
    /// Own columns only: each column can back at most one custom field.
    /// </summary>
    private static void EnsureDistinctOwnColumns(string entityName, IEnumerable<CatalogRow> resultingRows)
    {
        var columnNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in resultingRows)
        {
            // Only own-column rows with a non-blank column take part. Related and formula fields
            // may share a column name freely.
            if (!string.Equals(row.SourceKind?.Trim(), "OwnColumn", StringComparison.Ordinal)
                || string.IsNullOrWhiteSpace(row.SourceColumn))
            {
                continue;
            }

            var column = row.SourceColumn.Trim();
            var fieldName = row.FieldName.Trim();

            // A second entry for the same column is only a clash when it belongs to a different
            // field name. The same field seen twice passes.
            if (columnNames.TryGetValue(column, out var otherFieldName)
                && !string.Equals(otherFieldName, fieldName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValidationException(
                    $"Two custom fields on '{entityName}' both use column '{column}'. Each column can back only one custom field.");
            }

            columnNames[column] = fieldName;
        }
    }

    private void ValidateRelatedAgainstModel(CustomFieldDomain domain)
    {
        // The definition is checked against the EF model of the entity and its navigation.
        var clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
        var entityType = beasContext.Model.FindEntityType(clrType)
            ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

        var navigation = entityType.GetNavigations()
            .FirstOrDefault(n => string.Equals(n.Name, domain.RelatedNav, StringComparison.OrdinalIgnoreCase))
            ?? throw new ValidationException($"Navigation property '{domain.RelatedNav}' does not exist on {domain.EntityName}.");

        var targetEntityType = navigation.TargetEntityType;
        var targetProperty = targetEntityType.GetProperties()
            .FirstOrDefault(p => string.Equals(p.Name, domain.SourceColumn, StringComparison.OrdinalIgnoreCase));

        if (targetProperty is null)
        {
            throw new ValidationException($"Field '{domain.SourceColumn}' does not exist on related entity '{targetEntityType.ClrType.Name}'.");
        }

        if (navigation.IsCollection && string.IsNullOrWhiteSpace(domain.Aggregation))
        {
            throw new ValidationException($"'{domain.RelatedNav}' returns several records, so an aggregation is required.");
        }

        // A single-valued navigation never aggregates, so any submitted aggregation is dropped.
        if (!navigation.IsCollection)
        {
            domain.Aggregation = null;
        }

        // Sum and Avg need a numeric property. Count, First, Min and Max accept any type.
        var willBeNumeric = domain.Aggregation is "Sum" or "Avg";
        if (willBeNumeric && !IsNumeric(targetProperty.ClrType))
        {
            throw new ValidationException(
                $"{(domain.Aggregation == "Avg" ? "Average" : "Sum")} needs a numeric field, and '{domain.SourceColumn}' is not one " +
                $"({(Nullable.GetUnderlyingType(targetProperty.ClrType) ?? targetProperty.ClrType).Name}). Use Count, First, Min or Max instead.");
        }

        // The carried type depends on the aggregation. Count always gives number, Sum and Avg give
        // decimal, and anything else keeps the type of the target property.
        var carriedType = domain.Aggregation == "Count"
            ? "number"
            : willBeNumeric
                ? "decimal"
                : CustomFieldTypeRules.DataTypeForClrType(targetProperty.ClrType);

        if (!CustomFieldTypeRules.AllowedDataTypesLike(carriedType).Contains(domain.DataType, StringComparer.OrdinalIgnoreCase))
        {
            throw new ValidationException(
                $"'{domain.SourceColumn}' is {targetProperty.ClrType.Name}, which cannot be shown as '{domain.DataType}'. " +
                $"Allowed here: {string.Join(", ", CustomFieldTypeRules.AllowedDataTypesLike(carriedType))}.");
        }
    }

    private static bool IsNumeric(Type type)
    {
        // A nullable numeric property counts as numeric.
        var underlying = Nullable.GetUnderlyingType(type) ?? type;

        return underlying == typeof(decimal)
            || underlying == typeof(double)
            || underlying == typeof(float)
            || underlying == typeof(int)
            || underlying == typeof(long)
            || underlying == typeof(short)
            || underlying == typeof(byte);
    }

    /// <summary>
    /// Parses the formula and builds it against the entity type, with the entity's stored
    /// custom fields as operands, so a formula that would not compile is rejected here.
    /// </summary>
    private async Task ValidateFormulaAsync(CustomFieldDomain domain)
    {
        var entityClrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
        // The operands are the fields as stored. A field edited in the same request takes part
        // with its stored definition.
        var columns = await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.EntityName == domain.EntityName)
            .Select(x => new
            {
                x.FieldName,
                x.SourceKind,
                x.SourceColumn,
                x.DataType,
            })
            .ToListAsync();

        var columnTypes = await metadataService.GetColumnTypesAsync(domain.EntityName);

        var operands = CustomFieldExpressionBuilder.FormulaOperandsFrom(columns.Select(x =>
        {
            // The type of an operand comes from its live column when metadata has that column.
            // Otherwise it comes from its declared data type, and a missing data type counts as
            // text.
            var clrType = x.SourceColumn is not null && columnTypes.TryGetValue(x.SourceColumn.Trim(), out var columnType)
                ? CustomFieldTypeRules.ClrTypeForNativeType(columnType.NativeType)
                : null;

            return (x.FieldName, x.SourceKind, clrType ?? CustomFieldTypeRules.ClrTypeForDataType((x.DataType ?? "text").Trim().ToLowerInvariant()));
        }));

        try
        {
            CustomFieldExpressionBuilder.Build(entityClrType, new ResolvedCustomColumn
            {
                FieldName = domain.FieldName,
                Label = domain.Label ?? domain.FieldName,
                SourceKind = "Formula",
                DataType = domain.DataType,
                Formula = domain.Formula,
            }, operands);
        }
        catch (FormulaSyntaxException ex)
        {
            // A syntax error is rethrown with its position. Any other build failure becomes a
            // plain validation message.
            throw new FormulaValidationException(ex.Message, ex.Position);
        }
        catch (Exception ex)
        {
            throw new ValidationException($"The formula could not be compiled: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the prefixed base name from the source column (own column), the navigation
    /// plus column (related) or else the label, falling back to <c>Field</c>, capped at
    /// <see cref="MaxFieldNameLength"/> characters.
    /// </summary>
    private static string BaseFieldName(CustomFieldDomain domain)
    {
        var source = domain.SourceKind switch
        {
            "OwnColumn" => domain.SourceColumn ?? string.Empty,
            "Related" => (domain.RelatedNav ?? string.Empty) + (domain.SourceColumn ?? string.Empty),
            _ => string.Empty,
        };

        // The source is used first and the label only when the sanitised source comes out empty.
        // For example, a related field with nav Customer and column Name gives CF_CustomerName.
        var sanitised = Sanitise(source);
        if (sanitised.Length == 0)
        {
            sanitised = Sanitise(domain.Label ?? string.Empty);
        }

        if (sanitised.Length == 0)
        {
            sanitised = "Field";
        }

        // The sanitised part is capped at 47 characters, which is 50 minus the 3-character prefix,
        // so a base name never exceeds 50 characters.
        return FieldNamePrefix + Truncate(sanitised, MaxFieldNameLength - FieldNamePrefix.Length);
    }

    /// <summary>
    /// Appends a numeric suffix until the name is free among the siblings, shortening the
    /// candidate so the result stays within <see cref="MaxFieldNameLength"/> characters.
    /// </summary>
    private static string MakeUnique(string candidate, IReadOnlyList<CatalogRow> siblings)
    {
        // Name comparison ignores case, so CF_price counts as taken when CF_Price exists.
        var taken = siblings.Select(r => r.FieldName.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var name = candidate;
        var suffix = 2;
        while (taken.Contains(name))
        {
            var suffixText = suffix.ToString();
            // The candidate itself is cut, not the previous attempt, so suffixes never pile up.
            // For example, a 50-character candidate becomes its first 49 characters plus "2", then
            // its first 49 plus "3", and at suffix 10 its first 48 plus "10".
            name = Truncate(candidate, MaxFieldNameLength - suffixText.Length) + suffixText;
            suffix++;
        }

        return name;
    }

    /// <summary>
    /// ASCII letters and digits only, words joined with single underscores; a name that
    /// would start with a digit gets an <c>F</c> in front. Non-ASCII letters are dropped, so
    /// such a label can produce an empty base name.
    /// </summary>
    private static string Sanitise(string value)
    {
        var builder = new StringBuilder(value.Length);
        foreach (var character in value)
        {
            // The check for values below 128 keeps only ASCII letters and digits. A label made
            // only of non-ASCII letters therefore sanitises to an empty string and falls through
            // to the next source.
            if (char.IsLetterOrDigit(character) && character < 128)
            {
                builder.Append(character);
            }
            else if (character == '_' || character == ' ' || character == '-')
            {
                builder.Append('_');
            }
        }

        // Separators at either end are dropped and runs of them collapse. For example, " Net
        // price-" becomes "Net_price", and "3rd line" becomes "F3rd_line".
        var result = builder.ToString().Trim('_');
        while (result.Contains("__", StringComparison.Ordinal))
        {
            result = result.Replace("__", "_", StringComparison.Ordinal);
        }

        if (result.Length > 0 && char.IsDigit(result[0]))
        {
            result = "F" + result;
        }

        return result;
    }

    private static string Truncate(string value, int length) =>
        value.Length > length ? value[..length] : value;

    /// <summary>
    /// The stored fields of one entity, reduced to what the name and clash checks need.
    /// </summary>
    private async Task<List<CatalogRow>> LoadCatalogRowsAsync(string entityName)
    {
        return (await beasContext.CustomFields
            .AsNoTracking()
            .Where(x => x.EntityName == entityName)
            .Select(x => new CatalogRow
            {
                FieldId = x.FieldId,
                FieldName = x.FieldName,
                SourceKind = x.SourceKind,
                SourceColumn = x.SourceColumn,
            })
            .ToListAsync()).ToList();
    }

    private static CatalogRow ToCatalogRow(CustomFieldDB db) =>
        new()
        {
            FieldId = db.FieldId,
            FieldName = db.FieldName,
            SourceKind = db.SourceKind,
            SourceColumn = db.SourceColumn,
        };

    private static CatalogRow ToCatalogRow(CustomFieldDomain domain, int fieldId) =>
        new()
        {
            FieldId = fieldId,
            FieldName = domain.FieldName,
            SourceKind = domain.SourceKind,
            SourceColumn = domain.SourceColumn,
        };

    private static List<CatalogRow> WithUpserted(List<CatalogRow> rows, CatalogRow row)
    {
        // For a row with an id, the row with that id is replaced. For a new row (id zero), any row
        // with the same trimmed name, compared case-insensitively, is replaced instead. The new
        // row always ends up last.
        var result = rows.Where(r => row.FieldId > 0
            ? r.FieldId != row.FieldId
            : !string.Equals(r.FieldName.Trim(), row.FieldName.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();

        result.Add(row);
        return result;
    }

    /// <summary>
    /// The columns the name and clash checks key a field by.
    /// </summary>
    private sealed class CatalogRow
    {
        public int FieldId { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public string? SourceKind { get; set; }
        public string? SourceColumn { get; set; }
    }
}
