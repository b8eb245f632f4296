/*
 * Turns one resolved custom column into a lambda that reads its value from a record of the given
 * CLR type, boxed to object. Build creates the record parameter and passes it to one of three
 * branches. The own-column branch reads a column by name through EF.Property. The formula branch
 * parses a formula whose identifiers bind to scalar properties or to operand columns. The related
 * branch either reads through a to-one navigation with a null guard or aggregates over a to-many
 * collection. FormulaOperandsFrom builds the operand dictionary that callers pass to Build for
 * formula columns.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Data;
using BeasBusiness.Models.CustomField;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

/// <summary>
/// Builds a LINQ expression computing one resolved column's value from the record
/// parameter, boxed to <see cref="object"/>. Operands are name-matched against
/// properties on the record type. Columns that cannot be projected raise
/// <see cref="NotSupportedException"/>.
/// </summary>
internal static class CustomFieldExpressionBuilder
{
    public static LambdaExpression Build(Type entityClrType,
        ResolvedCustomColumn column,
        IReadOnlyDictionary<string, Type>? formulaOperands = null)
    {
        // Every branch builds against this one parameter, so the finished lambda takes exactly one
        // argument.
        var param = Expression.Parameter(entityClrType, "e");
        // Source kinds are matched exactly and case-sensitively, so "ownColumn" falls to the
        // throwing arm.
        Expression body = column.SourceKind switch
        {
            "OwnColumn" => BuildOwnColumn(param, column),
            "Formula" => BuildFormula(param, entityClrType, column, formulaOperands),
            "Related" => BuildRelated(param, entityClrType, column),
            _ => throw new NotSupportedException($"SourceKind '{column.SourceKind}' is not projectable.")
        };

        // Any body not already typed object is wrapped, value types such as the int from Count and
        // reference types such as string alike, so the lambda always returns object.
        if (body.Type != typeof(object))
            body = Expression.Convert(body, typeof(object));
        return Expression.Lambda(body, param);
    }

    /// <summary>
    /// Emits EF.Property&lt;T&gt;(e, FieldName), which names the column by string rather than
    /// through a CLR member, with T taken from StorageTypeOf.
    /// </summary>
    private static Expression BuildOwnColumn(ParameterExpression param, ResolvedCustomColumn column)
    {
        var clrType = StorageTypeOf(column);
        var property = typeof(EF).GetMethod(nameof(EF.Property))!.MakeGenericMethod(clrType);
        return Expression.Call(property, param, Expression.Constant(column.FieldName));
    }

    /// <summary>
    /// An explicit StorageClrType takes precedence; only when it is null is the type derived from
    /// DataType.
    /// </summary>
    internal static Type StorageTypeOf(ResolvedCustomColumn column)
        => column.StorageClrType ?? CustomFieldTypeRules.ClrTypeForDataType(column.DataType);

    // The formula's identifiers resolve to scalar properties of the record type
    // or, failing that, to the declared operand columns.
    private static Expression BuildFormula(ParameterExpression param, Type entityClrType,
        ResolvedCustomColumn column, IReadOnlyDictionary<string, Type>? formulaOperands)
    {
        // The resolver returns null for an identifier that matches neither a scalar property nor
        // an operand, and leaves that case to the parser.
        return FormulaExpressionParser.Parse(column.Formula!, identifier =>
        {
            // A CLR member shadows a column of the same name: the type's own
            // property wins, the column is the fallback.
            var property = entityClrType.GetProperty(identifier,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Non-scalar properties such as navigations or collections are passed over, so an
            // operand column with the same name can still bind. The lookup ignores case, so
            // "amount" finds Amount.
            if (property != null && IsScalar(property.PropertyType))
                return Expression.Property(param, property);

            // Lookup uses the dictionary's own comparer; one built by FormulaOperandsFrom ignores
            // case.
            if (formulaOperands != null
                && formulaOperands.TryGetValue(identifier, out var operandClrType))
            {
                var efProperty = typeof(EF).GetMethod(nameof(EF.Property))!
                    .MakeGenericMethod(operandClrType);
                return Expression.Call(efProperty, param, Expression.Constant(identifier));
            }

            return null;
        });
    }

    /// <summary>
    /// The own-column catalog rows usable as formula operands, keyed by their
    /// trimmed column name (case-insensitive), with the CLR type each projects as.
    /// </summary>
    internal static IReadOnlyDictionary<string, Type> FormulaOperandsFrom(
        IEnumerable<(string ColumnName, string SourceKind, Type StorageClrType)> catalogRows)
    {
        // Names differing only in case or surrounding spaces collide. For rows "Total " and
        // "total", the key keeps the first spelling and takes the later row's type.
        var byName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        foreach (var (columnName, sourceKind, storageClrType) in catalogRows)
        {
            // The source kind is trimmed but compared case-sensitively. A null kind compares
            // unequal, so that row is skipped.
            if (string.Equals(sourceKind?.Trim(), "OwnColumn",
                    StringComparison.Ordinal))
            {
                byName[columnName.Trim()] = storageClrType;
            }
        }
        return byName;
    }

    /// <summary>
    /// Nullable wrappers are unwrapped first, so int? counts as scalar. Primitives here include
    /// bool, char and double.
    /// </summary>
    private static bool IsScalar(Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        return underlying.IsPrimitive || underlying.IsEnum || underlying == typeof(string)
            || underlying == typeof(decimal) || underlying == typeof(DateTime)
            || underlying == typeof(DateOnly) || underlying == typeof(DateTimeOffset)
            || underlying == typeof(TimeSpan) || underlying == typeof(TimeOnly)
            || underlying == typeof(Guid);
    }

    private static Expression BuildRelated(ParameterExpression param, Type entityClrType,
        ResolvedCustomColumn column)
    {
        // The navigation name is matched ignoring case; a missing one throws rather than producing
        // a partial expression.
        var navProp = entityClrType.GetProperty(column.RelatedNav!,
            BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
            ?? throw new NotSupportedException(
                $"Navigation property '{column.RelatedNav}' not found on {entityClrType.Name}.");

        var navType = navProp.PropertyType;
        // A non-null element type marks a to-many navigation. Strings are excluded even though
        // they enumerate chars.
        var elementType = GetEnumerableElementType(navType);

        if (elementType is null)
        {
            // Many-to-one navigation: project a property from the related row.
            var nav = Expression.Property(param, navProp);
            var targetProp = navType.GetProperty(column.SourceColumn!,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new NotSupportedException(
                    $"Column '{column.SourceColumn}' not found on {navType.Name}.");

            // Both branches need one type, so the target is converted to its nullable form. For
            // example, an int Quantity yields int?, which is null when the navigation is null.
            return Expression.Condition(
                Expression.Equal(nav, Expression.Constant(null, navType)),
                Expression.Constant(null, MakeNullable(targetProp.PropertyType)),
                Expression.Convert(Expression.Property(nav, targetProp),
                    MakeNullable(targetProp.PropertyType)));
        }

        // One-to-many collection with aggregation (Count by default).
        var r = Expression.Parameter(elementType, "r");
        // The source column is resolved before the aggregation is chosen, so even Count throws
        // when SourceColumn names no property.
        var sourceProp = elementType.GetProperty(column.SourceColumn!,
            BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
            ?? throw new NotSupportedException(
                $"Column '{column.SourceColumn}' not found on {elementType.Name}.");
        var collection = Expression.Property(param, navProp);
        // A null Aggregation means Count. Names are matched case-sensitively.
        var aggregation = column.Aggregation ?? "Count";

        switch (aggregation)
        {
            case "Count":
                // Uses the single-argument Count overload, which counts every related row and
                // ignores the source column.
                return CallEnumerable(nameof(Enumerable.Count), [elementType], collection);

            case "First":
                return BuildFirst(collection, elementType, sourceProp);

            // Values are widened to decimal?, so the decimal? overloads run. Sum over no rows
            // gives 0, while Average over no rows gives null.
            case "Sum":
            case "Avg":
            {
                // Numeric aggregates reject a non-numeric target column.
                var nullableDecimal = ToNullableDecimal(
                    Expression.Property(r, sourceProp), sourceProp, aggregation);
                var selector = Expression.Lambda(
                    typeof(Func<,>).MakeGenericType(elementType, typeof(decimal?)),
                    nullableDecimal, r);

                return Expression.Call(
                    SelectorAggregate(
                        aggregation == "Sum" ? nameof(Enumerable.Sum) : nameof(Enumerable.Average),
                        typeof(decimal?)).MakeGenericMethod(elementType),
                    collection, selector);
            }

            case "Min":
            case "Max":
            {
                // A nullable result type means Min or Max over an empty collection yields null
                // instead of throwing.
                var resultType = MakeNullable(sourceProp.PropertyType);
                var selector = Expression.Lambda(
                    typeof(Func<,>).MakeGenericType(elementType, resultType),
                    Expression.Convert(Expression.Property(r, sourceProp), resultType), r);

                // GenericSelectorAggregate supplies the Min<TSource,TResult>/Max<TSource,TResult>
                // shape, closed here over the element and result types.
                return Expression.Call(
                    GenericSelectorAggregate(aggregation).MakeGenericMethod(elementType, resultType),
                    collection, selector);
            }

            default:
                throw new NotSupportedException(
                    $"Aggregation '{aggregation}' over a to-many navigation is not supported; use a code provider.");
        }
    }

    /// <summary>
    /// The related rows narrowed, key property by key property, to those holding
    /// the minimum key value; for a bool target whether any of them is true (null
    /// when there are none), for other types the maximum of the target column.
    /// </summary>
    private static Expression BuildFirst(Expression collection, Type elementType,
        PropertyInfo targetProp)
    {
        Expression ordered = collection;
        // With no key properties the loop does nothing, and the aggregate below runs over every
        // related row.
        foreach (var key in KeyPropertiesOf(elementType))
        {
            // Keys are made nullable so Min over an empty sequence returns null rather than
            // throwing.
            var keyType = MakeNullable(key.PropertyType);
            var x = Expression.Parameter(elementType, "x");
            var keyLambda = Expression.Lambda(
                typeof(Func<,>).MakeGenericType(elementType, keyType),
                Expression.Convert(Expression.Property(x, key), keyType), x);
            // The minimum is computed over the already-narrowed sequence, and that expression is
            // embedded inside the filter.
            var minKey = Expression.Call(GenericSelectorAggregate(nameof(Enumerable.Min))
                .MakeGenericMethod(elementType, keyType), ordered, keyLambda);

            var r = Expression.Parameter(elementType, "r");
            var filter = Expression.Lambda(Expression.Equal(
                Expression.Convert(Expression.Property(r, key), keyType), minKey), r);
            ordered = CallEnumerable(nameof(Enumerable.Where), [elementType], ordered, filter);
        }

        var underlying = Nullable.GetUnderlyingType(targetProp.PropertyType)
            ?? targetProp.PropertyType;
        var v = Expression.Parameter(elementType, "v");

        // For a bool target there are three outcomes: null when no rows remain, true when any
        // remaining row is true, otherwise false.
        if (underlying == typeof(bool))
        {
            var hasTrue = Expression.Lambda(Expression.Equal(
                Expression.Convert(Expression.Property(v, targetProp), typeof(bool?)),
                Expression.Constant(true, typeof(bool?))), v);
            return Expression.Condition(
                CallEnumerable(nameof(Enumerable.Any), [elementType], ordered),
                Expression.Convert(
                    CallEnumerable(nameof(Enumerable.Any), [elementType], ordered, hasTrue),
                    typeof(bool?)),
                Expression.Constant(null, typeof(bool?)));
        }

        // For other types, Max over the narrowed rows is taken. When the keys single out one row,
        // that row's value is returned, and null when there are none.
        var nullable = MakeNullable(targetProp.PropertyType);
        var valueLambda = Expression.Lambda(
            typeof(Func<,>).MakeGenericType(elementType, nullable),
            Expression.Convert(Expression.Property(v, targetProp), nullable), v);
        return Expression.Call(GenericSelectorAggregate(nameof(Enumerable.Max))
            .MakeGenericMethod(elementType, nullable), ordered, valueLambda);
    }

    /// <summary>
    /// A PrimaryKeyAttribute gives the key order by name, matched case-sensitively; names with no
    /// public property are dropped. Otherwise [Key] properties are ordered by Column Order, with an
    /// unset Order counting as 0.
    /// </summary>
    private static IReadOnlyList<PropertyInfo> KeyPropertiesOf(Type type)
    {
        var keyAttribute = type.GetCustomAttribute<PrimaryKeyAttribute>();
        if (keyAttribute is not null)
        {
            return [.. keyAttribute.PropertyNames
                .Select(name => type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance))
                .OfType<PropertyInfo>()];
        }

        return [.. type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetCustomAttribute<System.ComponentModel.DataAnnotations.KeyAttribute>()
                is not null)
            .OrderBy(p => p.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()
                ?.Order ?? 0)];
    }

    /// <summary>A generic <c>T -> result</c> Enumerable aggregate whose selector returns <paramref name="selectorResult"/>.</summary>
    private static MethodInfo SelectorAggregate(string method, Type selectorResult)
        => typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(m => m.Name == method && m.GetGenericArguments().Length == 1
                && m.GetParameters().Length == 2
                && m.GetParameters()[1].ParameterType.IsGenericType
                && m.GetParameters()[1].ParameterType.GetGenericArguments().Last() == selectorResult);

    /// <summary>
    /// Returns the first public Enumerable method with this name, two generic arguments and two
    /// parameters (source and selector).
    /// </summary>
    private static MethodInfo GenericSelectorAggregate(string method)
        => typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(m => m.Name == method && m.GetGenericArguments().Length == 2
                && m.GetParameters().Length == 2);

    /// <summary>
    /// Only decimal, double, float, int, long, short and byte, or their nullable forms, pass. For
    /// example, Sum over a string column throws here.
    /// </summary>
    private static Expression ToNullableDecimal(Expression value, PropertyInfo property,
        string aggregation)
    {
        var underlying = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        if (underlying != typeof(decimal) && underlying != typeof(double)
            && underlying != typeof(float) && underlying != typeof(int)
            && underlying != typeof(long) && underlying != typeof(short)
            && underlying != typeof(byte))
        {
            throw new NotSupportedException(
                $"Aggregation '{aggregation}' needs a numeric column, but '{property.Name}' is {underlying.Name}.");
        }

        return Expression.Convert(value, typeof(decimal?));
    }

    /// <summary>
    /// Takes the first public overload whose parameter count matches args, then closes it over
    /// typeArgs.
    /// </summary>
    private static Expression CallEnumerable(string method, Type[] typeArgs, params Expression[] args)
    {
        var m = typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(x => x.Name == method && x.GetParameters().Length == args.Length)
            .MakeGenericMethod(typeArgs);
        return Expression.Call(m, args);
    }

    /// <summary>
    /// The type itself is included when it is generic because GetInterfaces on an interface type
    /// such as IEnumerable&lt;Order&gt; does not list that interface itself.
    /// </summary>
    private static Type? GetEnumerableElementType(Type type)
    {
        if (type == typeof(string)) return null;
        return type.GetInterfaces()
            .Concat(type.IsGenericType ? [type] : Array.Empty<Type>())
            .FirstOrDefault(i => i.IsGenericType
                && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?
            .GetGenericArguments()[0];
    }

    /// <summary>
    /// Only non-nullable value types are wrapped: int becomes int?, while int? and string come back
    /// unchanged.
    /// </summary>
    private static Type MakeNullable(Type t)
        => t.IsValueType && Nullable.GetUnderlyingType(t) is null
            ? typeof(Nullable<>).MakeGenericType(t)
            : t;

    /// <summary>
    /// Forwards to CustomFieldTypeRules so callers of this class share the same DataType mapping as
    /// StorageTypeOf.
    /// </summary>
    internal static Type ClrTypeForDataType(string dataType)
        => CustomFieldTypeRules.ClrTypeForDataType(dataType);
}
