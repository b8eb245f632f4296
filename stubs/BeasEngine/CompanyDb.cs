// Stand-in for beas.exe's own access to the SAP Business One company database (the engine reads and writes
// the company through its database driver). Here: Npgsql on the PostgreSQL server that stands in for SAP HANA,
// one schema per company (the schema is named after the CompanyDB), tables and columns quoted as the program's
// EF model names them. Writes only set the columns the company's table has, converted to the column's type.
using System.Globalization;
using Npgsql;

namespace BeasEngineStandIn;

internal sealed class CompanyDb : IAsyncDisposable
{
    private readonly NpgsqlConnection connection;
    private readonly Dictionary<string, Dictionary<string, string>> columns = new(StringComparer.Ordinal);
    /// <summary>Per table, the NOT NULL columns without a default (an insert must give them a value).</summary>
    private readonly Dictionary<string, HashSet<string>> required = new(StringComparer.Ordinal);

    public string Company { get; }

    private CompanyDb(NpgsqlConnection connection, string company)
    {
        this.connection = connection;
        Company = company;
    }

    /// <summary>
    /// The server connection (without the company): BEAS_ENGINE_CONNECTION (an Npgsql connection string), else
    /// the PG_HOST/PG_PORT/PG_USER/PG_PASSWORD/PG_DATABASE variables that scripts/pg.sh writes; null when none
    /// is set (the engine then answers from the request only).
    /// </summary>
    public static string? ServerConnectionString()
    {
        var explicitString = Environment.GetEnvironmentVariable("BEAS_ENGINE_CONNECTION");
        if (!string.IsNullOrWhiteSpace(explicitString)) return explicitString;
        var host = Environment.GetEnvironmentVariable("PG_HOST");
        if (string.IsNullOrWhiteSpace(host)) return null;
        return new NpgsqlConnectionStringBuilder
        {
            Host = host,
            Port = int.TryParse(Environment.GetEnvironmentVariable("PG_PORT"), out var port) ? port : 5432,
            Username = Environment.GetEnvironmentVariable("PG_USER") ?? "beas",
            Password = Environment.GetEnvironmentVariable("PG_PASSWORD") ?? "",
            Database = Environment.GetEnvironmentVariable("PG_DATABASE") ?? "beas",
        }.ConnectionString;
    }

    public static async Task<CompanyDb?> OpenAsync(string? serverConnectionString, string company, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(serverConnectionString) || string.IsNullOrWhiteSpace(company)) return null;
        var builder = new NpgsqlConnectionStringBuilder(serverConnectionString)
        {
            SearchPath = $"\"{company.Replace("\"", "")}\", public",
        };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync(ct);
        return new CompanyDb(connection, company);
    }

    /// <summary>Column name to data type of a table in the company's schema; empty when the table is missing.</summary>
    public async Task<Dictionary<string, string>> ColumnsAsync(string table)
    {
        if (columns.TryGetValue(table, out var known)) return known;
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        await using (var command = new NpgsqlCommand(
            "SELECT column_name, data_type, is_nullable = 'NO' AND column_default IS NULL AND is_identity = 'NO' " +
            "FROM information_schema.columns WHERE table_schema = @schema AND table_name = @table",
            connection))
        {
            command.Parameters.AddWithValue("schema", Company);
            command.Parameters.AddWithValue("table", table);
            await using var reader = await command.ExecuteReaderAsync();
            var mustHave = new HashSet<string>(StringComparer.Ordinal);
            while (await reader.ReadAsync())
            {
                result[reader.GetString(0)] = reader.GetString(1);
                if (reader.GetBoolean(2)) mustHave.Add(reader.GetString(0));
            }
            required[table] = mustHave;
        }
        columns[table] = result;
        return result;
    }

    public async Task<bool> HasAsync(string table, params string[] requiredColumns)
    {
        var cols = await ColumnsAsync(table);
        return cols.Count > 0 && requiredColumns.All(cols.ContainsKey);
    }

    /// <summary>The column name when the table has it, else null (for optional columns in SQL).</summary>
    public async Task<string?> ColumnAsync(string table, string column) =>
        (await ColumnsAsync(table)).ContainsKey(column) ? column : null;

    public async Task<List<Dictionary<string, object?>>> QueryAsync(string sql, params (string Name, object? Value)[] parameters)
    {
        await using var command = Command(sql, parameters);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<Dictionary<string, object?>>();
        while (await reader.ReadAsync())
        {
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    }

    public async Task<object?> ScalarAsync(string sql, params (string Name, object? Value)[] parameters)
    {
        await using var command = Command(sql, parameters);
        var value = await command.ExecuteScalarAsync();
        return value is DBNull ? null : value;
    }

    public async Task<int> ExecuteAsync(string sql, params (string Name, object? Value)[] parameters)
    {
        await using var command = Command(sql, parameters);
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>Inserts the values whose columns the table has; returns false when the table is missing.</summary>
    public async Task<bool> InsertAsync(string table, IReadOnlyDictionary<string, object?> values)
    {
        var cols = await ColumnsAsync(table);
        if (cols.Count == 0) return false;
        var present = values.Where(v => cols.ContainsKey(v.Key) && (v.Value != null || !required[table].Contains(v.Key))).ToList();
        // NOT NULL columns the engine has no value for get the type's empty value (0, '', false, now).
        present.AddRange(required[table].Where(c => !present.Any(p => p.Key == c))
            .Select(c => new KeyValuePair<string, object?>(c, Empty(cols[c]))));
        var sql = $"INSERT INTO \"{table}\" ({string.Join(", ", present.Select(v => $"\"{v.Key}\""))}) " +
                  $"VALUES ({string.Join(", ", present.Select((_, i) => $"@p{i}"))})";
        await using var command = Command(sql, present.Select((v, i) => ($"p{i}", Convert(v.Value, cols[v.Key]))).ToArray());
        await command.ExecuteNonQueryAsync();
        return true;
    }

    /// <summary>Sets the values whose columns the table has on the rows the where clause (with its parameters) picks.</summary>
    public async Task<int> UpdateAsync(string table, IReadOnlyDictionary<string, object?> values, string where,
        params (string Name, object? Value)[] parameters)
    {
        var cols = await ColumnsAsync(table);
        var present = values.Where(v => cols.ContainsKey(v.Key)).ToList();
        if (present.Count == 0) return 0;
        var sql = $"UPDATE \"{table}\" SET {string.Join(", ", present.Select((v, i) => $"\"{v.Key}\" = @s{i}"))} WHERE {where}";
        var all = present.Select((v, i) => ($"s{i}", Convert(v.Value, cols[v.Key]))).Concat(parameters).ToArray();
        await using var command = Command(sql, all);
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>The next free number of an integer column (max + 1), optionally within the rows the where clause picks.</summary>
    public async Task<int> NextAsync(string table, string column, string? where = null, params (string Name, object? Value)[] parameters)
    {
        var value = await ScalarAsync($"SELECT COALESCE(MAX(\"{column}\"), 0) + 1 FROM \"{table}\"" + (where == null ? "" : $" WHERE {where}"),
            parameters);
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Holds the table's numbering until the transaction ends, so engines of the same company that insert at the same
    /// time do not take the same next number (<see cref="NextAsync"/>).
    /// </summary>
    public Task LockAsync(string table) =>
        ExecuteAsync("SELECT pg_advisory_xact_lock(hashtext(@k))", ("k", Company + "." + table));

    /// <summary>A transaction on the connection; the commands run until it ends take part in it.</summary>
    public async Task<NpgsqlTransaction> BeginAsync() => await connection.BeginTransactionAsync();

    private NpgsqlCommand Command(string sql, (string Name, object? Value)[] parameters)
    {
        var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    private static object Empty(string dataType) => dataType switch
    {
        "integer" or "smallint" or "bigint" or "numeric" or "money" or "double precision" or "real" => 0,
        "boolean" => false,
        "timestamp without time zone" or "timestamp with time zone" or "date" => DateTime.Now,
        _ => "",
    };

    /// <summary>Brings a value to the .NET type that matches the column's PostgreSQL type.</summary>
    private static object Convert(object? value, string dataType)
    {
        if (value is null) return DBNull.Value;
        var c = CultureInfo.InvariantCulture;
        // Flags written as J/N (beas) or Y/N (SAP) go into number columns as 1/0.
        if (value is string flag && dataType is "integer" or "smallint" or "bigint" or "numeric")
            value = flag switch { "J" or "Y" => 1, "N" => 0, _ => flag };
        return dataType switch
        {
            "integer" => System.Convert.ToInt32(value, c),
            "smallint" => System.Convert.ToInt16(value, c),
            "bigint" => System.Convert.ToInt64(value, c),
            "numeric" or "money" => System.Convert.ToDecimal(value, c),
            "double precision" => System.Convert.ToDouble(value, c),
            "real" => System.Convert.ToSingle(value, c),
            "boolean" => value is string s ? s is "Y" or "J" or "1" or "true" : System.Convert.ToBoolean(value, c),
            "timestamp without time zone" or "timestamp with time zone" or "date" => value is string d
                ? DateTime.Parse(d, c)
                : System.Convert.ToDateTime(value, c),
            _ => value is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss", c) : System.Convert.ToString(value, c) ?? "",
        };
    }

    public ValueTask DisposeAsync() => connection.DisposeAsync();
}

/// <summary>Reading helpers for the rows <see cref="CompanyDb.QueryAsync"/> returns.</summary>
internal static class Row
{
    public static string Text(this Dictionary<string, object?> row, string column) =>
        row.TryGetValue(column, out var v) && v != null ? System.Convert.ToString(v, CultureInfo.InvariantCulture)!.Trim() : "";

    public static decimal Number(this Dictionary<string, object?> row, string column) =>
        row.TryGetValue(column, out var v) && v != null && v is not string ? System.Convert.ToDecimal(v, CultureInfo.InvariantCulture) : 0m;

    public static int Int(this Dictionary<string, object?> row, string column) => (int)row.Number(column);

    public static DateTime? Date(this Dictionary<string, object?> row, string column) =>
        row.TryGetValue(column, out var v) && v is DateTime d ? d : null;
}
