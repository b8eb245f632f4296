using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace BeasBusiness.Others.Configurator;

// Which properties of a row a formula may write, read off the row type rather than declared a second
// time. The result per row type is cached.
internal static class CaftColumnMap
{
    // Keyed by column name (the [Column] name, else the property name), case-insensitively.
    internal static IReadOnlyDictionary<string, PropertyInfo> For(Type modelType)
    {
        lock (Gate)
        {
            if (Cache.TryGetValue(modelType, out IReadOnlyDictionary<string, PropertyInfo> cached))
            {
                return cached;
            }

            // Case-insensitive, so a formula may name a column in any case; if two properties map
            // to the same name, the later one wins.
            var columns = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // A read-only or write-only property cannot be both compared and set by
                // CaftColumnWriter, so it is left out.
                if (!property.CanRead || !property.CanWrite)
                {
                    continue;
                }

                if (property.GetCustomAttribute<NotMappedAttribute>() is not null)
                {
                    continue;
                }

                if (!IsStorableType(property.PropertyType))
                {
                    // Navigation properties and collections: EF Core loads and saves those on its own, so
                    // listing one here would let a formula write through them.
                    continue;
                }

                // The [Column] name takes precedence, so formulas address the database name rather
                // than the C# property name.
                string column = property.GetCustomAttribute<ColumnAttribute>()?.Name ?? property.Name;
                columns[column] = property;
            }

            // The map is stored only after it is fully built, so a reader never sees a partial
            // map; the lock also keeps two threads from building it at once.
            Cache[modelType] = columns;
            return columns;
        }
    }

    internal static bool IsKey(PropertyInfo property) => property.GetCustomAttribute<KeyAttribute>() is not null;

    // The declared length of the column, or null when the property carries no length.
    internal static int? MaxLength(PropertyInfo property)
    {
        // StringLength is checked before MaxLength, so it wins when a property carries both.
        StringLengthAttribute stringLength = property.GetCustomAttribute<StringLengthAttribute>();
        if (stringLength is not null)
        {
            return stringLength.MaximumLength;
        }

        return property.GetCustomAttribute<MaxLengthAttribute>()?.Length;
    }

    // Scalar columns only; a navigation property or collection is not a storable value here.
    private static bool IsStorableType(Type type)
    {
        // A nullable scalar counts as its underlying type, so int? is storable just as int is.
        Type underlying = Nullable.GetUnderlyingType(type) ?? type;
        return underlying == typeof(string)
            || underlying == typeof(decimal)
            || underlying == typeof(int)
            || underlying == typeof(short)
            || underlying == typeof(long)
            || underlying == typeof(bool)
            || underlying == typeof(double)
            || underlying == typeof(float)
            || underlying == typeof(DateTime)
            || underlying == typeof(DateOnly)
            || underlying == typeof(TimeOnly);
    }

    private static readonly Dictionary<Type, IReadOnlyDictionary<string, PropertyInfo>> Cache = new();
    private static readonly Lock Gate = new();
}

// Writes a formula variable into a column of its row, generically, so every row type is saved the same way.
// Key columns and the protected stamp columns are never written.
internal sealed class CaftColumnWriter
{
    // Columns the writer may never set, whichever table the row belongs to: the creation stamp (ERFTSTAMP,
    // ERFUSER) and the change stamp (ANDTSTAMP, ANDUSER).
    private static readonly IReadOnlySet<string> ProtectedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "ERFTSTAMP", "ERFUSER", "ANDTSTAMP", "ANDUSER",
    };

    /// <summary>
    /// Filled once per writer from the cached map, minus key and stamp columns; a column missing
    /// here cannot be written.
    /// </summary>
    private readonly Dictionary<string, PropertyInfo> columns = new(StringComparer.OrdinalIgnoreCase);

    internal CaftColumnWriter(Type modelType)
    {
        foreach (KeyValuePair<string, PropertyInfo> entry in CaftColumnMap.For(modelType))
        {
            // Key columns are skipped, so a formula can never move a row to another identity.
            if (CaftColumnMap.IsKey(entry.Value))
            {
                continue;
            }

            if (ProtectedColumns.Contains(entry.Key))
            {
                continue;
            }

            columns[entry.Key] = entry.Value;
        }
    }

    // Stores the formatted value into the column the assignment names. "converted" is what the column holds
    // after the write; "unchanged" marks a value the row already had, so the caller can leave the row's audit alone.
    internal CaftWriteOutcome Write(object entity, string column, string value)
    {
        if (!columns.TryGetValue(column, out PropertyInfo property))
        {
            return CaftWriteOutcome.Failed($"'{column}' is not a column the web client maps on this row, so the value cannot be stored.");
        }

        // The old value is read before converting, so the outcome can report both values whether
        // or not the write happens.
        object current = property.GetValue(entity);
        if (!TryConvert(value, property.PropertyType, out object converted, out string failure))
        {
            return CaftWriteOutcome.Failed(failure);
        }

        // The declared length is enforced here rather than left to the database, so a value that does not fit
        // is reported before the row is saved.
        int? maxLength = CaftColumnMap.MaxLength(property);
        // A length of zero or none means no limit is enforced here. For example, a 12-character
        // value into a column of length 10 fails.
        if (converted is string text && maxLength is > 0 && text.Length > maxLength)
        {
            return CaftWriteOutcome.Failed($"The value for '{column}' is {text.Length} characters, longer than the column's {maxLength}.");
        }

        // Equals works on boxed values, so 5m and 5.0m compare equal, as do null and null.
        if (Equals(current, converted))
        {
            // A write that changes nothing must not count as a change, or the row's audit would be restamped.
            return CaftWriteOutcome.Stored(Describe(current), Describe(converted), false);
        }

        property.SetValue(entity, converted);
        return CaftWriteOutcome.Stored(Describe(current), Describe(converted), true);
    }

    // "converted" is the value to assign on the success path; "failure" is a sentence for the screen on the failure path.
    private static bool TryConvert(string value, Type target, out object converted, out string failure)
    {
        converted = null;
        failure = string.Empty;

        Type underlying = Nullable.GetUnderlyingType(target) ?? target;
        bool nullable = underlying != target;
        bool blank = string.IsNullOrWhiteSpace(value);

        // Text columns accept blank input too: a null value becomes an empty string, never null.
        if (underlying == typeof(string))
        {
            // A text column: the value is the text, verbatim.
            converted = value ?? string.Empty;
            return true;
        }

        // Blank input is checked only after the text case, so it can clear a nullable non-text
        // column.
        if (blank)
        {
            if (nullable)
            {
                converted = null;
                return true;
            }

            failure = $"An empty value cannot be stored in a non-nullable {underlying.Name} column.";
            return false;
        }

        if (underlying == typeof(decimal))
        {
            if (!CaftValue.TryParseNumber(value, out decimal number))
            {
                failure = $"'{value}' is not a number.";
                return false;
            }

            converted = number;
            return true;
        }

        if (underlying == typeof(int) || underlying == typeof(short) || underlying == typeof(long))
        {
            // A column write fails where the value does not fit rather than truncating silently.
            if (!CaftValue.TryParseNumber(value, out decimal number))
            {
                failure = $"'{value}' is not a whole number.";
                return false;
            }

            // The fraction is dropped toward zero before the range check: 3.9 stores 3 and -3.9
            // stores -3. For a short column, 40000 fails.
            decimal truncated = decimal.Truncate(number);
            decimal minimum = underlying == typeof(int) ? int.MinValue : underlying == typeof(short) ? short.MinValue : long.MinValue;
            decimal maximum = underlying == typeof(int) ? int.MaxValue : underlying == typeof(short) ? short.MaxValue : long.MaxValue;
            if (truncated < minimum || truncated > maximum)
            {
                failure = $"'{value}' is outside the range a {underlying.Name} column can hold.";
                return false;
            }

            // The cast is exact because the range check above has passed.
            converted = underlying == typeof(int) ? (object)(int)truncated : underlying == typeof(short) ? (object)(short)truncated : (long)truncated;
            return true;
        }

        if (underlying == typeof(bool))
        {
            // Any non-blank text converts, so a bool write never fails at this step.
            converted = CaftValue.FromText(value).AsBoolean();
            return true;
        }

        // DateTime, double and the other storable types land here, so the map lists them but a
        // formula cannot write them.
        failure = $"A {underlying.Name} column cannot be set from a configurator formula.";
        return false;
    }

    // A number in invariant notation, other formattable values in the invariant culture, anything else as its text.
    private static string Describe(object value) => value switch
    {
        null => null,
        decimal number => number.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };
}
