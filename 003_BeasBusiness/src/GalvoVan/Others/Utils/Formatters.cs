/*
 * Turns grid requests from a client, meaning sort lists and a JSON array of filter items, into
 * query pieces in two ways: as SQL text with bound parameters for MSSQL or HANA, and as LINQ
 * expression trees applied to IQueryable or IEnumerable sources. The SQL path looks up each
 * selector in a dictionary of OrderByExpression fragments. The LINQ path looks it up in an
 * ExpressionFilterMap built fluently by the caller, whose column kind picks the predicate builder.
 * Per-item predicates are rebound to one shared parameter and joined with AndAlso, while SQL
 * conditions are joined with AND and their parameters are collected in placeholder order. It also
 * builds provider-specific connection strings and concatenates two JSON arrays.
 */
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Others.Shared;
using Microsoft.Data.SqlClient;
using Sap.Data.Hana;

namespace BeasBusiness.Others.Utils
{
    /// <summary>
    /// Holds only static helpers and nested helper types; no state is kept between calls except the
    /// cached MethodInfo fields at the end.
    /// </summary>
    public class Formatters
    {
        /// <summary>
        /// Construye la cláusula ORDER BY SQL a partir de la lista de ordenamiento enviada desde el cliente.
        /// Cada GridSort contiene un Selector (nombre del campo) y un indicador de orientación <c>Desc</c>
        /// que determina si el orden es ascendente o descendente.
        /// El diccionario <paramref name="orderByMap"/> traduce cada Selector al fragmento SQL correspondiente,
        /// en el que se reemplaza <c>[ORIENTATIONPLACEHOLDER]</c> por <c>ASC</c> o <c>DESC</c>; los fragmentos
        /// resultantes se unen separados por comas.
        /// Si la lista esta vacia o ningun Selector coincide con el diccionario, usa <paramref name="defaultOrderBy"/>.
        /// </summary>
        public static string BuildOrderBy(List<GridSort> sortList, Dictionary<string, OrderByExpression> orderByMap, OrderByExpression defaultOrderBy, string dbProvider)
        {
            // A null or empty list skips the map entirely; the default's SQL is returned without
            // placeholder replacement, both here and in the fallback at the end.
            if (sortList == null || sortList.Count == 0)
            {
                return defaultOrderBy.GetSql(dbProvider);
            }
            var clauses = new List<string>();
            foreach (var s in sortList)
            {
                // Selectors are trimmed before lookup, so ' Name ' and 'Name' hit the same entry;
                // key matching otherwise follows whatever comparer the passed dictionary uses.
                var key = s.Selector.Trim();
                if (!orderByMap.TryGetValue(key, out var column))
                {
                    // Unknown selectors are dropped silently instead of failing the request.
                    continue;
                }
                var sql = column.GetSql(dbProvider);
                var dir = s.Desc ? "DESC" : "ASC";
                // Only the placeholder text changes, so a fragment without it keeps whatever
                // direction it already holds. Example: fragment 'Col [ORIENTATIONPLACEHOLDER]'
                // with Desc true gives 'Col DESC'.
                clauses.Add(sql.Replace("[ORIENTATIONPLACEHOLDER]", dir));
            }
            // Clauses follow the order of sortList, so the first matched entry is the primary sort
            // key; no ORDER BY keyword is added here.
            return clauses.Count > 0 ? string.Join(", ", clauses) : defaultOrderBy.GetSql(dbProvider);
        }

        public static string FormatQueryParameter(string provider, string parameter)
        {
            return (provider == "MSSQL") ? "@" + parameter : ":" + parameter;
        }

        /// <summary>
        /// Returns a provider parameter boxed as object, so callers can keep one list for either
        /// provider. For MSSQL the name gets the '@' prefix. For anything else a HanaParameter is
        /// built whose name is the bare name, matching the ':name' placeholder from
        /// FormatQueryParameter. The optional HanaDbType is applied only on the HANA side and
        /// ignored for MSSQL.
        /// </summary>
        public static object SetQueryParameter<T>(string provider, string parameter, T value, HanaDbType? type = null)
        {
            if (provider == "MSSQL")
            {
                return new SqlParameter("@" + parameter, value!);
            }
            else
            {
                var parameterHana = new HanaParameter { Value = value! };
                if (parameter != null)
                {
                    parameterHana.ParameterName = parameter;
                }
                if (type.HasValue && parameterHana is HanaParameter hanaParameter)
                {
                    hanaParameter.HanaDbType = type.Value;
                }
                return parameterHana;
            }
        }
        /// <summary>
        /// Fluent registry, keyed by grid selector, that describes how to filter and sort entity
        /// type T in memory or through a LINQ provider. Each registration method stores one column
        /// under its selector and returns the same instance for chaining. Registering a selector
        /// again replaces the earlier entry outright, so the last call wins and Sort must come
        /// after the filter registration it refines.
        /// </summary>
        public sealed class ExpressionFilterMap<T>
        {
            private readonly Dictionary<string, ExpressionFilterColumn<T>> _columns = new();

            /// <summary>
            /// Read-only view consumed by BuildCombinedPredicate and BuildSort; entries can only be
            /// added through the fluent methods.
            /// </summary>
            public IReadOnlyDictionary<string, ExpressionFilterColumn<T>> Columns => _columns;

            /// <summary>
            /// Text columns may sort by a different expression than they filter by; without
            /// sortAccessor they sort by the same string accessor.
            /// </summary>
            public ExpressionFilterMap<T> Text(string selector, Expression<Func<T, string>> accessor,
                LambdaExpression? sortAccessor = null)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Text,
                    TextAccessor = accessor,
                    SortAccessor = sortAccessor ?? accessor,
                };
                return this;
            }

            /// <summary>
            /// Number, Date, Bool and Select columns sort by their filter accessor until Sort
            /// replaces it.
            /// </summary>
            public ExpressionFilterMap<T> Number(string selector, Expression<Func<T, decimal?>> accessor)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Number,
                    NumberAccessor = accessor,
                    SortAccessor = accessor,
                };
                return this;
            }

            /// <summary>
            /// Date filters compare only the date part, but sorting uses the full DateTime read by
            /// this accessor.
            /// </summary>
            public ExpressionFilterMap<T> Date(string selector, Expression<Func<T, DateTime?>> accessor)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Date,
                    DateAccessor = accessor,
                    SortAccessor = accessor,
                };
                return this;
            }

            /// <summary>
            /// Bool columns accept only equalTo and notEqualTo filters, with a value that
            /// bool.TryParse accepts.
            /// </summary>
            public ExpressionFilterMap<T> Bool(string selector, Expression<Func<T, bool>> accessor)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Bool,
                    BoolAccessor = accessor,
                    SortAccessor = accessor,
                };
                return this;
            }

            /// <summary>
            /// Select differs from Text in supporting only case-insensitive equality and
            /// inequality.
            /// </summary>
            public ExpressionFilterMap<T> Select(string selector, Expression<Func<T, string>> accessor)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Select,
                    SelectAccessor = accessor,
                    SortAccessor = accessor,
                };
                return this;
            }

            /// <summary>
            /// The factory is called for each filter item with the raw value, value2 (null when
            /// absent), the strategy and the exclude flag, and may return null to ignore the item.
            /// Without sortAccessor the column cannot be sorted.
            /// </summary>
            public ExpressionFilterMap<T> Custom(string selector,
                Func<string, string?, string, bool, Expression<Func<T, bool>>> factory,
                LambdaExpression? sortAccessor = null)
            {
                _columns[selector] = new ExpressionFilterColumn<T>
                {
                    Kind = ExpressionFilterKind.Custom,
                    CustomFactory = factory,
                    SortAccessor = sortAccessor,
                };
                return this;
            }

            /// <summary>
            /// Attaches a sort expression to a selector. Because the column's properties are
            /// init-only, an existing column is rebuilt with every field copied and only
            /// SortAccessor changed. An unknown selector gets a sort-only Custom column with no
            /// factory, so filter items aimed at it yield no predicate and are skipped.
            /// </summary>
            public ExpressionFilterMap<T> Sort<TKey>(string selector, Expression<Func<T, TKey>> sortAccessor)
            {
                if (_columns.TryGetValue(selector, out var existing))
                {
                    _columns[selector] = new ExpressionFilterColumn<T>
                    {
                        Kind = existing.Kind,
                        TextAccessor = existing.TextAccessor,
                        NumberAccessor = existing.NumberAccessor,
                        DateAccessor = existing.DateAccessor,
                        BoolAccessor = existing.BoolAccessor,
                        SelectAccessor = existing.SelectAccessor,
                        CustomFactory = existing.CustomFactory,
                        SortAccessor = sortAccessor,
                    };
                }
                else
                {
                    _columns[selector] = new ExpressionFilterColumn<T>
                    {
                        Kind = ExpressionFilterKind.Custom,
                        SortAccessor = sortAccessor,
                    };
                }
                return this;
            }
        }

        /// <summary>
        /// Immutable description of one column: Kind decides which single accessor is read when
        /// filtering, and the other accessors stay null. BuildCombinedPredicate dereferences the
        /// accessor for the Kind without a null check, so the registration method must have set it.
        /// </summary>
        public sealed class ExpressionFilterColumn<T>
        {
            public ExpressionFilterKind Kind { get; init; }
            public Expression<Func<T, string>>? TextAccessor { get; init; }
            public Expression<Func<T, decimal?>>? NumberAccessor { get; init; }
            public Expression<Func<T, DateTime?>>? DateAccessor { get; init; }
            public Expression<Func<T, bool>>? BoolAccessor { get; init; }
            public Expression<Func<T, string>>? SelectAccessor { get; init; }
            /// <summary>
            /// Arguments in call order: raw value, value2, strategy, exclude.
            /// </summary>
            public Func<string, string?, string, bool, Expression<Func<T, bool>>>? CustomFactory { get; init; }
            /// <summary>
            /// Untyped so any key type can be stored; when null, BuildSort ignores the selector.
            /// </summary>
            public LambdaExpression? SortAccessor { get; init; }
        }

        public enum ExpressionFilterKind
        {
            Text, Number, Date, Bool, Select, Custom
        }

        /// <summary>
        /// Result of the SQL filter path. WhereSql is either empty or starts with ' AND ', so it is
        /// appended after an existing WHERE condition. Parameters holds SqlParameter or
        /// HanaParameter objects in the order their placeholders were created.
        /// </summary>
        public class FilterResult
        {
            public string WhereSql { get; set; } = "";
            public List<object> Parameters { get; set; } = new List<object>();
        }

        /// <summary>
        /// Concatenates two JSON arrays into one new array, with a's items first. Anything that is
        /// not an array, including null, counts as absent: with neither present the result is null,
        /// and with one present that element is returned unchanged. Example: [1,2] and [3] give
        /// [1,2,3].
        /// </summary>
        public static JsonElement? MergeJsonArrays(JsonElement? a, JsonElement? b)
        {
            var aIsArray = a.HasValue && a.Value.ValueKind == JsonValueKind.Array;
            var bIsArray = b.HasValue && b.Value.ValueKind == JsonValueKind.Array;

            if (!aIsArray && !bIsArray)
            {
                return null;
            }

            if (!bIsArray)
            {
                return a;
            }

            if (!aIsArray)
            {
                return b;
            }

            // Items are written raw into a buffer and then reparsed, which yields a JsonElement
            // that no longer depends on the source documents.
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                writer.WriteStartArray();

                if (a!.Value.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in a.Value.EnumerateArray())
                    {
                        item.WriteTo(writer);
                    }
                }

                if (b!.Value.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in b.Value.EnumerateArray())
                    {
                        item.WriteTo(writer);
                    }
                }

                writer.WriteEndArray();
            }

            var mergedJson = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            using var doc = JsonDocument.Parse(mergedJson);

            // Clone detaches the root from doc, which is disposed when the method returns;
            // returning RootElement directly would hand out an element backed by a disposed
            // document.
            return doc.RootElement.Clone();
        }


        /// <summary>
        /// Translates the client's JSON filter array into a parameterized SQL condition. Each item
        /// needs a selector and a non-empty value, and may carry strategy (default 'contains'),
        /// exclude and value2. The value's shape then picks one of three paths, tried in order:
        /// date, numeric, string. Items whose strategy is unknown for their path are skipped. Every
        /// condition produced is parenthesized and, when exclude is set, wrapped in NOT.
        /// </summary>
        public static FilterResult BuildFilter(JsonElement? filterElement, Dictionary<string, OrderByExpression> orderByMap, string dbProvider, Dictionary<string, OrderByExpression>? filterOverrides = null, HashSet<string>? numericColumns = null)
        {
            var result = new FilterResult();
            if (!filterElement.HasValue || filterElement.Value.ValueKind != JsonValueKind.Array)
                return result;

            var clauses = new List<string>();
            // Counter for parameter names flt0, flt1 and so on; between consumes two names. It
            // only grows, so names stay unique even when a skipped item leaves a gap.
            int pCounter = 0;

            foreach (var item in filterElement.Value.EnumerateArray())
            {
                if (!item.TryGetProperty("selector", out var sEl)) continue;
                var selector = sEl.GetString()?.Trim();
                if (string.IsNullOrEmpty(selector)) continue;

                string sqlColumnString = null;

                // Overrides are used as given and bypass the comma and CASE checks applied to
                // order-map fragments.
                if (filterOverrides != null && filterOverrides.TryGetValue(selector, out var oldMapRow))
                {
                    sqlColumnString = oldMapRow.GetSql(dbProvider);
                }
                else if (!orderByMap.TryGetValue(selector.ToString(), out var orderRow))
                {
                    continue;
                }
                else
                {
                    // Removing the placeholder turns a sort fragment such as 'Col
                    // [ORIENTATIONPLACEHOLDER]' into the bare column 'Col'.
                    sqlColumnString = orderRow.GetSql(dbProvider)
                        .Replace("[ORIENTATIONPLACEHOLDER]", "")
                        .Trim();

                    // Fragments that sort by several columns or by a CASE expression cannot serve
                    // as one filter column, so such selectors are filterable only through an
                    // override.
                    if (sqlColumnString.Contains(',') || sqlColumnString.StartsWith("CASE", StringComparison.OrdinalIgnoreCase))
                        continue;
                }

                string strategy = item.TryGetProperty("strategy", out var stEl) ? (stEl.GetString() ?? "contains") : "contains";
                // ToString keeps a JSON number in its raw text, and a JSON null gives an empty
                // string, which skips the item.
                string val = item.TryGetProperty("value", out var vEl) ? vEl.ToString() : "";
                if (string.IsNullOrEmpty(val)) continue;

                // When present, exclude must be a JSON boolean, because GetBoolean throws on other
                // value kinds.
                bool exclude = item.TryGetProperty("exclude", out var exEl) && exEl.GetBoolean();
                string pName = $"flt{pCounter++}";
                var paramStr = FormatQueryParameter(dbProvider, pName);

                DateTime dVal = default;
                // A value is treated as a date only when it starts with a digit, has at least 10
                // characters with '-' at positions 4 and 7 (the yyyy-MM-dd shape), and parses with
                // the invariant culture. The test ignores the column, so a date-shaped value on a
                // text column is also compared as a date.
                bool isDate = val.Length >= 10 && char.IsDigit(val[0]) && val[4] == '-' && val[7] == '-' &&
                              DateTime.TryParse(val, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out dVal);

                if (isDate)
                {
                    // Both sides are cast to DATE, so time parts are ignored and any moment of the
                    // day matches.
                    string colExpr = $"CAST({sqlColumnString} AS DATE)";
                    string paramDate = $"CAST({paramStr} AS DATE)";
                    string condition;

                    switch (strategy)
                    {
                        case "equalTo":
                        // Text strategy names are mapped onto date comparisons: contains means the
                        // same day, beginsWith means on or after, and endsWith means on or before.
                        case "contains":
                            condition = $"{colExpr} = {paramDate}";
                            break;
                        case "doesNotEqual":
                        case "doesNotContain":
                            condition = $"{colExpr} <> {paramDate}";
                            break;
                        case "after":
                            condition = $"{colExpr} > {paramDate}";
                            break;
                        case "onOrAfter":
                        case "beginsWith":
                            condition = $"{colExpr} >= {paramDate}";
                            break;
                        case "before":
                            condition = $"{colExpr} < {paramDate}";
                            break;
                        case "endsWith":
                        case "onOrBefore":
                        case "beforeOrOn":
                            condition = $"{colExpr} <= {paramDate}";
                            break;
                        case "between":
                            string p2Name = $"flt{pCounter++}";
                            string param2Date = FormatQueryParameter(dbProvider, p2Name);
                            string param2DateStrClean = $"CAST({param2Date} AS DATE)";

                            // value2 defaults to the first date, so a between without a parsable
                            // value2 matches only that single day.
                            DateTime d2Val = dVal.Date;
                            if (item.TryGetProperty("value2", out var v2El) && DateTime.TryParse(v2El.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var parsedVal2)) d2Val = parsedVal2.Date;

                            condition = $"{colExpr} >= {paramDate} AND {colExpr} <= {param2DateStrClean}";
                            if (exclude) condition = $"NOT ({condition})";

                            clauses.Add($"({condition})");
                            result.Parameters.Add(SetQueryParameter(dbProvider, pName, dVal.Date));
                            result.Parameters.Add(SetQueryParameter(dbProvider, p2Name, d2Val));
                            // between adds its own clause and two parameters, then skips the
                            // shared tail below.
                            continue;
                        default:
                            // Unknown date strategies drop the item, although its parameter name
                            // has already been consumed.
                            continue;
                    }

                    if (exclude) condition = $"NOT ({condition})";
                    clauses.Add($"({condition})");
                    // The parameter is the DateTime truncated to midnight, and the SQL cast
                    // truncates it as well.
                    result.Parameters.Add(SetQueryParameter(dbProvider, pName, dVal.Date));
                    continue;
                }

                // Logic for Numbers Filters
                bool isNumeric = numericColumns != null && numericColumns.Contains(selector)
                    && (strategy == "greaterThan" || strategy == "greaterThanOrEqualTo" || strategy == "lessThan" || strategy == "lessThanOrEqualTo" || strategy == "between" || strategy == "equalTo" || strategy == "doesNotEqual");

                // The numeric path needs the selector in numericColumns, one of the listed
                // strategies, and a value that decimal parses with NumberStyles.Any and the
                // invariant culture. Otherwise the item falls through to the string path; a
                // 'contains' filter on a numeric column is one example.
                if (isNumeric && decimal.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _))
                {
                    decimal dNum = decimal.Parse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    string condition;

                    switch (strategy)
                    {
                        case "greaterThan": condition = $"{sqlColumnString} > {paramStr}"; break;
                        case "greaterThanOrEqualTo": condition = $"{sqlColumnString} >= {paramStr}"; break;
                        case "lessThan": condition = $"{sqlColumnString} < {paramStr}"; break;
                        case "lessThanOrEqualTo": condition = $"{sqlColumnString} <= {paramStr}"; break;
                        case "equalTo": condition = $"{sqlColumnString} = {paramStr}"; break;
                        case "doesNotEqual": condition = $"{sqlColumnString} <> {paramStr}"; break;
                        case "between":
                            string p2Name = $"flt{pCounter++}";
                            string param2 = FormatQueryParameter(dbProvider, p2Name);
                            // A missing or unparsable value2 falls back to the first number, which
                            // turns between into an equality test.
                            decimal num2 = item.TryGetProperty("value2", out var v2El2) && decimal.TryParse(v2El2.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var pv2) ? pv2 : dNum;

                            condition = $"{sqlColumnString} >= {paramStr} AND {sqlColumnString} <= {param2}";
                            if (exclude) condition = $"NOT ({condition})";

                            clauses.Add($"({condition})");
                            result.Parameters.Add(SetQueryParameter(dbProvider, pName, dNum));
                            result.Parameters.Add(SetQueryParameter(dbProvider, p2Name, num2));
                            continue;
                        default: continue;
                    }

                    if (exclude) condition = $"NOT ({condition})";
                    clauses.Add($"({condition})");
                    result.Parameters.Add(SetQueryParameter(dbProvider, pName, dNum));
                    continue;
                }

                // Default logic for Strings
                string valFilt = val;
                // The column is cast to NVARCHAR(500), right-trimmed and upper-cased, and the
                // parameter is upper-cased in SQL, so comparisons ignore case and trailing
                // padding.
                string mainTrim = $"UPPER(RTRIM(CAST({sqlColumnString} AS NVARCHAR(500))))";

                string strCondition;
                switch (strategy)
                {
                    // Only the LIKE strategies wrap the value in %; equality and range strategies
                    // bind it unchanged. Example: contains with 'abc' binds '%abc%'.
                    case "contains": valFilt = $"%{val}%"; strCondition = $"{mainTrim} LIKE UPPER({paramStr})"; break;
                    case "beginsWith":
                    case "startsWith": valFilt = $"{val}%"; strCondition = $"{mainTrim} LIKE UPPER({paramStr})"; break;
                    case "endsWith": valFilt = $"%{val}"; strCondition = $"{mainTrim} LIKE UPPER({paramStr})"; break;
                    case "equalTo":
                    case "is": strCondition = $"{mainTrim} = UPPER({paramStr})"; break;
                    case "doesNotContain": valFilt = $"%{val}%"; strCondition = $"{mainTrim} NOT LIKE UPPER({paramStr})"; break;
                    case "notEqualTo":
                    case "doesNotEqual":
                    case "isNot": strCondition = $"{mainTrim} <> UPPER({paramStr})"; break;
                    // Range strategies compare strings under the database's text ordering, not
                    // numerically.
                    case "greaterThan": strCondition = $"{mainTrim} > UPPER({paramStr})"; break;
                    case "greaterThanOrEqualTo": strCondition = $"{mainTrim} >= UPPER({paramStr})"; break;
                    case "lessThan": strCondition = $"{mainTrim} < UPPER({paramStr})"; break;
                    case "lessThanOrEqualTo": strCondition = $"{mainTrim} <= UPPER({paramStr})"; break;
                    case "between":
                        string p2Name = $"flt{pCounter++}";
                        string param2 = FormatQueryParameter(dbProvider, p2Name);
                        // value2 defaults to value, so a between without value2 matches only that
                        // exact text.
                        string val2 = item.TryGetProperty("value2", out var v2El) ? v2El.ToString() : "";
                        if (string.IsNullOrEmpty(val2)) val2 = val;

                        strCondition = $"{mainTrim} >= UPPER({paramStr}) AND {mainTrim} <= UPPER({param2})";
                        if (exclude) strCondition = $"NOT ({strCondition})";

                        clauses.Add($"({strCondition})");
                        result.Parameters.Add(SetQueryParameter(dbProvider, pName, valFilt));
                        result.Parameters.Add(SetQueryParameter(dbProvider, p2Name, val2));
                        continue;
                    default: continue;
                }

                if (exclude) strCondition = $"NOT ({strCondition})";
                clauses.Add($"({strCondition})");
                result.Parameters.Add(SetQueryParameter(dbProvider, pName, valFilt));
            }

            if (clauses.Count > 0)
                result.WhereSql = " AND " + string.Join(" AND ", clauses);

            return result;
        }

        /// <summary>
        /// Builds a semicolon-separated connection string for MSSQL or HANA from the configured
        /// options, adding each key only when its value is set. Example for HANA with Server 'A@B'
        /// and databaseName 'S': 'Server=B;DatabaseName=A;CurrentSchema=S', followed by user,
        /// password, certificate and pool keys when those are set.
        /// </summary>
        public static string BuildConnectionString(string provider, BeasDbOptions options, string databaseName)
        {
            var parts = new List<string>();

            var serverValue = options.Server ?? string.Empty;
            string? hanaDbName = null;
            if (provider == "HANA" && !string.IsNullOrEmpty(serverValue))
            {
                // On HANA, a Server value written as 'name@host' is split at the first '@': the
                // left part becomes DatabaseName and the rest stays as the server. Without an '@',
                // the whole value is the server.
                var atIndex = serverValue.IndexOf('@');
                if (atIndex >= 0)
                {
                    hanaDbName = serverValue[..atIndex];
                    serverValue = serverValue[(atIndex + 1)..];
                }
            }

            if (!string.IsNullOrEmpty(serverValue))
            {
                parts.Add($"Server={serverValue}");
            }

            if (provider == "HANA" && !string.IsNullOrEmpty(hanaDbName))
            {
                parts.Add($"DatabaseName={hanaDbName}");
            }

            // databaseName becomes Database on MSSQL and CurrentSchema on any other provider.
            if (!string.IsNullOrEmpty(databaseName))
            {
                if (provider == "MSSQL")
                    parts.Add($"Database={databaseName}");
                else
                    parts.Add($"CurrentSchema={databaseName}");
            }
            else
            {
                // With no database name, the connection targets a fixed common database (MSSQL) or
                // schema (HANA), and the two names are spelled differently.
                if (provider == "MSSQL")
                    parts.Add("Database=SBO-COMMON");
                else
                    parts.Add("CurrentSchema=SBOCOMMON");
            }

            if (!string.IsNullOrEmpty(options.User))
            {
                // MSSQL uses 'User Id' and HANA uses 'UserName' for the same option.
                parts.Add(provider == "MSSQL" ? $"User Id={options.User}" : $"UserName={options.User}");
            }

            if (!string.IsNullOrEmpty(options.Password))
            {
                // On Windows the stored password is passed through EncryptionHelper.Decrypt; on
                // other systems it is used exactly as configured, so the stored form has to match
                // the host operating system.
                var decryptedPassword = OperatingSystem.IsWindows()
                    ? EncryptionHelper.Decrypt(options.Password)
                    : options.Password;
                parts.Add($"Password={decryptedPassword}");
            }

            // Added for either provider when enabled.
            if (options.TrustServerCertificate)
            {
                parts.Add($"TrustServerCertificate=true");
            }

            if (provider == "HANA")
            {
                // Pool settings are HANA-only and are omitted when zero or negative, which leaves
                // the driver defaults in place.
                if (options.HanaMaxPoolSize > 0)
                {
                    parts.Add($"Max Pool Size={options.HanaMaxPoolSize}");
                }

                if (options.HanaConnectionLifetimeSeconds > 0)
                {
                    parts.Add($"Connection Lifetime={options.HanaConnectionLifetimeSeconds}");
                }
            }

            return string.Join(";", parts);
        }

        /// <summary>
        /// Keeps the predicate as an expression tree so a LINQ provider can translate it; with no
        /// usable filter the source is returned untouched.
        /// </summary>
        public static IQueryable<T> BuildFilter<T>(IQueryable<T> source, JsonElement? filterElement, ExpressionFilterMap<T> map)
        {
            var predicate = BuildCombinedPredicate(filterElement, map);
            return predicate != null ? source.Where(predicate) : source;
        }

        /// <summary>
        /// In-memory variant: the combined tree is compiled once per call into a delegate, and
        /// filtering stays deferred until the result is enumerated.
        /// </summary>
        public static IEnumerable<T> BuildFilter<T>(IEnumerable<T> source, JsonElement? filterElement, ExpressionFilterMap<T> map)
        {
            var predicate = BuildCombinedPredicate(filterElement, map);
            if (predicate == null)
            {
                return source;
            }

            var compiled = predicate.Compile();
            return source.Where(compiled);
        }

        /// <summary>
        /// Builds one predicate for all filter items by AND-ing the per-item predicates. An item is
        /// skipped when it lacks a selector or value, names a selector not in the map, has an empty
        /// value, or when the builder for its column kind returns null. Returns null when no items
        /// remain, so callers can skip filtering.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildCombinedPredicate<T>(JsonElement? filterElement, ExpressionFilterMap<T> map)
        {
            if (!filterElement.HasValue || filterElement.Value.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            // Single parameter shared by every item predicate. Each built predicate has its own
            // parameter, which is swapped for this one before combining; otherwise the final
            // lambda would reference parameters it does not declare.
            ParameterExpression parameter = Expression.Parameter(typeof(T), "x");
            Expression? combined = null;

            foreach (var item in filterElement.Value.EnumerateArray())
            {
                if (!item.TryGetProperty("selector", out var sel) ||
                    sel.GetString()?.Trim() is not string selector ||
                    string.IsNullOrEmpty(selector) ||
                    !map.Columns.TryGetValue(selector, out var column) ||
                    !item.TryGetProperty("value", out var valEl))
                {
                    continue;
                }

                var rawValue = valEl.ToString();
                if (string.IsNullOrEmpty(rawValue))
                {
                    continue;
                }

                var strategy = item.TryGetProperty("strategy", out var stEl)
                    ? (stEl.GetString() ?? "contains")
                    : "contains";
                var exclude = item.TryGetProperty("exclude", out var exEl) && exEl.GetBoolean();
                // value2 stays null when absent, which makes between unavailable for text, number
                // and date columns.
                string? value2 = item.TryGetProperty("value2", out var v2El) ? v2El.ToString() : null;

                // Kind selects the builder, and the null-forgiving accessors rely on the
                // registration method having set the accessor for that kind.
                Expression<Func<T, bool>>? predicate = column.Kind switch
                {
                    ExpressionFilterKind.Text => BuildTextPredicate(column.TextAccessor!, strategy, rawValue, value2, exclude),
                    ExpressionFilterKind.Number => BuildNumberPredicate(column.NumberAccessor!, strategy, rawValue, value2, exclude),
                    ExpressionFilterKind.Date => BuildDatePredicate(column.DateAccessor!, strategy, rawValue, value2, exclude),
                    ExpressionFilterKind.Bool => BuildBoolPredicate(column.BoolAccessor!, strategy, rawValue, exclude),
                    ExpressionFilterKind.Select => BuildSelectPredicate(column.SelectAccessor!, strategy, rawValue, exclude),
                    ExpressionFilterKind.Custom => column.CustomFactory?.Invoke(rawValue, value2, strategy, exclude),
                    _ => null
                };

                if (predicate == null)
                {
                    continue;
                }

                var replaced = new ParameterReplacer(predicate.Parameters[0], parameter).Visit(predicate.Body);
                // AndAlso short-circuits, so in memory a later item's condition is evaluated only
                // when the earlier ones pass.
                combined = combined == null ? replaced : Expression.AndAlso(combined, replaced);
            }

            return combined != null ? Expression.Lambda<Func<T, bool>>(combined, parameter) : null;
        }

        /// <summary>
        /// Case-insensitive text predicate that lowers both sides with ToLower. Positive strategies
        /// check for a non-null value first, so ToLower is never called on null in memory, while
        /// doesNotContain and notEqualTo match nulls instead. exclude negates the whole body, so
        /// exclude with contains also matches nulls. Unknown strategies, and between without
        /// value2, return null.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildTextPredicate<T>(
            Expression<Func<T, string>> accessor, string strategy, string value, string? value2, bool exclude)
        {
            var param = accessor.Parameters[0];
            var access = accessor.Body;
            var notNull = Expression.NotEqual(access, Expression.Constant(null, typeof(string)));
            var lower = Expression.Call(access, StringToLowerMethod);

            // The search value is lowered once here with the current culture and embedded in the
            // tree as a constant.
            var lowerValue = value.ToLower();

            // Range strategies compare the lowered column value with the lowered search value
            // through string.Compare(string, string) against zero; for example, greaterThan keeps
            // values that compare after it.
            Expression? body = strategy switch
            {
                "contains" => Expression.AndAlso(notNull, Expression.Call(lower, StringContainsMethod, Expression.Constant(lowerValue))),
                "beginsWith" or "startsWith" => Expression.AndAlso(notNull, Expression.Call(lower, StringStartsWithMethod, Expression.Constant(lowerValue))),
                "endsWith" => Expression.AndAlso(notNull, Expression.Call(lower, StringEndsWithMethod, Expression.Constant(lowerValue))),
                "doesNotContain" => Expression.OrElse(
                    Expression.Equal(access, Expression.Constant(null, typeof(string))),
                    Expression.Not(Expression.Call(lower, StringContainsMethod, Expression.Constant(lowerValue)))),
                "greaterThan" => Expression.AndAlso(notNull, Expression.GreaterThan(
                    Expression.Call(StringCompareMethod, lower, Expression.Constant(lowerValue)), Expression.Constant(0))),
                "greaterThanOrEqualTo" => Expression.AndAlso(notNull, Expression.GreaterThanOrEqual(
                    Expression.Call(StringCompareMethod, lower, Expression.Constant(lowerValue)), Expression.Constant(0))),
                "lessThan" => Expression.AndAlso(notNull, Expression.LessThan(
                    Expression.Call(StringCompareMethod, lower, Expression.Constant(lowerValue)), Expression.Constant(0))),
                "lessThanOrEqualTo" => Expression.AndAlso(notNull, Expression.LessThanOrEqual(
                    Expression.Call(StringCompareMethod, lower, Expression.Constant(lowerValue)), Expression.Constant(0))),
                "between" when value2 is not null => Expression.AndAlso(
                    notNull,
                    Expression.AndAlso(
                        Expression.GreaterThanOrEqual(Expression.Call(StringCompareMethod, lower, Expression.Constant(lowerValue)), Expression.Constant(0)),
                        Expression.LessThanOrEqual(Expression.Call(StringCompareMethod, lower, Expression.Constant(value2.ToLower())), Expression.Constant(0)))),
                "equalTo" => Expression.AndAlso(notNull, Expression.Equal(lower, Expression.Constant(lowerValue))),
                "notEqualTo" => Expression.OrElse(
                    Expression.Equal(access, Expression.Constant(null, typeof(string))),
                    Expression.NotEqual(lower, Expression.Constant(lowerValue))),
                _ => null,
            };

            if (body == null)
            {
                return null;
            }

            if (exclude)
            {
                body = Expression.Not(body);
            }

            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Nullable decimal predicate. The value must parse as a decimal under the invariant
        /// culture, or null is returned. Every comparison is guarded by HasValue, so null columns
        /// never match unless exclude negates the body. Supported strategies are greaterThan,
        /// greaterThanOrEqualTo, lessThan, lessThanOrEqualTo, between (which needs a parsable
        /// value2), equalTo and notEqualTo.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildNumberPredicate<T>(
            Expression<Func<T, decimal?>> accessor, string strategy, string value, string? value2, bool exclude)
        {
            if (!decimal.TryParse(value, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var d1))
            {
                return null;
            }

            var param = accessor.Parameters[0];
            var access = accessor.Body;
            var constant = Expression.Constant(d1, typeof(decimal));
            var hasValue = Expression.Property(access, nameof(Nullable<decimal>.HasValue));
            // value2Expr reads the column's Value property, not the second filter value.
            var value2Expr = Expression.Property(access, nameof(Nullable<decimal>.Value));

            Expression? core = strategy switch
            {
                "greaterThan" => Expression.GreaterThan(value2Expr, constant),
                "greaterThanOrEqualTo" => Expression.GreaterThanOrEqual(value2Expr, constant),
                "lessThan" => Expression.LessThan(value2Expr, constant),
                "lessThanOrEqualTo" => Expression.LessThanOrEqual(value2Expr, constant),
                "between" when value2 != null && decimal.TryParse(value2,
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d2) =>
                    Expression.AndAlso(
                        Expression.GreaterThanOrEqual(value2Expr, constant),
                        Expression.LessThanOrEqual(value2Expr, Expression.Constant(d2, typeof(decimal)))),
                "equalTo" => Expression.Equal(value2Expr, constant),
                "notEqualTo" => Expression.NotEqual(value2Expr, constant),
                _ => null,
            };

            if (core == null)
            {
                return null;
            }

            // HasValue comes first, so Value is never read on a null column.
            Expression body = Expression.AndAlso(hasValue, core);
            if (exclude)
            {
                body = Expression.Not(body);
            }

            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Date predicate that compares only date parts: the parsed value and value2 are truncated
        /// to midnight, and the column is read through Value.Date, so any time on that day counts
        /// as equal. Null columns never match unless exclude negates the body.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildDatePredicate<T>(
            Expression<Func<T, DateTime?>> accessor, string strategy, string value, string? value2, bool exclude)
        {
            if (!DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
            {
                return null;
            }

            var datePart = parsed.Date;
            var param = accessor.Parameters[0];
            var access = accessor.Body;
            var hasValue = Expression.Property(access, nameof(Nullable<DateTime>.HasValue));
            var valueDate = Expression.Property(Expression.Property(access, nameof(Nullable<DateTime>.Value)), nameof(DateTime.Date));

            var constant = Expression.Constant(datePart, typeof(DateTime));

            Expression? core = strategy switch
            {
                "equalTo" => Expression.Equal(valueDate, constant),
                "notEqualTo" => Expression.NotEqual(valueDate, constant),
                "greaterThan" => Expression.GreaterThan(valueDate, constant),
                "greaterThanOrEqualTo" => Expression.GreaterThanOrEqual(valueDate, constant),
                "lessThan" => Expression.LessThan(valueDate, constant),
                "lessThanOrEqualTo" => Expression.LessThanOrEqual(valueDate, constant),
                _ => null,
            };

            // between is handled after the switch because it needs a second successful parse; a
            // missing or unparsable value2 yields null, and the item is skipped.
            if (core == null && strategy == "between" && value2 != null &&
                DateTime.TryParse(value2, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var parsed2))
            {
                var datePart2 = parsed2.Date;
                var constant2 = Expression.Constant(datePart2, typeof(DateTime));
                core = Expression.AndAlso(
                    Expression.GreaterThanOrEqual(valueDate, constant),
                    Expression.LessThanOrEqual(valueDate, constant2));
            }

            if (core == null)
            {
                return null;
            }

            Expression body = Expression.AndAlso(hasValue, core);
            if (exclude)
            {
                body = Expression.Not(body);
            }

            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Boolean equality predicate: only equalTo and notEqualTo are supported, and the value
        /// must be accepted by bool.TryParse, such as 'true' or 'False'. notEqualTo negates the
        /// equality and exclude negates again, so exclude with notEqualTo behaves like equalTo.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildBoolPredicate<T>(
            Expression<Func<T, bool>> accessor, string strategy, string value, bool exclude)
        {
            if (!bool.TryParse(value, out var boolVal))
            {
                return null;
            }

            var equalTo = strategy == "equalTo";
            var notEqualTo = strategy == "notEqualTo";
            if (!equalTo && !notEqualTo)
            {
                return null;
            }

            var param = accessor.Parameters[0];
            Expression body = Expression.Equal(accessor.Body, Expression.Constant(boolVal));
            if (notEqualTo)
            {
                body = Expression.Not(body);
            }

            if (exclude)
            {
                body = Expression.Not(body);
            }

            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Case-insensitive equality for select-style columns. equalTo needs a non-null value that
        /// is equal after ToLower, while notEqualTo matches nulls or differing values. Other
        /// strategies return null.
        /// </summary>
        private static Expression<Func<T, bool>>? BuildSelectPredicate<T>(
            Expression<Func<T, string>> accessor, string strategy, string value, bool exclude)
        {
            var equalTo = strategy == "equalTo";
            var notEqualTo = strategy == "notEqualTo";
            if (!equalTo && !notEqualTo)
            {
                return null;
            }

            var param = accessor.Parameters[0];
            var access = accessor.Body;
            var notNull = Expression.NotEqual(access, Expression.Constant(null, typeof(string)));
            var equals = Expression.Equal(Expression.Call(access, StringToLowerMethod), Expression.Constant(value.ToLower()));
            Expression body = Expression.AndAlso(notNull, equals);

            if (notEqualTo)
            {
                body = Expression.OrElse(
                    Expression.Equal(access, Expression.Constant(null, typeof(string))),
                    Expression.Not(equals));
            }

            if (exclude)
            {
                body = Expression.Not(body);
            }

            return Expression.Lambda<Func<T, bool>>(body, param);
        }

        /// <summary>
        /// Applies the sort list through the query provider. The first entry that resolves to a
        /// column with a sort accessor uses OrderBy or OrderByDescending, and later entries use the
        /// ThenBy variants. Entries that do not resolve are skipped without taking the first
        /// position, and if none resolve the source is returned unordered.
        /// </summary>
        public static IQueryable<T> BuildSort<T>(IQueryable<T> source, List<GridSort>? sortList, ExpressionFilterMap<T> map)
        {
            if (sortList == null || sortList.Count == 0)
            {
                return source;
            }

            IQueryable<T> result = source;
            bool first = true;

            foreach (var sort in sortList)
            {
                var selector = sort.Selector?.Trim();
                if (string.IsNullOrEmpty(selector) || !map.Columns.TryGetValue(selector, out var column) || column.SortAccessor == null)
                {
                    continue;
                }

                result = ApplySortQueryable(result, column.SortAccessor, sort.Desc, first);
                // Cleared only after a sort is applied, so ThenBy is never reached before an
                // OrderBy.
                first = false;
            }

            return result;
        }

        /// <summary>
        /// In-memory sort. Each accessor is compiled and called through DynamicInvoke, which boxes
        /// keys to object, so the default object comparer decides the order and keys need to
        /// implement IComparable. Ordering stays deferred until enumeration.
        /// </summary>
        public static IEnumerable<T> BuildSort<T>(IEnumerable<T> source, List<GridSort>? sortList, ExpressionFilterMap<T> map)
        {
            if (sortList == null || sortList.Count == 0)
            {
                return source;
            }

            IOrderedEnumerable<T>? ordered = null;

            foreach (var sort in sortList)
            {
                var selector = sort.Selector?.Trim();
                if (string.IsNullOrEmpty(selector) || !map.Columns.TryGetValue(selector, out var column) || column.SortAccessor == null)
                {
                    continue;
                }

                var compiled = column.SortAccessor.Compile();
                // DynamicInvoke runs on every key lookup, which allows any key type at the cost of
                // a typed call.
                Func<T, object> keySelector = item => compiled.DynamicInvoke(item)!;

                ordered = ordered == null
                    ? (sort.Desc
                        ? source.OrderByDescending(keySelector!)
                        : source.OrderBy(keySelector!))
                    : (sort.Desc
                        ? ordered.ThenByDescending(keySelector!)
                        : ordered.ThenBy(keySelector!));
            }

            // Without any resolvable entry, the source comes back as it is.
            return ordered ?? source;
        }

        /// <summary>
        /// Calls the matching Queryable ordering method by reflection, because the key type is only
        /// known from the LambdaExpression at run time. ThenBy needs an ordered source, which holds
        /// because BuildSort passes first as true for the first applied sort.
        /// </summary>
        private static IQueryable<T> ApplySortQueryable<T>(IQueryable<T> source, LambdaExpression sortAccessor, bool desc, bool first)
        {
            string methodName = first
                ? (desc ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy))
                : (desc ? nameof(Queryable.ThenByDescending) : nameof(Queryable.ThenBy));

            // Normalize decimal and decimal? to double before sorting
            if (sortAccessor.ReturnType == typeof(decimal) || sortAccessor.ReturnType == typeof(decimal?))
            {
                // decimal keys are converted to double before sorting, and nullable decimals are
                // first coalesced to zero, so null rows sort together with 0.
                var param = sortAccessor.Parameters[0];
                var body = sortAccessor.Body;
                if (sortAccessor.ReturnType == typeof(decimal?))
                {
                    body = Expression.Coalesce(body, Expression.Constant(decimal.Zero, typeof(decimal)));
                }
                body = Expression.Convert(body, typeof(double));
                sortAccessor = Expression.Lambda(body, param);
            }

            var sortType = sortAccessor.ReturnType;
            // The Queryable ordering methods have overloads with and without an IComparer; taking
            // the one with two parameters selects the key-selector-only overload.
            var method = typeof(Queryable).GetMethods()
                .First(m => m.Name == methodName && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), sortType);

            // Expression.Lambda builds a typed Expression<Func<T, TKey>> at run time, so the
            // untyped LambdaExpression binds to the generic method's parameter.
            return (IQueryable<T>)method.Invoke(null, new object[] { source, sortAccessor })!;
        }

        /// <summary>
        /// MethodInfo lookups are done once and reused by the text and select builders: the
        /// one-argument string overloads of Contains, StartsWith and EndsWith, parameterless
        /// ToLower, and static Compare(string, string).
        /// </summary>
        private static readonly MethodInfo StringContainsMethod = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) })!;
        private static readonly MethodInfo StringStartsWithMethod = typeof(string).GetMethod(nameof(string.StartsWith), new[] { typeof(string) })!;
        private static readonly MethodInfo StringEndsWithMethod = typeof(string).GetMethod(nameof(string.EndsWith), new[] { typeof(string) })!;
        private static readonly MethodInfo StringToLowerMethod = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;
        private static readonly MethodInfo StringCompareMethod = typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) })!;

        /// <summary>
        /// Rewrites an expression so that every occurrence of one parameter becomes another;
        /// BuildCombinedPredicate uses it to move item predicates onto the shared parameter.
        /// </summary>
        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Matches by reference, so only the exact ParameterExpression from the item
                // predicate is replaced and other parameters pass through unchanged.
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
