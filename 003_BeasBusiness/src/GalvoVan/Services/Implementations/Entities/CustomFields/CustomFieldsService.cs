using System.ComponentModel.DataAnnotations;
using System.Text;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.CustomField;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Others;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields
{
    /// <summary>CRUD for <see cref="CustomFieldDB"/> definitions.</summary>
    public partial class CustomFieldsService : ICustomFieldsRepository
    {
        public IQueryable<global::BeasBusiness.Models.CustomField.CustomFieldDto> Get() => beasContext.CustomFields.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CustomField.CustomFieldMapper.FromDbToDto);
        /// <summary>
        /// Prefix for every constructed <see cref="CustomFieldDB.FieldName"/>.
        /// </summary>
        internal const string FieldNamePrefix = "CF_";

        /// <summary><c>CustomFields.FieldName</c> is NVARCHAR(50).</summary>
        private const int MaxFieldNameLength = 50;

        private readonly BeasDbContext beasContext;
        private readonly ICustomFieldProjectionService projectionService;
        private readonly ICustomFieldMetadataService metadataService;

        public CustomFieldsService(
            BeasDbContext beasContext,
            ICustomFieldProjectionService projectionService,
            ICustomFieldMetadataService metadataService)
        {
            this.beasContext = beasContext;
            this.projectionService = projectionService;
            this.metadataService = metadataService;
        }

        // ICustomFieldsRepository

        public async Task<CustomFieldDto?> GetByKeyAsync(int fieldId)
        {
            CustomFieldDB? config = await beasContext.CustomFields
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.FieldId == fieldId);

            return config == null ? null : ExpressionCompileCache.CompileCached(CustomFieldMapper.FromDbToDto).Invoke(config);
        }

        public async Task<IReadOnlyList<CustomFieldDto>> GetByEntityAsync(string entityName)
        {
            List<CustomFieldDto> configs = await Get()
                .Where(x => x.EntityName == entityName)
                .OrderBy(x => x.FieldId)
                .ToListAsync();

            // Table-backed columns get their length from the live schema rather than the stored
            // snapshot, which would otherwise keep showing an old size for a column widened since the
            // row was registered. Related and Formula rows carry no column of their own.
            if (!configs.Any(c => c.SourceKind == "OwnColumn")) return configs;

            // An empty dictionary here means the schema could not be read, and the stored
            // MaxLength values are returned unchanged.
            IReadOnlyDictionary<string, CustomFieldColumnType> columns =
                await metadataService.GetColumnTypesAsync(entityName);

            if (columns.Count == 0) return configs;

            foreach (CustomFieldDto config in configs
                .Where(c => c.SourceKind == "OwnColumn"
                            && !string.IsNullOrEmpty(c.SourceColumn)))
            {
                // A column that has disappeared from the table keeps its stored length rather than
                // failing the whole listing.
                if (columns.TryGetValue(config.SourceColumn!, out CustomFieldColumnType column))
                    config.MaxLength = column.MaxLength;
            }

            return configs;
        }

        public async Task<CustomFieldDto> CreateAsync(CustomFieldDto dto)
        {
            // A null entity name becomes an empty string, so the registry and name checks below
            // still get a string.
            string entityName = (dto.EntityName ?? string.Empty).Trim();
            CustomFieldDomain domain = await ValidateDefinitionAsync(dto, entityName, null, null);

            List<CatalogRow> existing = await LoadCatalogRowsAsync(entityName);
            // A field id of 0 marks the definition as new, which makes FinaliseIdentity uniquify
            // its name.
            FinaliseIdentity(domain, entityName, existing, fieldId: 0);

            // A definition that could not be executed would sit on the page as a broken column.
            // See EnsureRunsOnDataAsync.
            await EnsureRunsOnDataAsync(domain, entityName);

            // The row is written only after validation, uniqueness and the data check have all
            // passed.
            CustomFieldDB db = CustomFieldMapper.FromDomainToDb(domain);
            beasContext.CustomFields.Add(db);
            await beasContext.SaveChangesAsync();
            // The runtime model is refreshed only after the save succeeds, so a failed save leaves
            // it as it was.
            await projectionService.RefreshShadowSnapshotAsync();

            // Reread through GetByKeyAsync to return the row with the id the database generated.
            return (await GetByKeyAsync(db.FieldId))!;
        }

        public async Task<CustomFieldDto> UpdateAsync(int fieldId, CustomFieldDto dto)
        {
            CustomFieldDB? db = await beasContext.CustomFields.FirstOrDefaultAsync(x => x.FieldId == fieldId);
            CustomFieldDB dbEntity = db ?? throw new EntityNotFoundException("CUSTOM_FIELD", fieldId);

            // The entity comes from the stored row, never from the payload, so an update cannot
            // move a field to another entity.
            string entityName = dbEntity.EntityName.Trim();
            CustomFieldDomain domain = await ValidateDefinitionAsync(
                dto,
                entityName,
                dbEntity.FieldName.Trim(),
                dbEntity.SourceColumn);

            List<CatalogRow> existing = await LoadCatalogRowsAsync(entityName);
            FinaliseIdentity(domain, entityName, existing, fieldId);

            await EnsureRunsOnDataAsync(domain, entityName);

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
            await projectionService.RefreshShadowSnapshotAsync();

            return ExpressionCompileCache.CompileCached(CustomFieldMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task DeleteAsync(int fieldId)
        {
            CustomFieldDB? db = await beasContext.CustomFields.FirstOrDefaultAsync(x => x.FieldId == fieldId);
            CustomFieldDB dbEntity = db ?? throw new EntityNotFoundException("CUSTOM_FIELD", fieldId);

            beasContext.CustomFields.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
            await projectionService.RefreshShadowSnapshotAsync();
        }

        // ICrudRepository surface

        public async Task<CustomFieldValidationResult> CheckAsync(CustomFieldDto dto)
        {
            try
            {
                string entityName = (dto.EntityName ?? string.Empty).Trim();

                List<CatalogRow> existing = await LoadCatalogRowsAsync(entityName);
                // Here the current row is looked up by the id in the payload, while UpdateAsync
                // takes it from the route.
                CatalogRow? current = dto.FieldId > 0 ? existing.FirstOrDefault(r => r.FieldId == dto.FieldId) : null;

                // Exactly the same funnel Create and Update go through.
                CustomFieldDomain domain = await ValidateDefinitionAsync(
                    dto,
                    entityName,
                    current?.FieldName.Trim(),
                    current?.SourceColumn);

                FinaliseIdentity(domain, entityName, existing, current?.FieldId ?? 0);

                // A valid mapping can still fail on the data, so the definition is also run
                // against it: if it validates, it shows up.
                string? dataError = await DataErrorOfAsync(domain, entityName);
                if (dataError != null)
                    return new CustomFieldValidationResult { Valid = false, Message = dataError };

                return new CustomFieldValidationResult { Valid = true };
            }
            catch (FormulaValidationException ex)
            {
                // Position points the caller at the place in the formula where parsing failed.
                return new CustomFieldValidationResult { Valid = false, Message = ex.Message, Position = ex.Position };
            }
            catch (ValidationException ex)
            {
                return new CustomFieldValidationResult { Valid = false, Message = ex.Message };
            }
        }

        public async Task<IEnumerable<CustomFieldDto>> BatchSaveAsync(string entityName, IEnumerable<CustomFieldDto> configs)
        {
            HashSet<int> submittedIds = configs.Where(c => c.FieldId > 0).Select(c => c.FieldId).ToHashSet();

            // The whole set is validated before anything is written: a rename that would collide
            // aborts the batch.
            List<CustomFieldDB> existing = await beasContext.CustomFields
                .Where(x => x.EntityName == entityName)
                .ToListAsync();

            // Any stored row whose id is absent from the submitted set is deleted. New rows (id 0)
            // never match a stored id, so an empty submission removes every definition of the
            // entity.
            List<CustomFieldDB> removed = existing.Where(x => !submittedIds.Contains(x.FieldId)).ToList();

            // Rows being deleted are left out of the siblings, so their names and columns are
            // already free for the rows validated below.
            List<CatalogRow> siblings = existing.Where(x => !removed.Contains(x)).Select(ToCatalogRow).ToList();

            var resolved = new List<(CustomFieldDomain Domain, int FieldId)>();

            foreach (CustomFieldDto config in configs)
            {
                // A submitted id that does not belong to this entity finds no sibling and is
                // treated as a new definition, so resolved records it with id 0.
                CatalogRow? current = config.FieldId > 0
                    ? siblings.FirstOrDefault(r => r.FieldId == config.FieldId)
                    : null;

                // Every definition is validated and run on data before the first change is staged,
                // so a failure part-way through leaves the database untouched.
                CustomFieldDomain domain = await ValidateDefinitionAsync(
                    config,
                    entityName,
                    current?.FieldName.Trim(),
                    current?.SourceColumn);

                FinaliseIdentity(domain, entityName, siblings, current?.FieldId ?? 0);

                await EnsureRunsOnDataAsync(domain, entityName);

                resolved.Add((domain, current?.FieldId ?? 0));

                siblings = WithUpserted(siblings, ToCatalogRow(domain, current?.FieldId ?? 0));
            }

            beasContext.CustomFields.RemoveRange(removed);

            foreach (var (domain, fieldId) in resolved)
            {
                if (fieldId == 0) beasContext.CustomFields.Add(CustomFieldMapper.FromDomainToDb(domain));
                else
                {
                    // Tracked instances from existing are changed in place, so the single
                    // SaveChangesAsync below writes deletes, inserts and updates together.
                    CustomFieldDB dbEntity = existing.First(x => x.FieldId == fieldId);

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
                }
            }

            // All writes are made before the snapshot refresh, so the runtime model is rebuilt
            // from the stored result.
            await beasContext.SaveChangesAsync();

            // Removed or renamed control columns would otherwise keep a stale typed shadow
            // property alive on the context model until restart.
            await projectionService.RefreshShadowSnapshotAsync();

            // The result is read back from the store so new rows come with their generated ids.
            return await Get().Where(x => x.EntityName == entityName).ToListAsync();
        }

        // Validation

        /// <summary>
        /// The single funnel for every save, plus <see cref="CheckAsync"/>. It validates exactly
        /// what is (or would be) stored and then runs the source-specific checks against the
        /// entity's live schema.
        /// </summary>
        private async Task<CustomFieldDomain> ValidateDefinitionAsync(
            CustomFieldDto dto,
            string entityName,
            string? existingFieldName,
            string? existingSourceColumn)
        {
            // Mapping runs before anything else, so every later check works on the domain object
            // that would be stored.
            CustomFieldDomain domain = CustomFieldMapper.FromDtoToDomain(dto);

            // Scope is decided by the route, never by the payload.
            domain.EntityName = entityName;

            // Normalising comes before Validate, so fields the kind does not use are cleared
            // instead of being rejected.
            NormaliseForKind(domain);

            // A rename (existing definition, or one being saved now) must reuse its name: it is
            // what the shadow property is already called, so a new one could not be built on top
            // of it. Only a brand-new definition gets a base name derived from what it shows.
            domain.FieldName = existingFieldName ?? BaseFieldName(domain);

            // The name and entity are fixed before this call, so Validate sees the values that
            // would actually be stored.
            domain.Validate();

            if (!CustomFieldEntityRegistry.IsSupported(entityName))
            {
                // Not a mapped entity: nothing else can be checked, matching the projection
                // service, which skips unknown entities silently.
                return domain;
            }

            // An unknown kind matches no case. Validate has already run by this point.
            switch (domain.SourceKind)
            {
                case "OwnColumn":
                    await ValidateOwnColumnAsync(domain, existingSourceColumn);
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
        /// Whether the definition can actually be read from the entity's data, or the problem
        /// raised while reading it. <c>Null</c> means it runs on the entity's own data.
        /// </summary>
        private async Task<string?> DataErrorOfAsync(CustomFieldDomain domain, string entityName)
        {
            if (!CustomFieldEntityRegistry.IsSupported(entityName)) return null;

            // The definition is run exactly as it would be read back, built through
            // ToResolvedColumn.
            string? error = await projectionService.TryExecuteDefinitionAsync(ToResolvedColumn(domain), entityName);
            // A blank error string counts as success.
            return string.IsNullOrWhiteSpace(error) ? null : "The definition is valid, but reading it from the data failed: " + error;
        }

        /// <summary>
        /// The same data check as <see cref="DataErrorOfAsync"/>, but turning the failure into
        /// the exception the save pipelines surface as a field-level 400. Every path that writes
        /// a row runs this first, so a definition that cannot be read is never stored.
        /// </summary>
        private async Task EnsureRunsOnDataAsync(CustomFieldDomain domain, string entityName)
        {
            string? dataError = await DataErrorOfAsync(domain, entityName);
            if (dataError != null) throw new ValidationException(dataError);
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
                Formula = domain.Formula
            };
        }

        /// <summary>
        /// Picks the final <c>FieldName</c>. A brand-new definition gets a base name from what it
        /// shows and is uniquified against its siblings; an existing one keeps exactly the name
        /// its shadow property already has.
        /// </summary>
        private void FinaliseIdentity(CustomFieldDomain domain, string entityName, IReadOnlyList<CatalogRow> siblings, int fieldId)
        {
            // Only a new definition is renamed. An existing one keeps its stored name, which is
            // also the name of its shadow property.
            if (fieldId == 0)
            {
                domain.FieldName = MakeUnique(domain.FieldName, siblings);

                if (CustomFieldEntityRegistry.IsSupported(entityName) && domain.SourceKind == "OwnColumn")
                {
                    // The uniquified name may differ from the one checked during validation, so it
                    // is checked against mapped properties again.
                    EnsureFieldNameIsFree(domain);
                }
            }

            // The check runs against the table as it would look after this save, not as it is now.
            EnsureDistinctOwnColumns(entityName, WithUpserted(siblings.ToList(), ToCatalogRow(domain, fieldId)));
        }

        /// <summary>
        /// Clears what the selected source kind does not use, so a field switched back to Own
        /// column does not drag a stale aggregation along.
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

                    // A related value is read through the navigation, so its size has nothing
                    // to do with any column.
                    domain.MaxLength = null;
                    break;
                case "Formula":
                    domain.SourceColumn = null;
                    domain.RelatedNav = null;
                    domain.Aggregation = null;
                    domain.MaxLength = null;
                    break;
                default:
                    // Invalid kind. Domain.Validate() is the one that names the allowed values,
                    // so leave the payload untouched here rather than guess a repair.
                    break;
            }
        }

        /// <summary>
        /// The source column must exist on the entity's table and its native type must admit
        /// <see cref="CustomFieldDomain.DataType"/>; the column's length becomes the cap that the
        /// runtime then enforces. An unbacked table is skipped rather than rejected, exactly as
        /// <see cref="ICustomFieldMetadataService"/> degrades when the schema cannot be read.
        /// </summary>
        private async Task ValidateOwnColumnAsync(CustomFieldDomain domain, string? existingSourceColumn)
        {
            // Throws for an entity the registry does not know. The caller only gets here for
            // supported entities.
            Type clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
            IEntityType entity = beasContext.Model.FindEntityType(clrType)
                ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

            // A column already mapped to a property -- its own key, or an explicit
            // Property(...).HasColumnName(...) -- is available on the entity itself. Backing a
            // duplicate custom field on top of it would write to the same column twice.
            var mappedProperties = entity.GetProperties().Where(p => !p.IsShadowProperty()).ToList();

            EnsureFieldNameIsFree(domain);

            Microsoft.EntityFrameworkCore.Metadata.IProperty? mapped = mappedProperties.FirstOrDefault(p =>
                string.Equals(p.GetColumnName(), domain.SourceColumn, StringComparison.OrdinalIgnoreCase));

            if (mapped != null)
            {
                throw new ValidationException(
                    $"Column '{domain.SourceColumn}' is already mapped to property '{mapped.Name}' of '{domain.EntityName}', " +
                    $"so it cannot also back a custom field. It is already available on the entity itself.");
            }

            // A SAP user field linked to another table would take any value typed into it
            // without the link being checked.
            IReadOnlyDictionary<string, string> linked;

            // Null, or unchanged apart from case and padding, counts as the same column, so the
            // linked-field lookup is skipped only when editing a field without changing its
            // column.
            if (string.Equals(existingSourceColumn?.Trim(), domain.SourceColumn?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // Already backs a definition of this same name: it was allowed once, and the
                // link being there now is not a new hazard.
                linked = new Dictionary<string, string>();
            }
            else
            {
                linked = await metadataService.GetLinkedUserFieldsAsync(domain.EntityName);
            }

            if (linked.TryGetValue(domain.SourceColumn!, out string? table))
            {
                throw new ValidationException(
                    $"Column '{domain.SourceColumn}' is a SAP user field linked to '{table}', so it cannot back a custom " +
                    $"field: SAP would store any value typed into it without checking the link.");
            }

            IReadOnlyDictionary<string, CustomFieldColumnType> columnTypes =
                await metadataService.GetColumnTypesAsync(domain.EntityName);

            // When the schema cannot be read, the column's existence, its type and MaxLength all
            // go unchecked and the submitted length is kept.
            if (columnTypes.Count == 0) return;

            if (!columnTypes.TryGetValue(domain.SourceColumn!, out CustomFieldColumnType column))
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

            // The payload's MaxLength is always replaced by the live column length.
            domain.MaxLength = column.MaxLength;
        }

        private void EnsureFieldNameIsFree(CustomFieldDomain domain)
        {
            Type clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
            IEntityType entity = beasContext.Model.FindEntityType(clrType)
                                 ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

            var mappedProperties = entity.GetProperties().Where(p => !p.IsShadowProperty()).ToList();

            // Matching ignores case, so "cf_amount" is rejected when a property "CF_Amount"
            // exists.
            if (mappedProperties.Any(p => string.Equals(p.Name, domain.FieldName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ValidationException(
                    $"The generated field name '{domain.FieldName}' is already a property of '{domain.EntityName}'. Use a different label.");
            }
        }

        /// <summary>
        /// Backing is a strict 1:1. A second live definition on the same <c>SourceColumn</c> of
        /// the same entity would plan an <c>AddProperty</c> for an already-planned shadow
        /// property.
        /// </summary>
        private static void EnsureDistinctOwnColumns(string entityName, IEnumerable<CatalogRow> resultingRows)
        {
            var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (CatalogRow r in resultingRows)
            {
                // Related and Formula rows also fill SourceColumn, so filtering by kind keeps
                // their field names out of the 1:1 check.
                if (!string.Equals(r.SourceKind?.Trim(), "OwnColumn", StringComparison.Ordinal)
                    || string.IsNullOrWhiteSpace(r.SourceColumn)) continue;

                string column = r.SourceColumn.Trim();

                // Seeing the same column twice under one field name is accepted. Only a second,
                // differently named definition on that column is rejected.
                if (seen.TryGetValue(column, out string? owner)
                    && !string.Equals(owner, r.FieldName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    throw new ValidationException(
                        $"Two custom fields on '{entityName}' both use column '{column}'. Each column can back only one custom field.");
                }

                seen[column] = r.FieldName.Trim();
            }
        }

        /// <summary>
        /// The navigation must exist, the field must exist on the related entity, and the
        /// aggregation must make sense for the result's cardinality, so a bad definition never
        /// becomes a 500 on every screen load. A collection also forces a concrete
        /// <see cref="CustomFieldDomain.Aggregation"/>, because the runtime refuses a collection
        /// without one.
        /// </summary>
        private void ValidateRelatedAgainstModel(CustomFieldDomain domain)
        {
            Type clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);
            IEntityType entity = beasContext.Model.FindEntityType(clrType)
                                 ?? throw new ValidationException($"Entity '{domain.EntityName}' is not mapped.");

            INavigation? nav = entity.GetNavigations()
                .FirstOrDefault(n => string.Equals(n.Name, domain.RelatedNav, StringComparison.OrdinalIgnoreCase));

            if (nav == null)
            {
                throw new ValidationException(
                    $"Navigation property '{domain.RelatedNav}' does not exist on {domain.EntityName}.");
            }

            IProperty? field = nav.TargetEntityType.GetProperties()
                .FirstOrDefault(p => string.Equals(p.Name, domain.SourceColumn, StringComparison.OrdinalIgnoreCase));

            if (field == null)
            {
                throw new ValidationException(
                    $"Field '{domain.SourceColumn}' does not exist on related entity '{nav.TargetEntityType.ClrType.Name}'.");
            }

            if (nav.IsCollection)
            {
                // Whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(domain.Aggregation))
                    throw new ValidationException($"'{domain.RelatedNav}' returns several records, so an aggregation is required.");
            }
            else
            {
                // A to-one navigation yields a single record, so any aggregation is meaningless.
                // Drop it rather than letting the runtime's own check reject the definition later
                // with a less friendly message; null stays null (accessor mode).
                domain.Aggregation = null;
            }

            // The comparison is case-sensitive, so only the exact strings "Sum" and "Avg" match.
            bool sumOrAvg = domain.Aggregation == "Sum" || domain.Aggregation == "Avg";

            // Sum/Avg only make sense over a numeric field. On a string, the runtime projection
            // would throw at read time -- on every screen load -- instead of failing once at save.
            if (sumOrAvg && !IsNumeric(field.ClrType))
            {
                throw new ValidationException(
                    $"{(domain.Aggregation == "Avg" ? "Average" : "Sum")} needs a numeric field, and '{domain.SourceColumn}' is not one " +
                    $"({(Nullable.GetUnderlyingType(field.ClrType) ?? field.ClrType).Name}). Use Count, First, Min or Max instead.");
            }

            // Count always gives "number" and Sum/Avg give "decimal"; other aggregations, and
            // none, take the type of the related field itself.
            string resultType = domain.Aggregation switch
            {
                "Count" => "number",
                _ => sumOrAvg
                    ? "decimal"
                    : CustomFieldTypeRules.DataTypeForClrType(field.ClrType)
            };

            // And whatever comes out must be shown in a matching data type: a related amount can
            // only be a number, a date only a date -- same rule as an own column's native type.
            if (!CustomFieldTypeRules.AllowedDataTypesLike(resultType)
                    .Contains(domain.DataType, StringComparer.OrdinalIgnoreCase))
            {
                throw new ValidationException(
                    $"'{domain.SourceColumn}' is {field.ClrType.Name}, which cannot be shown as '{domain.DataType}'. " +
                    $"Allowed here: {string.Join(", ", CustomFieldTypeRules.AllowedDataTypesLike(resultType))}.");
            }
        }

        private static bool IsNumeric(Type type)
        {
            // int? and decimal? count as numeric through their underlying type.
            Type t = Nullable.GetUnderlyingType(type) ?? type;

            return t == typeof(decimal) || t == typeof(double) || t == typeof(float)
                   || t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte);
        }

        /// <summary>
        /// A formula is compiled against the entity's custom fields without touching the
        /// database, so syntax, unknown operands and type mistakes all surface here instead of on
        /// the first screen load that reads the definition back.
        /// </summary>
        private async Task ValidateFormulaAsync(CustomFieldDomain domain)
        {
            Type clrType = CustomFieldEntityRegistry.ResolveClrType(domain.EntityName);

            // Every definition stored for the entity becomes a possible operand, including the
            // stored copy of the one being edited.
            var definitions = await beasContext.CustomFields
                .AsNoTracking()
                .Where(x => x.EntityName == domain.EntityName)
                .Select(x => new { x.FieldName, x.SourceKind, x.SourceColumn, x.DataType })
                .ToListAsync();

            IReadOnlyDictionary<string, CustomFieldColumnType> columnTypes =
                await metadataService.GetColumnTypesAsync(domain.EntityName);

            // Each operand is typed from its backing column when there is one, otherwise from
            // the data type the definition declares.
            IReadOnlyDictionary<string, Type> operands = CustomFieldExpressionBuilder.FormulaOperandsFrom(
                definitions.Select(r =>
                {
                    // A column missing from the schema, or a failed schema read (empty
                    // dictionary), falls back to the declared data type.
                    Type? type = r.SourceColumn != null && columnTypes.TryGetValue(r.SourceColumn.Trim(), out CustomFieldColumnType column)
                        ? CustomFieldTypeRules.ClrTypeForNativeType(column.NativeType)
                        : null;

                    return (r.FieldName, r.SourceKind,
                        type ?? CustomFieldTypeRules.ClrTypeForDataType((r.DataType ?? "text").Trim().ToLowerInvariant()));
                }));

            try
            {
                CustomFieldExpressionBuilder.Build(
                    clrType,
                    new ResolvedCustomColumn
                    {
                        FieldName = domain.FieldName,
                        Label = domain.Label ?? domain.FieldName,
                        SourceKind = "Formula",
                        DataType = domain.DataType,
                        Formula = domain.Formula
                    },
                    operands);
            }
            catch (FormulaSyntaxException bad)
            {
                // Syntax errors keep their position so CheckAsync can pass it back.
                throw new FormulaValidationException(bad.Message, bad.Position);
            }
            catch (Exception bad)
            {
                // Operator and type mistakes surface while building the expression, not while
                // parsing it.
                throw new ValidationException($"The formula could not be compiled: {bad.Message}");
            }
        }

        private static string BaseFieldName(CustomFieldDomain domain)
        {
            // Named from what the column shows, so it stays recognisable in Auditoría.
            string source = domain.SourceKind switch
            {
                "OwnColumn" => domain.SourceColumn ?? string.Empty,
                "Related" => (domain.RelatedNav ?? string.Empty) + (domain.SourceColumn ?? string.Empty),
                _ => string.Empty
            };

            string clean = Sanitise(source);

            // No column to borrow a name from (a formula, or a related field with nothing usable
            // in it): fall back to the label the user actually typed rather than to a constant.
            if (clean.Length == 0) clean = Sanitise(domain.Label ?? string.Empty);
            // Reached only when both the source and the label sanitise to nothing, e.g. a label
            // made of symbols alone.
            if (clean.Length == 0) clean = "Field";

            return FieldNamePrefix + Truncate(clean, MaxFieldNameLength - FieldNamePrefix.Length);
        }

        /// <summary>
        /// A copy of the siblings with the row about to be saved put in place of its stored
        /// version, so the checks see the resulting table.
        /// </summary>
        private static List<CatalogRow> WithUpserted(List<CatalogRow> siblings, CatalogRow row)
        {
            // For an existing row (FieldId > 0) the stored copy is matched by id, so a rename
            // still replaces it. A new row has no id yet, so any sibling carrying the same name is
            // dropped instead.
            List<CatalogRow> replaced = siblings
                .Where(r => row.FieldId > 0 ? r.FieldId != row.FieldId : !string.Equals(r.FieldName.Trim(), row.FieldName.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();

            replaced.Add(row);
            return replaced;
        }

        /// <summary>Appends <c>2</c>, <c>3</c>, … until the name is free, trimming the base so
        /// the whole thing still fits the column.</summary>
        private static string MakeUnique(string candidate, IReadOnlyList<CatalogRow> siblings)
        {
            // The comparison ignores case, so "CF_amount" counts as taken when "CF_Amount" exists.
            var taken = siblings.Select(r => r.FieldName.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);

            string result = candidate;
            int n = 2;

            // Each pass starts again from the untouched candidate, so the suffix replaces the
            // previous one rather than stacking: "CF_Amount" taken gives "CF_Amount2", then
            // "CF_Amount3". The base is cut by the suffix length only, e.g. a full 50-character
            // candidate becomes its first 49 characters plus "2".
            while (taken.Contains(result))
            {
                string suffix = n.ToString();
                result = Truncate(candidate, MaxFieldNameLength - suffix.Length) + suffix;
                n++;
            }

            return result;
        }

        /// <summary>
        /// Turns what the user sees into a name usable as an EF Core property name: ASCII letters
        /// and digits are kept, <c>_</c>, spaces and hyphens become <c>_</c>, and anything else is
        /// dropped. Consecutive underscores are then collapsed, ends trimmed, and a leading digit
        /// gets a prefix letter.
        /// </summary>
        private static string Sanitise(string value)
        {
            var result = new StringBuilder(value.Length);

            foreach (char character in value)
            {
                // char.IsLetterOrDigit also accepts non-ASCII letters and digits, so the ASCII
                // test is what keeps names to A–Z, a–z and 0–9.
                bool ascii = character < 128;

                if (ascii && char.IsLetterOrDigit(character)) result.Append(character);
                else if (character == '_' || character == ' ' || character == '-') result.Append('_');
                // Anything else -- a symbol, a non-ASCII letter -- is dropped rather than turned
                // into an underscore, which again could create runs of "_".
            }

            // Trimming comes before collapsing, so "_A__B_" becomes "A__B" and then "A_B".
            string collapsed = result.ToString().Trim('_');

            // "A - B" and "A_B" both arrive as "A__B".
            while (collapsed.Contains("__", StringComparison.Ordinal)) collapsed = collapsed.Replace("__", "_", StringComparison.Ordinal);

            // Still an identifier: a name starting with a digit ("123", "1stop") is rejected.
            if (collapsed.Length > 0 && char.IsDigit(collapsed[0])) collapsed = "F" + collapsed;

            return collapsed;
        }

        private static string Truncate(string value, int length)
        {
            return value.Length <= length ? value : value.Substring(0, length);
        }

        // Catalog rows for the uniqueness checks

        private async Task<List<CatalogRow>> LoadCatalogRowsAsync(string entityName)
        {
            // Read without tracking, so these rows never clash with the tracked entity an update
            // is changing.
            return (await beasContext.CustomFields
                .AsNoTracking()
                .Where(x => x.EntityName == entityName)
                .Select(x => new { x.FieldId, x.FieldName, x.SourceKind, x.SourceColumn })
                .ToListAsync())
                .Select(r => new CatalogRow
                {
                    FieldId = r.FieldId,
                    FieldName = r.FieldName,
                    SourceKind = r.SourceKind,
                    SourceColumn = r.SourceColumn
                })
                .ToList();
        }

        /// <summary>
        /// Only the columns the name and column-uniqueness checks need.
        /// </summary>
        private sealed class CatalogRow
        {
            public int       FieldId      { get; set; }
            public string    FieldName    { get; set; } = string.Empty;
            public string?   SourceKind   { get; set; }
            public string?   SourceColumn { get; set; }
        }

        private static CatalogRow ToCatalogRow(CustomFieldDB db)
        {
            return new CatalogRow
            {
                FieldId = db.FieldId,
                FieldName = db.FieldName,
                SourceKind = db.SourceKind,
                SourceColumn = db.SourceColumn
            };
        }

        private static CatalogRow ToCatalogRow(CustomFieldDomain domain, int fieldId)
        {
            return new CatalogRow
            {
                FieldId = fieldId,
                FieldName = domain.FieldName,
                SourceKind = domain.SourceKind,
                SourceColumn = domain.SourceColumn
            };
        }
    }
}
