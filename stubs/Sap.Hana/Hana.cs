// Stand-in for SAP's HANA providers (Sap.Data.Hana, Sap.EntityFrameworkCore.Hana), which are not served here.
// Only the members the program calls; the work is handed on to Npgsql and a PostgreSQL server.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Sap.Data.Hana
{
    public enum HanaDbType { Integer, BigInt, Decimal, Double, NVarChar, VarChar, Date, TimeStamp }

    /// <summary>A parameter the command accepts with its ":name" placeholder.</summary>
    public class HanaParameter : NpgsqlParameter
    {
        private HanaDbType _hanaDbType;
        public HanaDbType HanaDbType
        {
            get => _hanaDbType;
            set
            {
                _hanaDbType = value;
                DbType = value switch
                {
                    HanaDbType.Integer => System.Data.DbType.Int32,
                    HanaDbType.BigInt => System.Data.DbType.Int64,
                    HanaDbType.Decimal => System.Data.DbType.Decimal,
                    HanaDbType.Double => System.Data.DbType.Double,
                    HanaDbType.Date => System.Data.DbType.Date,
                    HanaDbType.TimeStamp => System.Data.DbType.DateTime,
                    _ => System.Data.DbType.String,
                };
            }
        }
    }

    /// <summary>A database error with HANA's native number, translated from PostgreSQL's SQLSTATE.</summary>
    public class HanaException : global::System.Data.Common.DbException
    {
        public HanaException(string message, int nativeError, Exception? inner = null) : base(message, inner) => NativeError = nativeError;
        public int NativeError { get; }

        /// <summary>PostgreSQL's SQLSTATE of the error this one stands for.</summary>
        public override string? SqlState => Data["SqlState"] as string;

        /// <summary>
        /// HANA's number and message for a PostgreSQL error, or null when HANA has no counterpart here.
        /// The message starts with HANA's wording and keeps PostgreSQL's text, which names the column in
        /// double quotes. The PostgreSQL error is not kept as inner exception: callers take the deepest
        /// database error of the chain as the engine's own.
        /// </summary>
        public static HanaException? FromPostgres(PostgresException pg, bool schemaMissing = false)
        {
            (int code, string text) = pg.SqlState switch
            {
                PostgresErrorCodes.InvalidSchemaName => (362, "invalid schema name"),
                PostgresErrorCodes.UndefinedTable when schemaMissing => (362, "invalid schema name"),
                PostgresErrorCodes.UndefinedTable => (259, "invalid table name"),
                PostgresErrorCodes.UndefinedColumn => (260, "invalid column name"),
                PostgresErrorCodes.NotNullViolation => (287, "cannot insert NULL or update to NULL"),
                PostgresErrorCodes.UniqueViolation => (301, "unique constraint violated"),
                PostgresErrorCodes.ForeignKeyViolation => (461, "foreign key constraint violation"),
                PostgresErrorCodes.SyntaxError => (257, "sql syntax error"),
                PostgresErrorCodes.UndefinedFunction => (328, "invalid name of function or procedure"),
                PostgresErrorCodes.QueryCanceled => (139, "current operation cancelled by request"),
                _ => (0, ""),
            };
            if (code == 0) return null;
            var e = new HanaException($"[{code}]: {text}: {pg.MessageText}", code);
            e.Data["SqlState"] = pg.SqlState;
            return e;
        }
    }
}

namespace Sap.EntityFrameworkCore.Hana.Infrastructure
{
    public class HanaDbContextOptionsBuilder
    {
        private readonly NpgsqlDbContextOptionsBuilder _inner;
        public HanaDbContextOptionsBuilder(NpgsqlDbContextOptionsBuilder inner) => _inner = inner;
        public HanaDbContextOptionsBuilder CommandTimeout(int? seconds) { _inner.CommandTimeout(seconds); return this; }
    }
}

namespace Sap.EntityFrameworkCore.Hana.Infrastructure.Internal
{
    /// <summary>Turns a HANA connection string (Server=host:port;UserID;Password;CurrentSchema) into Npgsql's.</summary>
    public static class HanaConnectionString
    {
        public static string ToNpgsql(string hana)
        {
            var b = new NpgsqlConnectionStringBuilder();
            foreach (var part in hana.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=', 2);
                if (kv.Length != 2) continue;
                var key = kv[0].Trim().ToLowerInvariant();
                var value = kv[1].Trim();
                switch (key)
                {
                    case "server":
                        var server = value.Contains('@') ? value[(value.IndexOf('@') + 1)..] : value;
                        var hostPort = server.Split(':');
                        b.Host = hostPort[0];
                        if (hostPort.Length > 1 && int.TryParse(hostPort[1], out var port)) b.Port = port;
                        break;
                    case "userid": case "user id": case "uid": case "user": case "username": case "user name": b.Username = value; break;
                    case "password": case "pwd": b.Password = value; break;
                    case "currentschema": b.SearchPath = $"\"{value.Trim('"')}\", public"; break;
                    case "databasename": case "database": b.Database = value; break;
                    case "max pool size": case "maxpoolsize": if (int.TryParse(value, out var max)) b.MaxPoolSize = max; break;
                    case "connection lifetime": case "connectionlifetime": if (int.TryParse(value, out var life)) b.ConnectionLifetime = life; break;
                }
            }
            if (string.IsNullOrEmpty(b.Database))
                b.Database = Environment.GetEnvironmentVariable("HANA_STANDIN_DATABASE") ?? "beas";
            return b.ConnectionString;
        }
    }
}

namespace Sap.EntityFrameworkCore.Hana
{
    using Microsoft.EntityFrameworkCore.Storage;
    using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;
    using Sap.Data.Hana;
    using Sap.EntityFrameworkCore.Hana.Infrastructure;
    using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

    public static class HanaDbContextOptionsExtensions
    {
        /// <summary>HANA's TIMESTAMP has no time zone: DateTime values of any kind are stored as they are.</summary>
        static HanaDbContextOptionsExtensions() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        public static DbContextOptionsBuilder UseHana(this DbContextOptionsBuilder builder, string connectionString,
            Action<HanaDbContextOptionsBuilder>? hanaOptions = null)
            => builder
                .UseNpgsql(HanaConnectionString.ToNpgsql(connectionString), o =>
                {
                    o.ExecutionStrategy(d => new HanaExecutionStrategy(d));
                    hanaOptions?.Invoke(new HanaDbContextOptionsBuilder(o));
                })
                .ReplaceService<IDatabaseProvider, DatabaseProvider<NpgsqlOptionsExtension>, HanaDatabaseProvider>()
                .ReplaceService<ISqlGenerationHelper, HanaSqlGenerationHelper>()
                .AddInterceptors(HanaDialectInterceptor.Instance);
    }

    /// <summary>
    /// The bits of HANA's SQL dialect the program's own SQL uses that PostgreSQL spells otherwise: national type
    /// names (NVARCHAR, NCHAR, NCLOB) and SQLScript's anonymous block (DO BEGIN DECLARE ...; IF :v ... EXEC '...'; END).
    /// </summary>
    public class HanaDialectInterceptor : Microsoft.EntityFrameworkCore.Diagnostics.DbCommandInterceptor
    {
        public static readonly HanaDialectInterceptor Instance = new();
        private const System.Text.RegularExpressions.RegexOptions Options =
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled;
        private static readonly System.Text.RegularExpressions.Regex NationalType = new(@"\bN(VARCHAR|CHAR|CLOB)\b", Options);
        private static readonly System.Text.RegularExpressions.Regex CastNationalType = new(@"\bAS\s+N(VARCHAR|CHAR|CLOB)\b", Options);
        private static readonly System.Text.RegularExpressions.Regex AnonymousBlock = new(
            @"^\s*DO\s+BEGIN\s+((?:DECLARE\s+[^;]+;\s*)*)(.*)\bEND\s*;?\s*$", Options | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex Variable = new(@"(?<![:\w]):(\w+)", Options);

        private static string National(System.Text.RegularExpressions.Match m) =>
            m.Value[..^m.Groups[1].Length][..^1] + (m.Groups[1].Value.Equals("CLOB", StringComparison.OrdinalIgnoreCase) ? "TEXT" : m.Groups[1].Value);

        private static void Fix(System.Data.Common.DbCommand command)
        {
            var sql = command.CommandText;
            if (AnonymousBlock.Match(sql) is { Success: true } block)
            {
                var body = Variable.Replace(block.Groups[2].Value, "$1");
                body = System.Text.RegularExpressions.Regex.Replace(body, @"\bEXEC\s+'", "EXECUTE '", Options);
                body = System.Text.RegularExpressions.Regex.Replace(body, @"\bCREATE\s+(COLUMN|ROW)\s+TABLE\b", "CREATE TABLE", Options);
                sql = $"DO $hana$ DECLARE {block.Groups[1].Value.Replace("DECLARE", "", StringComparison.OrdinalIgnoreCase)} BEGIN {body} END $hana$";
                command.CommandText = NationalType.Replace(sql, National);
            }
            else if (sql.Contains("AS N", StringComparison.OrdinalIgnoreCase))
                command.CommandText = CastNationalType.Replace(sql, National);
        }

        public override Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<System.Data.Common.DbDataReader> ReaderExecuting(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<System.Data.Common.DbDataReader> result)
        { Fix(command); return result; }

        public override ValueTask<Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<System.Data.Common.DbDataReader>> ReaderExecutingAsync(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<System.Data.Common.DbDataReader> result, CancellationToken cancellationToken = default)
        { Fix(command); return ValueTask.FromResult(result); }

        public override Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<int> NonQueryExecuting(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<int> result)
        { Fix(command); return result; }

        public override ValueTask<Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<int>> NonQueryExecutingAsync(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<int> result, CancellationToken cancellationToken = default)
        { Fix(command); return ValueTask.FromResult(result); }

        public override Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<object> ScalarExecuting(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<object> result)
        { Fix(command); return result; }

        public override ValueTask<Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<object>> ScalarExecutingAsync(
            System.Data.Common.DbCommand command, Microsoft.EntityFrameworkCore.Diagnostics.CommandEventData eventData,
            Microsoft.EntityFrameworkCore.Diagnostics.InterceptionResult<object> result, CancellationToken cancellationToken = default)
        { Fix(command); return ValueTask.FromResult(result); }
    }

    /// <summary>Writes parameter placeholders as HANA does (":name"), which the program's HANA interceptors read.</summary>
    public class HanaSqlGenerationHelper(RelationalSqlGenerationHelperDependencies dependencies)
        : Npgsql.EntityFrameworkCore.PostgreSQL.Storage.Internal.NpgsqlSqlGenerationHelper(dependencies)
    {
        public override string GenerateParameterNamePlaceholder(string name) => ":" + name;
        public override void GenerateParameterNamePlaceholder(System.Text.StringBuilder builder, string name) => builder.Append(':').Append(name);
    }

    /// <summary>The provider as the program sees it: its name says HANA (the code checks for "Hana").</summary>
    public class HanaDatabaseProvider(DatabaseProviderDependencies dependencies) : DatabaseProvider<NpgsqlOptionsExtension>(dependencies)
    {
        public override string Name => "Sap.EntityFrameworkCore.Hana";
    }

    /// <summary>
    /// Runs each operation once, as HANA's provider does, and hands PostgreSQL's errors on as
    /// <see cref="HanaException"/> with HANA's native numbers (inside DbUpdateException for saves).
    /// </summary>
    public class HanaExecutionStrategy(ExecutionStrategyDependencies dependencies) : IExecutionStrategy
    {
        public bool RetriesOnFailure => false;

        public TResult Execute<TState, TResult>(TState state, Func<DbContext, TState, TResult> operation,
            Func<DbContext, TState, ExecutionResult<TResult>>? verifySucceeded)
        {
            var context = dependencies.CurrentContext.Context;
            try { return operation(context, state); }
            catch (Exception e) when (Translate(context, e) is { } hana) { throw hana; }
        }

        public async Task<TResult> ExecuteAsync<TState, TResult>(TState state,
            Func<DbContext, TState, CancellationToken, Task<TResult>> operation,
            Func<DbContext, TState, CancellationToken, Task<ExecutionResult<TResult>>>? verifySucceeded,
            CancellationToken cancellationToken = default)
        {
            var context = dependencies.CurrentContext.Context;
            try { return await operation(context, state, cancellationToken); }
            catch (Exception e) when (Translate(context, e) is { } hana) { throw hana; }
        }

        private static Exception? Translate(DbContext context, Exception e)
        {
            var pg = e as PostgresException ?? e.InnerException as PostgresException;
            if (pg is null) return null;
            var hana = HanaException.FromPostgres(pg,
                pg.SqlState == PostgresErrorCodes.UndefinedTable && !SchemaExists(context.Database.GetConnectionString()));
            if (hana is null) return null;
            return e switch
            {
                DbUpdateConcurrencyException => null,
                DbUpdateException update => new DbUpdateException(update.Message, hana, update.Entries),
                PostgresException => hana,
                _ => null,
            };
        }

        /// <summary>Whether the connection's schema (HANA's CurrentSchema) is there; asked on a connection of its own.</summary>
        private static bool SchemaExists(string? connectionString)
        {
            if (connectionString is null) return true;
            var b = new NpgsqlConnectionStringBuilder(connectionString) { Pooling = false };
            var schema = b.SearchPath?.Split(',')[0].Trim().Trim('"');
            if (string.IsNullOrEmpty(schema)) return true;
            b.SearchPath = null;
            try
            {
                using var connection = new NpgsqlConnection(b.ConnectionString);
                connection.Open();
                using var command = new NpgsqlCommand("SELECT 1 FROM pg_namespace WHERE nspname = @schema", connection);
                command.Parameters.AddWithValue("schema", schema);
                return command.ExecuteScalar() is not null;
            }
            catch (NpgsqlException)
            {
                return true;
            }
        }
    }
}
