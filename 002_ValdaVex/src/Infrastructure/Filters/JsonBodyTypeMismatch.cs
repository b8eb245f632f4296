using System.Reflection;
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.OData.Deltas;

namespace ValdaVex.Infrastructure.Filters;
/// <summary>
/// The request body against the endpoint's own DTO declaration: a property the DTO does not declare,
/// or one whose JSON shape no member of its declared type accepts.
/// </summary>
internal static class JsonBodyTypeMismatch
{
    /// <summary>
    /// Any of these types accepts every JSON number here; fractions and range are checked
    /// separately.
    /// </summary>
    private static readonly HashSet<Type> Numbers =
    [
        typeof(byte), typeof(short), typeof(int), typeof(long),
        typeof(float), typeof(double), typeof(decimal),
    ];

    private static readonly HashSet<Type> WholeNumbers =
    [
        typeof(byte), typeof(short), typeof(int), typeof(long)
    ];

    /// <summary>
    /// Limits are held as decimal so a parsed JSON number can be compared against any whole-number
    /// type, including long, without overflow.
    /// </summary>
    private static readonly Dictionary<Type, (decimal Minimum, decimal Maximum)> WholeNumberLimits = new()
    {
        [typeof(byte)] = (0m, byte.MaxValue),
        [typeof(short)] = (short.MinValue, short.MaxValue),
        [typeof(int)] = (int.MinValue, int.MaxValue),
        [typeof(long)] = (long.MinValue, long.MaxValue)
    };

    /// <summary>
    /// The names of body properties whose JSON value the declared type would reject.
    /// </summary>
    public static IReadOnlyList<string> Find(ActionContext context)
        => Read(context, Refuses).Select(property => property.Name).ToList();

    /// <summary>
    /// The names of body properties declared as a whole number type that carry a JSON number with a
    /// fraction.
    /// </summary>
    public static IReadOnlyList<string> FindFractionsInWholeNumbers(ActionContext context)
        => Read(context, CarriesAFractionForAWholeNumber).Select(property => property.Name).ToList();

    /// <summary>
    /// Each entry pairs a property name with the inclusive range of its declared type, for example
    /// -32768 to 32767 for short.
    /// </summary>
    public static IReadOnlyList<(string Name, decimal Minimum, decimal Maximum)> FindWholeNumbersOutOfRange(ActionContext context)
        => Read(context, ExceedsItsWholeNumberType)
            .Select(property =>
            {
                (decimal minimum, decimal maximum) = WholeNumberLimits[UnderlyingType(property)];
                return (property.Name, minimum, maximum);
            })
            .ToList();

    /// <summary>
    /// Every top-level body property the DTO does not declare. Names containing `@`, such as the
    /// OData context, are skipped.
    /// </summary>
    public static IReadOnlyList<string> FindUndeclared(ActionContext context)
        => Inspect(context, (dto, body)
            => body.EnumerateObject().Select(value => value.Name).Where(name => !name.Contains('@') && DeclaredProperty(dto, name) is null).ToList());

    /// <summary>
    /// Callers supply predicates that return true only for declared properties, so the lookup here
    /// never yields null.
    /// </summary>
    private static IReadOnlyList<PropertyInfo> Read(ActionContext context, Func<Type, JsonProperty, bool> refuses)
        => Inspect(context, (dto, body)
            => body.EnumerateObject().Where(value => refuses(dto, value)).Select(value => DeclaredProperty(dto, value.Name)!).ToList());

    private static IReadOnlyList<T> Inspect<T>(ActionContext context, Func<Type, JsonElement, List<T>> inspect)
    {
        try
        {
            Stream stream = context.HttpContext.Request.Body;
            Type? dto = BodyType(context.ActionDescriptor);
            // The body must be seekable so it can be read again after model binding has consumed
            // it; otherwise nothing is reported.
            if (dto is null || !stream.CanSeek)
            {
                return [];
            }

            // Model binding has already read the stream to its end, so it is rewound before
            // parsing.
            stream.Position = 0;
            using var document = JsonDocument.Parse(stream);
            return document.RootElement.ValueKind is not JsonValueKind.Object ? [] : inspect(dto, document.RootElement);
        }
        catch (Exception)
        {
            // Any failure, such as malformed JSON, reports nothing, so these checks never turn a
            // request into a server error.
            return [];
        }
    }

    /// <summary>
    /// Names match case-insensitively, in line with the binder's usual handling of JSON property
    /// names.
    /// </summary>
    private static PropertyInfo? DeclaredProperty(Type dto, string name)
        => dto.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    /// <summary>
    /// The body argument's type as the endpoint declared it; for a Delta body, its type argument.
    /// </summary>
    private static Type? BodyType(ActionDescriptor action)
    {
        Type? declared = action.Parameters
            .FirstOrDefault(candidate => candidate.BindingInfo?.BindingSource == BindingSource.Body)?.ParameterType;
        // A Delta body is checked against the entity type it wraps, since that type declares the
        // properties.
        return declared is { IsGenericType: true } && declared.GetGenericTypeDefinition() == typeof(Delta<>)
            ? declared.GetGenericArguments()[0]
            : declared;
    }

    private static bool Refuses(Type dto, JsonProperty value)
    {
        if (DeclaredProperty(dto, value.Name) is not { } declared)
        {
            return false;
        }

        // A non-null result means the property is a nullable value type, so JSON null is accepted
        // for it.
        Type? typeNullsAreValid = Nullable.GetUnderlyingType(declared.PropertyType);
        Type valueType = typeNullsAreValid ?? declared.PropertyType;

        JsonValueKind kind = value.Value.ValueKind;
        if (kind is JsonValueKind.Null)
        {
            // Null is refused only for a value type that is not nullable; reference types, strings
            // included, accept null.
            return valueType.IsValueType && typeNullsAreValid is null;
        }

        if (Numbers.Contains(valueType))
        {
            return kind is not JsonValueKind.Number;
        }

        if (valueType == typeof(bool))
        {
            return kind is not JsonValueKind.True and not JsonValueKind.False;
        }

        // Text and date types must arrive as JSON strings.
        return (valueType == typeof(string) || valueType == typeof(DateTime) || valueType == typeof(DateTimeOffset) || valueType == typeof(DateOnly)) && kind is not JsonValueKind.String;
    }

    private static bool CarriesAFractionForAWholeNumber(Type dto, JsonProperty value)
    {
        if (DeclaredProperty(dto, value.Name) is not { } declared
            || value.Value.ValueKind is not JsonValueKind.Number)
        {
            return false;
        }

        Type type = UnderlyingType(declared);

        // Fractions are checked by value, so 3.0 counts as whole and passes, while 3.5 for an int
        // is reported.
        return WholeNumbers.Contains(type)
               && value.Value.TryGetDecimal(out decimal number)
               && number != decimal.Truncate(number);
    }

    private static bool ExceedsItsWholeNumberType(Type dto, JsonProperty value)
    {
        if (DeclaredProperty(dto, value.Name) is not { } declared
            || value.Value.ValueKind is not JsonValueKind.Number
            || !WholeNumberLimits.TryGetValue(UnderlyingType(declared), out (decimal Minimum, decimal Maximum) limits))
        {
            return false;
        }

        // A JSON number beyond the decimal range is out of the type's range too.
        if (!value.Value.TryGetDecimal(out decimal number))
        {
            return true;
        }

        // Numbers with a fraction are left to the fraction check, so one value is not reported
        // twice. For example, 300 for a byte is out of range, but 300.5 is not reported here.
        return number == decimal.Truncate(number) && (number < limits.Minimum || number > limits.Maximum);
    }

    private static Type UnderlyingType(PropertyInfo property)
        => Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
}
