using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Reflection;
using BeasBusiness.Data;
using BeasBusiness.Models.System.Metadata;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.OData.Edm;

namespace BeasBusiness.Services.Implementations.System.Metadata;

public sealed class MetadataService(
    BeasDbContext? context = null,
    ISchemaConstraintsProvider? schemaConstraints = null)
    : IMetadataService
{
    private readonly BeasDbContext? _context = context;
    private readonly ISchemaConstraintsProvider? _schemaConstraints = schemaConstraints;
    private static readonly Assembly ModelsAssembly = typeof(BeasBusiness.Models.Item.ItemDto).Assembly;

    /// <summary>
    /// Entity sets whose DTO or db model the naming convention does not resolve. The
    /// routing tool, utility, parallel and alternative sets share one db model per
    /// routing, each with its own DTO.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (Type Dto, Type? Db)> Overrides =
        new Dictionary<string, (Type Dto, Type? Db)>(StringComparer.OrdinalIgnoreCase)
        {
            ["ItemRoutingTool"] = (typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingToolDto), typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB)),
            ["ItemRoutingUtility"] = (typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingUtilityDto), typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB)),
            ["ItemRoutingParallel"] = (typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingParallelDto), typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB)),
            ["ItemRoutingAlternative"] = (typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingAlternativeDto), typeof(BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB)),
            ["WorkOrderRoutingTool"] = (typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingToolDto), typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingTUPADB)),
            ["WorkOrderRoutingUtility"] = (typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingUtilityDto), typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingTUPADB)),
            ["WorkOrderRoutingParallel"] = (typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingParallelDto), typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingTUPADB)),
            ["WorkOrderRoutingAlternative"] = (typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingAlternativeDto), typeof(BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingTUPADB)),

            // Internal and external maintenances each have their own DTO; both are
            // stored under MaintenanceObjectDB.
            ["InternalMaintenances"] = (typeof(BeasBusiness.Models.Maintenance.InternalMaintenance.InternalMaintenanceDto), typeof(BeasBusiness.Models.Resource.MaintenanceObject.MaintenanceObjectDB)),
            ["ExternalMaintenances"] = (typeof(BeasBusiness.Models.Maintenance.ExternalMaintenance.ExternalMaintenanceDto), typeof(BeasBusiness.Models.Resource.MaintenanceObject.MaintenanceObjectDB)),
        };

    /// <summary>
    /// Entity routes without an OData entity set, so no DTO is discoverable from the
    /// EDM models. The entity is declared here with its DTO and its db model.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (Type Dto, Type? Db)> WithoutEntitySet =
        new Dictionary<string, (Type Dto, Type? Db)>(StringComparer.OrdinalIgnoreCase)
        {
            // TimeReceipts has no entity set; its columns live on ProductionTimeDB.
            ["TimeReceipts"] = (typeof(BeasBusiness.Models.TimeReceipt.TimeReceiptDto), typeof(BeasBusiness.Models.ProductionTime.ProductionTimeDB)),
        };

    /// <summary>
    /// DTO property name to db-model property name, for DTOs whose property names differ
    /// from their db model. Properties not listed are resolved by the naming convention.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, IReadOnlyDictionary<string, string>> PropertyAliases =
        new Dictionary<Type, IReadOnlyDictionary<string, string>>
        {
            [typeof(BeasBusiness.Models.TimeReceipt.TimeReceiptDto)] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Remarks"] = "Grund",
                ["ToolId"] = "WkzId",
                ["PersonnelId"] = "PersId",
                ["ResourceId"] = "APlatzId",
                ["CostCenter"] = "KststId",
                ["CostElementId"] = "TimeTypeId",
                ["TimeType"] = "Typ",
                ["OrderName"] = "Auftrag",
                ["RUoM"] = "RmMe",
            },
        };

    /// <summary>
    /// Built once per process and shared by every instance, so the EDM models and the models
    /// assembly are scanned only on first use.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, (Type Dto, Type? Db)>> EntityTypes =
        new(BuildEntityTypes);

    /// <summary>
    /// Several entity sets can share one DTO type; the first entry in the set map wins, so
    /// constraints by DTO type follow the first route that used it.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<Type, (Type Dto, Type? Db)>> ByDtoType =
        new(() => EntityTypes.Value.Values
            .GroupBy(t => t.Dto)
            .ToDictionary(g => g.Key, g => g.First()));

    public Task<IReadOnlyDictionary<string, FieldConstraintsDto>?> GetConstraintsAsync(
        string entity, CancellationToken cancellationToken = default)
    {
        if (!EntityTypes.Value.TryGetValue(entity, out var types))
        {
            // Unknown entity: null rather than an empty dictionary.
            return Task.FromResult<IReadOnlyDictionary<string, FieldConstraintsDto>?>(null);
        }

        return BuildAsync(types, cancellationToken);
    }

    public Task<IReadOnlyDictionary<string, FieldConstraintsDto>?> GetConstraintsForDtoAsync(
        Type dtoType, CancellationToken cancellationToken = default)
    {
        if (!ByDtoType.Value.TryGetValue(dtoType, out var types))
        {
            return Task.FromResult<IReadOnlyDictionary<string, FieldConstraintsDto>?>(null);
        }

        return BuildAsync(types, cancellationToken);
    }

    public async Task<IReadOnlySet<string>> GetTextPropertiesRejectingNullAsync(
        Type dtoType, CancellationToken cancellationToken = default)
    {
        if (!ByDtoType.Value.TryGetValue(dtoType, out var types))
        {
            // An unknown DTO type gives an empty set, not null, unlike the constraint lookups.
            return new HashSet<string>();
        }

        var efType = types.Db is null ? null : _context?.Model.FindEntityType(types.Db);
        var columns = await ReadColumnsAsync(types.Db, efType, cancellationToken);

        var result = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in types.Dto.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Only settable string properties count; read-only ones and non-text types are never
            // reported.
            if (!property.CanWrite || property.PropertyType != typeof(string)) continue;

            var dbProperty = ResolveDbProperty(types.Dto, types.Db, efType, property.Name);
            // Without a schema provider, table or matching column, NotNull is unknown and the
            // property is not reported.
            if (FactsFor(columns, efType, dbProperty)?.NotNull == true) result.Add(property.Name);
        }

        return result;
    }

    private async Task<IReadOnlyDictionary<string, FieldConstraintsDto>> BuildAsync(
        (Type Dto, Type? Db) types, CancellationToken cancellationToken)
    {
        var efType = types.Db is null ? null : _context?.Model.FindEntityType(types.Db);
        var columns = await ReadColumnsAsync(types.Db, efType, cancellationToken);

        var result = new Dictionary<string, FieldConstraintsDto>();
        foreach (var property in types.Dto.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Read-only properties get no entry, so the result holds only fields a client can
            // send.
            if (!property.CanWrite) continue;

            var dbProperty = ResolveDbProperty(types.Dto, types.Db, efType, property.Name);
            result[property.Name] = BuildConstraints(property, dbProperty, FactsFor(columns, efType, dbProperty));
        }
        return result;
    }

    /// <summary>
    /// Reads the column-level constraints of the entity's table, when there is one. Without
    /// a db model, a schema provider or a table name the result is null and the metadata is
    /// resolved from the DTO alone.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, ColumnFacts>?> ReadColumnsAsync(
        Type? db, IEntityType? efType, CancellationToken cancellationToken)
    {
        if (db is null || _schemaConstraints is null)
        {
            return null;
        }

        // The EF table name comes first; the TableAttribute is used only when the db class is not
        // in the EF model.
        var table = efType?.GetTableName() ?? db.GetCustomAttribute<TableAttribute>()?.Name;
        return table is null ? null
            : await _schemaConstraints.GetColumnFactsAsync(table, cancellationToken);
    }

    /// <summary>
    /// Resolves the db-model property a DTO property maps to. A listed alias is the only
    /// candidate; otherwise the DTO name itself, then with a "Code" suffix, then with an
    /// "Id" suffix.
    /// <para>
    /// A candidate only counts when the EF model knows it, or, without an EF model, when it
    /// carries a <see cref="ColumnAttribute"/>.
    /// </para>
    /// </summary>
    private static PropertyInfo? ResolveDbProperty(
        Type dto, Type? db, IEntityType? efType, string name)
    {
        if (db is null)
        {
            return null;
        }

        // A listed alias replaces the convention entirely: if the aliased property is missing or
        // unmapped, the DTO property gets no db property, and the name, "Code" and "Id" forms are
        // not tried.
        var candidates = PropertyAliases.TryGetValue(dto, out var aliases)
            && aliases.TryGetValue(name, out var aliased)
            ? new[] { aliased }
            : new[] { name, name + "Code", name + "Id" };

        foreach (var candidate in candidates)
        {
            var property = db.GetProperty(candidate, BindingFlags.Public | BindingFlags.Instance);
            if (property is null)
            {
                continue;
            }

            // With an EF model, a property on the db class that EF does not map (ignored or
            // computed) is skipped even though reflection finds it; without one, only a
            // ColumnAttribute makes a candidate count.
            if (efType is not null
                ? efType.FindProperty(candidate) is not null
                : property.GetCustomAttribute<ColumnAttribute>() is not null)
            {
                return property;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the column that backs a db-model property, preferring the EF model because it
    /// is what the provider writes against and it honours renames.
    /// </summary>
    private static ColumnFacts? FactsFor(
        IReadOnlyDictionary<string, ColumnFacts>? columns, IEntityType? efType, PropertyInfo? db)
    {
        if (columns is null || db is null)
        {
            return null;
        }

        // The EF column name comes first, then the ColumnAttribute name, then the property name
        // itself. The result must match the keys returned by the schema provider for the lookup to
        // hit.
        var name = efType?.FindProperty(db.Name)?.GetColumnName()
            ?? db.GetCustomAttribute<ColumnAttribute>()?.Name
            ?? db.Name;

        return columns.GetValueOrDefault(name);
    }

    private static IReadOnlyDictionary<string, (Type Dto, Type? Db)> BuildEntityTypes()
    {
        var modelTypes = ModelsAssembly.GetTypes();
        var result = new Dictionary<string, (Type Dto, Type? Db)>(StringComparer.OrdinalIgnoreCase);

        // The RENRIZA entity routes are declared centrally in ODataEdmModel. Declared routes
        // win over the routes without an entity set added below.
        AddModel(result, modelTypes, ODataEdmModel.GetRenrizaEdmModel());

        // The System OData surface declares its routes the same way.
        AddModel(result, modelTypes, ODataEdmModel.GetSystemEdmModel());

        // Routes without an entity set are added last, so any EDM set of the same name takes
        // precedence.
        foreach (var (name, types) in WithoutEntitySet)
        {
            if (!result.ContainsKey(name))
            {
                result[name] = types;
            }
        }

        return result;
    }

    private static void AddModel(
        Dictionary<string, (Type Dto, Type? Db)> result,
        Type[] modelTypes,
        IEdmModel model)
    {
        foreach (var set in model.EntityContainer.EntitySets())
        {
            // Sets already added win, so for a name in both EDM models the RENRIZA model's entry is
            // kept, since it is added first.
            if (result.ContainsKey(set.Name))
            {
                continue;
            }

            // Overrides are applied only to names that appear as entity sets; an override key with
            // no matching set is never used.
            if (Overrides.TryGetValue(set.Name, out var overridden))
            {
                result[set.Name] = overridden;
                continue;
            }

            // The DTO is looked up by the entity type's name, not the set's.
            var entityType = set.EntityType.Name;
            // Example: an entity type "ItemDto" yields core "Item", then DTO "ItemDto" or "Item"
            // and db model "ItemDB". A db model that is not found leaves Db null, and the metadata
            // then comes from the DTO alone.
            var core = entityType.EndsWith("Dto", StringComparison.Ordinal)
                ? entityType[..^"Dto".Length]
                : entityType;

            // Matching is by simple type name across the whole assembly, so when two namespaces
            // hold the same name, the first type returned by GetTypes is taken.
            var dto = Array.Find(modelTypes, t => t.Name == $"{core}Dto")
                ?? Array.Find(modelTypes, t => t.Name == core);
            // Sets whose DTO cannot be found are left out, so GetConstraintsAsync returns null for
            // them.
            if (dto is null)
            {
                continue;
            }

            var db = Array.Find(modelTypes, t => t.Name == $"{core}DB");
            result[set.Name] = (dto, db);
        }
    }

    private static FieldConstraintsDto BuildConstraints(
        PropertyInfo dto, PropertyInfo? db, ColumnFacts? column)
    {
        var type = MapType(dto.PropertyType);
        var isString = type == "string";
        var isNumber = type == "number";

        var constraints = new FieldConstraintsDto
        {
            Type = type,
            Required = dto.GetCustomAttribute<RequiredAttribute>() is not null
                || dto.GetCustomAttribute<global::System.Runtime.CompilerServices.RequiredMemberAttribute>() is not null,
        };

        if (isString)
        {
            // The column width and the DTO's own limit; the tighter one wins.
            constraints.MaxLength = ResolveMaxLength(dto, db, column?.MaxLength);
            // The DTO's minimum length wins outright; the db model is looked at only when the DTO
            // declares none.
            constraints.MinLength = MinLengthOf(dto) ?? (db is null ? null : MinLengthOf(db));
        }
        else if (isNumber)
        {
            constraints.Scale = ResolveScale(dto, db, column);
            ResolveRange(constraints, dto, db, column);
        }

        // The DTO's pattern wins; the db model's pattern is used only when the DTO has none.
        var regex = dto.GetCustomAttribute<RegularExpressionAttribute>()
            ?? (db?.GetCustomAttribute<RegularExpressionAttribute>());
        if (regex is not null)
        {
            constraints.Pattern = regex.Pattern;
        }

        return constraints;
    }

    /// <summary>
    /// The tighter of the column width and the DTO's own limit. Without a column width, the
    /// DTO's own limit, else the db model's own limit.
    /// </summary>
    private static int? ResolveMaxLength(
        PropertyInfo dto, PropertyInfo? db, int? columnWidth)
    {
        var viaDto = MaxLengthOf(dto);

        // Example: column width 50 with [MaxLength(30)] on the DTO gives 30; width 50 with no DTO
        // limit gives 50. Without a column width, the db model's attribute is used only when the
        // DTO has none.
        return columnWidth is null
            ? viaDto ?? (db is null ? null : MaxLengthOf(db))
            : viaDto is null ? columnWidth : Math.Min(columnWidth.Value, viaDto.Value);
    }

    /// <summary>
    /// The column's declared scale, else the scale of a <see cref="PrecisionAttribute"/> on
    /// the db model, else on the DTO, else none.
    /// </summary>
    private static int? ResolveScale(PropertyInfo dto, PropertyInfo? db, ColumnFacts? column)
    {
        // A scale read from the live column takes precedence over attributes on the db model or
        // DTO.
        if (column?.Scale is not null)
        {
            return column.Scale;
        }

        var configured = (db?.GetCustomAttribute<PrecisionAttribute>())
            ?? dto.GetCustomAttribute<PrecisionAttribute>();

        return configured?.Scale;
    }

    /// <summary>
    /// The range of a numeric column: the bounds its precision and scale allow, taking the
    /// column's declared precision, else the <see cref="PrecisionAttribute"/> of the db model
    /// or the DTO. A <see cref="RangeAttribute"/> on the DTO or the db model may only tighten it.
    /// </summary>
    private static void ResolveRange(
        FieldConstraintsDto constraints, PropertyInfo dto, PropertyInfo? db, ColumnFacts? column)
    {
        // Precision follows the same order as scale: the live column first, then the db model,
        // then the DTO.
        var precision = column?.Precision
            ?? (db?.GetCustomAttribute<PrecisionAttribute>())?.Precision
            ?? (dto.GetCustomAttribute<PrecisionAttribute>())?.Precision;

        // DECIMAL(p, s) holds magnitudes below 10^(p - s), i.e. at most the value of nine
        // repeated to (p - s) places. No integer digits, or more than 28, yield no bound.
        var scale = constraints.Scale ?? 0;
        // A precision equal to or below the scale leaves no integer digits, and one past 28
        // integer digits is not bounded here; in both cases Min and Max stay unset, so only a
        // RangeAttribute can set them.
        if (precision is { } p && p > scale && p - scale <= 28)
        {
            // Example: DECIMAL(4, 2) gives 10^2 - 10^-2 = 99.99, so Min is -99.99 and Max is
            // 99.99. DECIMAL(5, 0) gives 10^5 - 1 = 99999.
            var bound = Math.Pow(10, p - scale) - Math.Pow(10, -scale);
            constraints.Max = bound;
            constraints.Min = -bound;
        }

        var range = dto.GetCustomAttribute<RangeAttribute>()
            ?? (db?.GetCustomAttribute<RangeAttribute>());
        if (range is null)
        {
            return;
        }

        // A Minimum or Maximum that cannot be converted to double is treated as absent rather than
        // failing the whole request.
        var minimum = ToDouble(range.Minimum);
        var maximum = ToDouble(range.Maximum);

        // Tighten, never widen: a [Range(0, 200)] on a decimal(4, 2) column reaches
        // |value| <= 99.99, and the declared range must not push it out past that.
        constraints.Min = minimum is { } lower
            ? Math.Max(lower, constraints.Min ?? lower) : constraints.Min;
        constraints.Max = maximum is { } upper
            ? Math.Min(upper, constraints.Max ?? upper) : constraints.Max;
    }

    private static int? MaxLengthOf(PropertyInfo property)
    {
        var maxLength = property.GetCustomAttribute<MaxLengthAttribute>();
        // A MaxLength with no positive length counts as unset and falls through to StringLength.
        if (maxLength is not null && maxLength.Length > 0)
        {
            return maxLength.Length;
        }

        return property.GetCustomAttribute<StringLengthAttribute>()?.MaximumLength;
    }

    private static int? MinLengthOf(PropertyInfo property)
    {
        var minLength = property.GetCustomAttribute<MinLengthAttribute>();
        if (minLength is not null && minLength.Length > 0)
        {
            return minLength.Length;
        }

        var stringLength = property.GetCustomAttribute<StringLengthAttribute>();
        // A StringLength minimum of zero is its default and is reported as no minimum.
        return stringLength?.MinimumLength is > 0 ? stringLength.MinimumLength : null;
    }

    private static double? ToDouble(object? value)
    {
        if (value is null)
        {
            return null;
        }

        try
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string MapType(Type type)
    {
        // Nullable value types map as their underlying type; any type not listed, including Guid,
        // enums and byte, maps to "string".
        var underlying = Nullable.GetUnderlyingType(type) ?? type;

        if (underlying == typeof(bool))
        {
            return "boolean";
        }
        if (underlying == typeof(DateTime) || underlying == typeof(DateOnly))
        {
            return "date";
        }
        if (underlying == typeof(short) || underlying == typeof(int) || underlying == typeof(long)
            || underlying == typeof(decimal) || underlying == typeof(double) || underlying == typeof(float))
        {
            return "number";
        }
        return "string";
    }
}
