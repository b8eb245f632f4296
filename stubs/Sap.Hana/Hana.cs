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
                    case "userid": case "user id": case "uid": case "user": b.Username = value; break;
                    case "password": case "pwd": b.Password = value; break;
                    case "currentschema": b.SearchPath = value.Trim('"'); break;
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
    using Sap.EntityFrameworkCore.Hana.Infrastructure;
    using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

    public static class HanaDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseHana(this DbContextOptionsBuilder builder, string connectionString,
            Action<HanaDbContextOptionsBuilder>? hanaOptions = null)
            => builder.UseNpgsql(HanaConnectionString.ToNpgsql(connectionString), o => hanaOptions?.Invoke(new HanaDbContextOptionsBuilder(o)));
    }
}
