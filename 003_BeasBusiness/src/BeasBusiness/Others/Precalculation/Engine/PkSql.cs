/*
 * Runs raw SQL on the `DbContext`'s own connection, turning each `{n}` placeholder into a provider
 * parameter. Each execution method opens the connection only if it is closed, closes only what it
 * opened, and joins the context's current transaction. On a HANA provider, quoted `U_` names found
 * in `HanaRenamedUdfs` are rewritten to `U_beas_` form in the SQL. Result column names are mapped
 * back, so callers use one spelling. Values are read with DBNull as null and HANA decimals as
 * `decimal`.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkSql(BeasDbContext db)
{
    /// <summary>
    /// One set drives both directions of the HANA rename, in `Command` and in `MssqlName`.
    /// </summary>
    private static readonly HashSet<string> HanaRenamedUdfs = new()
    {
        "U_anz_pack","U_art","U_aussch","U_batchroh","U_belnrid","U_belposid","U_bereitst","U_bestellt","U_brgew","U_din","U_dispo","U_form","U_gruppe","U_haltbar2","U_haltbark","U_kalk_pr","U_kalksche","U_ke","U_kzbuchng","U_kzdruck","U_losgr","U_losgr_ka","U_match","U_me_lager","U_me_verbr","U_monat","U_nag","U_nag_eng","U_picture2","U_picture3","U_posid","U_prccode","U_sa","U_sachb_id","U_spezgew","U_text_d","U_text_eng","U_uland","U_un_nr","U_verfb","U_verschn","U_vg","U_von_lag","U_wbz","U_wst_id","U_znr","U_zollt"
    };
    private readonly BeasDbContext db = db;
    /// <summary>
    /// The provider's own helper builds parameter names and placeholders, so the SQL text fits its
    /// syntax.
    /// </summary>
    private readonly ISqlGenerationHelper names = db.GetService<ISqlGenerationHelper>();

    /// <summary>
    /// Cuts the 7-character `U_beas_` prefix. For example, `U_beas_art` becomes `U_art` because
    /// `U_art` is in the set, while unlisted names stay unchanged. The prefix test ignores case,
    /// but the set lookup does not.
    /// </summary>
    private string MssqlName(string column) =>
        Hana && column.StartsWith("U_beas_", StringComparison.OrdinalIgnoreCase) && HanaRenamedUdfs.Contains("U_" + column[7..]) ? "U_" + column[7..] : column;
    private bool Hana => db.Database.ProviderName?.Contains("Hana", StringComparison.OrdinalIgnoreCase) == true;
    /// <summary>
    /// Reads every row, then returns the first, or null when there is none.
    /// </summary>
    public async Task<object[]?> FirstAsync(string sql, CancellationToken ct, params object[] args) => (await AllAsync(sql, ct, args)).FirstOrDefault();

    public async Task<List<object[]>> AllAsync(string sql, CancellationToken ct, params object[] args)
    {
        var connection = db.Database.GetDbConnection();
        // `opened` records whether this call opened the connection, so a connection that was
        // already open stays open.
        var opened = connection.State != ConnectionState.Open;
        if (opened) await connection.OpenAsync(ct);
        try
        {
            await using var command = Command(connection, sql, args);
            await using var reader = await command.ExecuteReaderAsync(ct);
            var rows = new List<object[]>();
            while (await reader.ReadAsync(ct)) { var values = new object[reader.FieldCount]; for (var i = 0; i < reader.FieldCount; i++) values[i] = Value(reader, i); rows.Add(values); }
            return rows;
        }
        finally { if (opened) await connection.CloseAsync(); }
    }

    public async Task<List<Dictionary<string, object?>>> RowsAsync(string sql, CancellationToken ct, params object[] args)
    {
        var connection = db.Database.GetDbConnection();
        var opened = connection.State != ConnectionState.Open;
        if (opened) await connection.OpenAsync(ct);
        try
        {
            await using var command = Command(connection, sql, args);
            await using var reader = await command.ExecuteReaderAsync(ct);
            var rows = new List<Dictionary<string, object?>>();
            while (await reader.ReadAsync(ct))
            {
                // Keys are lowercased and also compared case-insensitively; for duplicate column
                // names the last one wins.
                var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < reader.FieldCount; i++) row[MssqlName(reader.GetName(i)).ToLowerInvariant()] = Value(reader, i);
                rows.Add(row);
            }
            return rows;
        }
        finally { if (opened) await connection.CloseAsync(); }
    }

    /// <summary>
    /// Synchronous form; the column names come back even when there is no row.
    /// </summary>
    public (object?[]? Values, string[] Columns) FirstWithColumns(string sql, params object?[] args)
    {
        var connection = db.Database.GetDbConnection();
        var opened = connection.State != ConnectionState.Open;
        if (opened) connection.Open();
        try
        {
            using var command = Command(connection, sql, args);
            using var reader = command.ExecuteReader();
            var columns = Enumerable.Range(0, reader.FieldCount).Select(i => MssqlName(reader.GetName(i))).ToArray();
            if (!reader.Read()) return (null, columns);
            var values = new object?[reader.FieldCount];
            for (var i = 0; i < reader.FieldCount; i++) values[i] = Value(reader, i);
            return (values, columns);
        }
        finally { if (opened) connection.Close(); }
    }

    /// <summary>
    /// Returns the affected-row count reported by the provider.
    /// </summary>
    public async Task<int> ExecuteAsync(string sql, CancellationToken ct, params object?[] args)
    {
        var connection = db.Database.GetDbConnection();
        var opened = connection.State != ConnectionState.Open;
        if (opened) await connection.OpenAsync(ct);
        try
        {
            await using var command = Command(connection, sql, args);
            return await command.ExecuteNonQueryAsync(ct);
        }
        finally { if (opened) await connection.CloseAsync(); }
    }

    private DbCommand Command(DbConnection connection, string sql, object?[] args)
    {
        var command = connection.CreateCommand();
        // Without this the command would run outside an active EF transaction; with none active it
        // is null.
        command.Transaction = db.Database.CurrentTransaction?.GetDbTransaction();
        // Only double-quoted names match. For example, `"U_art"` becomes `"U_beas_art"`.
        if (Hana) sql = QuotedUdf().Replace(sql, m => HanaRenamedUdfs.Contains(m.Groups[1].Value) ? "\"U_beas_" + m.Groups[1].Value[2..] + "\"" : m.Value);
        // Each placeholder occurrence gets a new parameter p0, p1, … in order. A repeated `{1}`
        // therefore binds twice, and an index beyond `args` throws.
        command.CommandText = Placeholder().Replace(sql, match =>
        {
            var value = args[int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)];
            var named = $"p{command.Parameters.Count}";
            var parameter = command.CreateParameter();
            // From a passed `DbParameter`, only its value is copied, plus precision and scale when
            // it is decimal.
            if (value is DbParameter original)
            {
                if (original.DbType == DbType.Decimal)
                {
                    parameter.DbType = DbType.Decimal;
                    parameter.Precision = original.Precision;
                    parameter.Scale = original.Scale;
                }
                parameter.Value = original.Value;
            }
            else
            {
                parameter.Value = value ?? DBNull.Value;
                // Plain `decimal` arguments get precision 38 and scale 12.
                if (value is decimal) { parameter.DbType = DbType.Decimal; parameter.Precision = 38; parameter.Scale = 12; }
            }
            parameter.ParameterName = names.GenerateParameterName(named);
            command.Parameters.Add(parameter);
            return names.GenerateParameterNamePlaceholder(named);
        });
        return command;
    }

    [GeneratedRegex(@"\{(\d+)\}")] private static partial Regex Placeholder();
    [GeneratedRegex("\"(U_[A-Za-z0-9_]+)\"")] private static partial Regex QuotedUdf();

    public static object? Value(DbDataReader reader, int i)
    {
        if (reader.IsDBNull(i)) return null;
        var value = reader.GetValue(i);
        // HANA decimals are matched by type name, so the provider type need not be referenced
        // here.
        return value.GetType().Name == "HanaDecimal" ? reader.GetDecimal(i) : value;
    }

    /// <summary>
    /// Null and DBNull give null; other values go through `Convert`, which throws on values it
    /// cannot convert.
    /// </summary>
    public static decimal? Dec(object? value) => value is null or DBNull ? null : Convert.ToDecimal(value);
    public static string? Str(object? value) => value is null or DBNull ? null : Convert.ToString(value);
    public static long? Long(object? value) => value is null or DBNull ? null : Convert.ToInt64(value);
}
