using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BeasBusiness.Models.CustomField;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

/// <summary>
/// Turns a resolved custom column + the host entity's CLR type into one shapeable projection
/// (<c>e =&gt; (object)expr</c>). Every <see cref="Microsoft.EntityFrameworkCore.EF.Property{T}"/>
/// call carries the column's storage type explicitly. The value expression is boxed to
/// <c>object</c> at the projection boundary.
/// <para>
/// Everything derives from the resolved column: <c>OwnColumn</c> reads the column itself,
/// <c>Formula</c> is parsed against the entity's scalar properties and the supplied formula operands,
/// <c>Related</c> reads through a navigation property of the entity. To add a supported source is
/// one <c>SourceKind</c> value plus a branch here.
/// </para>
/// </summary>
internal static class CustomFieldExpressionBuilder
{
    public static LambdaExpression Build(
        Type entityClrType,
        ResolvedCustomColumn column,
        IReadOnlyDictionary<string, Type> formulaOperands = null)
    {
        var param = Expression.Parameter(entityClrType, "e");

        // SourceKind is matched exactly and case-sensitively here, unlike the trimmed comparison
        // in FormulaOperandsFrom.
        var body = column.SourceKind switch
        {
            "OwnColumn" => BuildOwnColumn(param, column),
            "Formula" => BuildFormula(param, entityClrType, column, formulaOperands),
            "Related" => BuildRelated(param, entityClrType, column),
            _ => throw new NotSupportedException($"SourceKind '{column.SourceKind}' is not projectable."),
        };

        // Boxing only when needed avoids a redundant object-to-object Convert when the body is
        // already object.
        if (body.Type != typeof(object))
        {
            body = Expression.Convert(body, typeof(object));
        }

        return Expression.Lambda(body, param);
    }

    /// <summary>
    /// The column's own value, read at its STORAGE type through <c>EF.Property</c>.
    /// </summary>
    private static Expression BuildOwnColumn(ParameterExpression param, ResolvedCustomColumn column)
    {
        var storageType = StorageTypeOf(column);

        // The storage type is the generic argument, so EF reads the column as it is stored.
        // Passing the field name as a constant is what EF.Property expects in a query.
        return Expression.Call(
            typeof(EF).GetMethod(nameof(EF.Property))!.MakeGenericMethod(storageType),
            param,
            Expression.Constant(column.FieldName));
    }

    /// <summary>The .NET type the column is physically stored as.</summary>
    internal static Type StorageTypeOf(ResolvedCustomColumn column) =>
        column.StorageClrType ?? CustomFieldTypeRules.ClrTypeForDataType(column.DataType);

    /// <summary>
    /// Parses the column's formula into an expression over the entity. Identifiers resolve to the
    /// entity's scalar properties first, then to the supplied formula operands.
    /// </summary>
    private static Expression BuildFormula(
        ParameterExpression param, Type entityClrType, ResolvedCustomColumn column, IReadOnlyDictionary<string, Type> formulaOperands)
    {
        return FormulaExpressionParser.Parse(column.Formula, identifier =>
        {
            var property = entityClrType.GetProperty(
                identifier,
                BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

            // Own entity scalars are ordinary mapped properties. Navigation/collection properties
            // are not scalars and are not resolved here.
            if (property is not null && IsScalar(property.PropertyType))
            {
                return Expression.Property(param, property);
            }

            // A catalog column that is not a member of this CLR class is read through EF.Property
            // at its storage type.
            return formulaOperands is not null
                && formulaOperands.TryGetValue(identifier, out var storageType)
                ? Expression.Call(
                    typeof(Microsoft.EntityFrameworkCore.EF).GetMethod(nameof(EF.Property))!.MakeGenericMethod(storageType),
                    param,
                    Expression.Constant(identifier))
                : null;
        });
    }

    /// <summary>
    /// The operand names a formula may reference: the <c>OwnColumn</c> rows of the catalog, each
    /// with its .NET storage type. Names are trimmed and looked up case-insensitively.
    /// </summary>
    internal static IReadOnlyDictionary<string, Type> FormulaOperandsFrom(
        IEnumerable<(string FieldName, string SourceKind, Type StorageClrType)> catalogRows)
    {
        // The comparer makes operand lookup case-insensitive, like the IgnoreCase property lookup
        // in BuildFormula.
        var operands = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        foreach (var (fieldName, sourceKind, storageClrType) in catalogRows)
        {
            // Only OwnColumn rows become operands, and a sourceKind with surrounding spaces still
            // matches. A null sourceKind is skipped.
            if (string.Equals(sourceKind?.Trim(), "OwnColumn", StringComparison.Ordinal))
            {
                // A later row with the same trimmed name, in any casing, overwrites the earlier
                // one.
                operands[fieldName.Trim()] = storageClrType;
            }
        }

        return operands;
    }

    private static bool IsScalar(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        // Nullable wrappers are unwrapped first, so int? and Guid? count as scalars too.
        return t.IsPrimitive
            || t.IsEnum
            || t == typeof(string)
            || t == typeof(decimal)
            || t == typeof(DateTime)
            || t == typeof(DateOnly)
            || t == typeof(DateTimeOffset)
            || t == typeof(TimeSpan)
            || t == typeof(TimeOnly)
            || t == typeof(Guid);
    }

    /// <summary>
    /// <c>e.Related.x</c> for a to-one reference, or an aggregate over the related entities for a
    /// to-many collection.
    /// </summary>
    private static Expression BuildRelated(ParameterExpression param, Type entityClrType, ResolvedCustomColumn column)
    {
        var navProp = entityClrType.GetProperty(
            column.RelatedNav,
            BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)
            ?? throw new NotSupportedException(
                $"Navigation property '{column.RelatedNav}' not found on {entityClrType.Name}.");

        var navType = navProp.PropertyType;
        // A string counts as to-one because GetEnumerableElementType excludes it, even though
        // string implements IEnumerable<char>.
        var elementType = GetEnumerableElementType(navType); // null → to-one reference

        if (elementType is null)
        {
            var singleAccess = Expression.Property(param, navProp);
            var relProp = navType.GetProperty(
                column.SourceColumn,
                BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)
                ?? throw new NotSupportedException($"Column '{column.SourceColumn}' not found on {navType.Name}.");

            // When the relation is absent the value is null.
            return Expression.Condition(
                Expression.Equal(singleAccess, Expression.Constant(null, navType)),
                Expression.Constant(null, MakeNullable(relProp.PropertyType)),
                Expression.Convert(Expression.Property(singleAccess, relProp), MakeNullable(relProp.PropertyType)));
        }

        var lambdaParam = Expression.Parameter(elementType, "r");
        var collectionProp = elementType.GetProperty(
            column.SourceColumn,
            BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)
            ?? throw new NotSupportedException($"Column '{column.SourceColumn}' not found on {elementType.Name}.");

        var navAccess = Expression.Property(param, navProp);
        // A missing aggregation means Count.
        var aggregation = column.Aggregation ?? "Count";

        if (aggregation == "Count")
        {
            // Count ignores SourceColumn's value, but SourceColumn must still name a property on
            // the element type or the lookup above throws.
            return CallEnumerable(nameof(Enumerable.Count), [elementType], navAccess);
        }

        // First: the value of the entity favored by the primary keys in key order, found by
        // cascading Min picks of the key columns.
        if (aggregation == "First")
        {
            return BuildFirst(navAccess, elementType, collectionProp);
        }

        switch (aggregation)
        {
            case "Sum":
            case "Avg":
            {
                var projected = ToNullableDecimal(Expression.Property(lambdaParam, collectionProp), collectionProp, aggregation);
                var selector = Expression.Lambda(
                    typeof(Func<,>).MakeGenericType(elementType, typeof(decimal?)),
                    projected,
                    lambdaParam);

                // The decimal? Sum over an empty collection gives 0, while the decimal? Average
                // gives null.
                return Expression.Call(
                    SelectorAggregate(aggregation == "Sum" ? nameof(Enumerable.Sum) : nameof(Enumerable.Average), typeof(decimal?))
                        .MakeGenericMethod(elementType),
                    navAccess,
                    selector);
            }

            case "Min":
            case "Max":
            {
                // Stay in the value's own nullable type (int? / long? / decimal? / DateTime? / …);
                // it is widened to object at the projection boundary.
                var valueType = MakeNullable(collectionProp.PropertyType);

                var selector = Expression.Lambda(
                    typeof(Func<,>).MakeGenericType(elementType, valueType),
                    Expression.Convert(Expression.Property(lambdaParam, collectionProp), valueType),
                    lambdaParam);

                return Expression.Call(
                    GenericSelectorAggregate(aggregation == "Min" ? nameof(Enumerable.Min) : nameof(Enumerable.Max))
                        .MakeGenericMethod(elementType, valueType),
                    navAccess,
                    selector);
            }

            default:
                throw new NotSupportedException(
                    $"Aggregation '{aggregation}' over a to-many navigation is not supported; use a code provider.");
        }
    }

    /// <summary>
    /// The "First" aggregation: for each primary key in order, the collection is narrowed to the
    /// entities whose key equals the minimum of that key; the result is the Max of the target value
    /// over what remains.
    /// </summary>
    private static Expression BuildFirst(Expression collection, Type elementType, PropertyInfo targetProp)
    {
        var keyProps = KeyPropertiesOf(elementType);

        var filtered = collection;
        // With no key properties the loop does nothing and the result is the Max of the target
        // over the whole collection.
        foreach (var keyProp in keyProps)
        {
            // Keys are widened to nullable so Min returns null on an empty set instead of
            // throwing; Equal then needs both sides at the same nullable type.
            var keyType = MakeNullable(keyProp.PropertyType);
            var keyParam = Expression.Parameter(elementType, "x");
            var keySelector = Expression.Lambda(
                typeof(Func<,>).MakeGenericType(elementType, keyType),
                Expression.Convert(Expression.Property(keyParam, keyProp), keyType),
                keyParam);

            var min = Expression.Call(
                GenericSelectorAggregate(nameof(Enumerable.Min)).MakeGenericMethod(elementType, keyType),
                filtered,
                keySelector);

            var whereParam = Expression.Parameter(elementType, "r");
            // The key is converted to the nullable key type so it can be compared with the
            // nullable Min result.
            var whereLambda = Expression.Lambda(
                Expression.Equal(Expression.Convert(Expression.Property(whereParam, keyProp), keyType), min),
                whereParam);

            filtered = CallEnumerable(nameof(Enumerable.Where), [elementType], filtered, whereLambda);
        }

        // A boolean value folds to: null when nothing remains, otherwise whether any remaining
        // entity holds true.
        if ((Nullable.GetUnderlyingType(targetProp.PropertyType) ?? targetProp.PropertyType) == typeof(bool))
        {
            var param = Expression.Parameter(elementType, "v");
            var predicate = Expression.Lambda(
                Expression.Equal(
                    Expression.Convert(Expression.Property(param, targetProp), typeof(bool?)),
                    Expression.Constant(true, typeof(bool?))),
                param);
            // The outer Any separates an empty collection (null) from one where no entity holds
            // true (false). A null target counts as not true.
            return Expression.Condition(
                CallEnumerable(nameof(Enumerable.Any), [elementType], filtered),
                Expression.Convert(
                    CallEnumerable(nameof(Enumerable.Any), [elementType], filtered, predicate),
                    typeof(bool?)),
                Expression.Constant(null, typeof(bool?)));
        }

        var valueType = MakeNullable(targetProp.PropertyType);
        var valueParam = Expression.Parameter(elementType, "v");
        var valueLambda = Expression.Lambda(
            typeof(Func<,>).MakeGenericType(elementType, valueType),
            Expression.Convert(Expression.Property(valueParam, targetProp), valueType),
            valueParam);

        // Max over the survivors keeps the result deterministic when several entities share the
        // minimal key values, and it is null on an empty collection because the value type is
        // nullable.
        return Expression.Call(
            GenericSelectorAggregate(nameof(Enumerable.Max)).MakeGenericMethod(elementType, valueType),
            filtered,
            valueLambda);
    }

    /// <summary>
    /// The primary-key members in order: those named by a <c>[PrimaryKey(...)]</c> attribute on the
    /// type, otherwise the <c>[Key]</c> properties ordered by their column order.
    /// </summary>
    private static IReadOnlyList<PropertyInfo> KeyPropertiesOf(Type type)
    {
        // A PrimaryKey attribute takes precedence and its name order is the key order. Names that
        // match no public instance property are dropped silently.
        if (type.GetCustomAttribute<Microsoft.EntityFrameworkCore.PrimaryKeyAttribute>(inherit: true) is { } pka)
        {
            return pka.PropertyNames
                .Select(name => type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance))
                .OfType<PropertyInfo>()
                .ToList();
        }

        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetCustomAttribute<KeyAttribute>(inherit: true) is not null)
            .OrderBy(p => p.GetCustomAttribute<ColumnAttribute>(inherit: true)?.Order ?? 0)
            .ToList();
    }

    /// <summary>
    /// A LINQ Enumerable aggregate whose selector result type is <paramref name="selectorResult"/>,
    /// e.g. <c>Enumerable.Sum(IEnumerable&lt;TSource&gt;, Func&lt;TSource,decimal?&gt;)</c>.
    /// </summary>
    private static MethodInfo SelectorAggregate(string method, Type selectorResult) => typeof(Enumerable)
        .GetMethods(BindingFlags.Public | BindingFlags.Static)
        .First(m =>
            m.Name == method
            && m.GetGenericArguments().Length == 1
            && m.GetParameters().Length == 2
            && m.GetParameters()[1].ParameterType.IsGenericType
            && m.GetParameters()[1].ParameterType.GetGenericArguments() is { } a
            && a[^1] == selectorResult);

    /// <summary>
    /// A LINQ Enumerable aggregate over (TSource, TResult) — the Min/Max family, instantiated per
    /// comparable type.
    /// </summary>
    private static MethodInfo GenericSelectorAggregate(string method) => typeof(Enumerable)
        .GetMethods(BindingFlags.Public | BindingFlags.Static)
        .First(m =>
            m.Name == method
            && m.GetGenericArguments().Length == 2
            && m.GetParameters().Length == 2);

    /// <summary>
    /// Sum/Avg run over a numeric column only: the selector yields <c>decimal?</c>. A non-numeric
    /// column is rejected with <see cref="NotSupportedException"/>.
    /// </summary>
    private static Expression ToNullableDecimal(Expression value, PropertyInfo property, string aggregation)
    {
        var propType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

        // Only these CLR numeric types are accepted; any other type throws NotSupportedException,
        // so Sum/Avg never see a non-numeric column.
        if (propType != typeof(decimal) && propType != typeof(double) && propType != typeof(float)
            && propType != typeof(int) && propType != typeof(long) && propType != typeof(short)
            && propType != typeof(byte))
        {
            throw new NotSupportedException(
                $"Aggregation '{aggregation}' needs a numeric column, but '{property.Name}' is {propType.Name}.");
        }

        // Converting to decimal? lets one Sum/Average overload serve every accepted numeric type.
        return Expression.Convert(value, typeof(decimal?));
    }

    /// <summary>
    /// Closed-generic call to a LINQ <see cref="Enumerable"/> method by name and type arguments —
    /// e.g. <c>Enumerable.Count&lt;TSource&gt;(IEnumerable&lt;TSource&gt;)</c>.
    /// </summary>
    private static Expression CallEnumerable(string method, Type[] typeArgs, params Expression[] args)
    {
        var m = typeof(Enumerable)
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(x => x.Name == method && x.GetParameters().Length == args.Length)
            .MakeGenericMethod(typeArgs);

        return Expression.Call(m, args);
    }

    private static Type? GetEnumerableElementType(Type type)
    {
        if (type == typeof(string))
        {
            return null;
        }

        // The type itself is included when generic, so a navigation declared as IEnumerable<T> is
        // recognised; GetInterfaces does not return it.
        var iface = type.GetInterfaces()
            .Concat(type.IsGenericType ? new[] { type } : Array.Empty<Type>())
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

        return iface?.GetGenericArguments()[0];
    }

    private static Type? MakeNullable(Type t) =>
        t.IsValueType && Nullable.GetUnderlyingType(t) is null
            ? typeof(Nullable<>).MakeGenericType(t)
            : t;

    /// <summary>
    /// The wire type → code type mapping — delegates to
    /// <see cref="CustomFieldTypeRules.ClrTypeForDataType"/>.
    /// </summary>
    internal static Type ClrTypeForDataType(string? dataType) => CustomFieldTypeRules.ClrTypeForDataType(dataType);
}
