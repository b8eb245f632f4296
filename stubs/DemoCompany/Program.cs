// Stand-in data for an SAP Business One landscape, on the PostgreSQL that stands in for SAP HANA:
//  1. the server-level company list (SBOCOMMON."SRGC"), made from SapDbContext's own model, with the demo company;
//  2. the demo company's schema, made from BeasDbContext's own model (its create script, run in that schema, without
//     foreign keys as B1 makes them; the product's own views the model reads become empty tables with its columns);
//  3. hana-catalog.sql: DUMMY, the SYS catalog views, the HANA functions and the SHEETBEAS tables the hand-written
//     HANA SQL reads; company-tables.sql: B1's own columns and tables that SQL reads in the company and the model lacks;
//  4. the rows every fresh company has and the program reads: the company's administration row (OADM), its users
//     (OUSR: manager, and beas, a plain user; the Service Layer stand-in signs them in), and the open posting period
//     of the current year (OFPR).
// The contexts are joined as the web API joins them (Database settings, TenantProvider, AddDbContext).
// Usage: dotnet run --project stubs/DemoCompany -- [--Company SBODEMO] [--Reset true] [--Database:Server beas@host:port]
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

var config = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
    .AddEnvironmentVariables()
    .AddCommandLine(args)
    .Build();
var company = config["Company"] ?? "SBODEMO";
if (!TenantProvider.IsValidCompanyDB(company)) throw new ArgumentException($"Invalid company name '{company}'.");

var services = new ServiceCollection();
services.AddHttpContextAccessor();
services.Configure<BeasDbOptions>(config.GetSection("Database"));
services.AddDbContext<BeasDbContext>();
services.AddDbContext<SapDbContext>();
services.AddScoped<TenantProvider>();
await using var provider = services.BuildServiceProvider();
await using var scope = provider.CreateAsyncScope();

// 1. The company list.
var sap = scope.ServiceProvider.GetRequiredService<SapDbContext>();
var common = await OpenAsync(sap);
var commonSchema = SchemaOf(common);
await ExecuteAsync(common, $"CREATE SCHEMA IF NOT EXISTS {Quote(commonSchema)}");
if (!await TableExistsAsync(common, commonSchema, "SRGC"))
    await ExecuteAsync(common, CreateScript(sap));
await ExecuteAsync(common,
    "INSERT INTO \"SRGC\" (\"dbName\", \"cmpName\", \"versStr\", \"dbUser\") SELECT @db, @name, @version, current_user " +
    "WHERE NOT EXISTS (SELECT 1 FROM \"SRGC\" WHERE \"dbName\" = @db)",
    new() { ["db"] = company, ["name"] = config["CompanyName"] ?? company, ["version"] = config["Version"] ?? "1000230" });

// 3. HANA's own objects, once per database.
await ExecuteAsync(common, await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "hana-catalog.sql")));

// 2. The company's schema.
scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(company);
var beas = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
var connection = await OpenAsync(beas);
if (config.GetValue("Reset", false))
    await ExecuteAsync(connection, $"DROP SCHEMA IF EXISTS {Quote(company)} CASCADE");
await ExecuteAsync(connection, $"CREATE SCHEMA IF NOT EXISTS {Quote(company)}");
var created = false;
if (!await TableExistsAsync(connection, company, "OITM"))
{
    await using var tx = await connection.BeginTransactionAsync();
    await ExecuteAsync(connection, CreateScript(beas));
    await ExecuteAsync(connection, ViewScript(beas, company));
    // A company database as SAP Business One makes it declares no foreign keys: the model's relationships
    // stay in the model, and the Service Layer writes rows in any order.
    await ExecuteAsync(connection,
        "DO $$ DECLARE r record; BEGIN FOR r IN SELECT conrelid::regclass AS t, conname FROM pg_constraint " +
        $"WHERE contype = 'f' AND connamespace = '{Quote(company).Replace("'", "''")}'::regnamespace " +
        "LOOP EXECUTE format('ALTER TABLE %s DROP CONSTRAINT %I', r.t, r.conname); END LOOP; END $$");
    await tx.CommitAsync();
    created = true;
}

// B1's own columns the hand-written SQL reads beside the model's (company-tables.sql).
await ExecuteAsync(connection, await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "company-tables.sql")));

// 4. What a fresh company holds from its creation on.
// The administration row with the settings B1 asks for when it creates a company: name, currencies, decimals.
var currency = config["Currency"] ?? "EUR";
await InsertOnceAsync(connection, "OADM", new()
{
    ["CompnyName"] = config["CompanyName"] ?? company, ["MainCurncy"] = currency, ["SysCurrncy"] = currency,
    ["SumDec"] = 2, ["PriceDec"] = 2, ["RateDec"] = 4, ["QtyDec"] = 3, ["PercentDec"] = 2, ["MeasureDec"] = 2, ["QueryDec"] = 2,
    ["DateFormat"] = 1, ["TimeFormat"] = 0, ["DateSep"] = ".", ["DecSep"] = ",", ["ThousSep"] = ".", ["CurOnRight"] = "N", ["PriceSys"] = "N",
});
await InsertOnceAsync(connection, "OUSR", new()
{
    ["USERID"] = 1, ["INTERNAL_K"] = 1, ["USER_CODE"] = "manager", ["U_NAME"] = "manager", ["SUPERUSER"] = "Y", ["Locked"] = "N",
}, new Dictionary<string, object>
{
    ["USERID"] = 2, ["INTERNAL_K"] = 2, ["USER_CODE"] = "beas", ["U_NAME"] = "beas", ["SUPERUSER"] = "N", ["Locked"] = "N",
});
// The posting period of the year the company is made in, open (B1 makes a company with its first periods).
var yearStart = new DateTime(DateTime.Today.Year, 1, 1);
var yearEnd = yearStart.AddYears(1).AddDays(-1);
await InsertOnceAsync(connection, "OFPR", new()
{
    ["AbsEntry"] = 1, ["Code"] = yearStart.Year.ToString(), ["PeriodStat"] = "N", ["F_RefDate"] = yearStart, ["T_RefDate"] = yearEnd,
    ["F_DueDate"] = yearStart, ["T_DueDate"] = yearEnd, ["F_TaxDate"] = yearStart, ["T_TaxDate"] = yearEnd,
});

Console.WriteLine($"Company {company} {(created ? "created" : "present")} in schema {Quote(company)}; company list in {Quote(commonSchema)}.\"SRGC\".");
return 0;

static async Task<NpgsqlConnection> OpenAsync(DbContext context)
{
    var connection = (NpgsqlConnection)context.Database.GetDbConnection();
    if (connection.State != System.Data.ConnectionState.Open) await connection.OpenAsync();
    return connection;
}

static string SchemaOf(NpgsqlConnection connection) =>
    new NpgsqlConnectionStringBuilder(connection.ConnectionString).SearchPath!.Split(',')[0].Trim().Trim('"');

static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

// The model's create script, with the few SQL Server type names the model spells out made PostgreSQL's.
static string CreateScript(DbContext context) => PgTypes(context.Database.GenerateCreateScript());

static string PgTypes(string sql) =>
    System.Text.RegularExpressions.Regex.Replace(sql, @"\bntext\b", "text", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

// The company's own views the model reads (their definitions belong to the product's database, not to this
// program): each one made as an empty table with the columns the model reads, as in a fresh company; a view named
// like one of the model's tables adds the columns it reads to that table.
static string ViewScript(DbContext context, string schema)
{
    var sql = new System.Text.StringBuilder();
    var views = context.Model.GetEntityTypes()
        .Where(e => e.GetViewName() is not null && e.GetTableName() is null && e.GetViewSchema() is null)
        .GroupBy(e => e.GetViewName()!);
    foreach (var view in views)
    {
        var store = Microsoft.EntityFrameworkCore.Metadata.StoreObjectIdentifier.View(view.Key, null);
        var columns = view.SelectMany(e => e.GetProperties())
            .Select(p => (Name: p.GetColumnName(store), Type: p.GetColumnType(store)))
            .Where(c => c.Name is not null)
            .DistinctBy(c => c.Name)
            .Select(c => $"{Quote(c.Name!)} {c.Type}")
            .ToList();
        var table = $"{Quote(schema)}.{Quote(view.Key)}";
        sql.Append($"CREATE TABLE IF NOT EXISTS {table} ({string.Join(", ", columns)});\n");
        // A view over one of the model's own tables: that table gets the further columns the view reads.
        foreach (var column in columns) sql.Append($"ALTER TABLE {table} ADD COLUMN IF NOT EXISTS {column};\n");
    }
    return PgTypes(sql.ToString());
}

static async Task<int> ExecuteAsync(NpgsqlConnection connection, string sql, Dictionary<string, object>? parameters = null)
{
    await using var command = new NpgsqlCommand(sql, connection);
    foreach (var (name, value) in parameters ?? []) command.Parameters.AddWithValue(name, value);
    return await command.ExecuteNonQueryAsync();
}

static async Task<bool> TableExistsAsync(NpgsqlConnection connection, string schema, string table)
{
    await using var command = new NpgsqlCommand(
        "SELECT 1 FROM information_schema.tables WHERE table_schema = @schema AND table_name = @table", connection);
    command.Parameters.AddWithValue("schema", schema);
    command.Parameters.AddWithValue("table", table);
    return await command.ExecuteScalarAsync() is not null;
}

// Rows into an empty table: the given values where the table has those columns, and for every other
// column that may not be empty, its type's blank value (as the company's creation leaves it).
static async Task InsertOnceAsync(NpgsqlConnection connection, string table, Dictionary<string, object> values, params Dictionary<string, object>[] more)
{
    await using (var count = new NpgsqlCommand($"SELECT count(*) FROM {Quote(table)}", connection))
        if ((long)(await count.ExecuteScalarAsync())! > 0) return;
    foreach (var row in more.Prepend(values)) await InsertAsync(connection, table, row);
}

static async Task InsertAsync(NpgsqlConnection connection, string table, Dictionary<string, object> values)
{
    var row = new Dictionary<string, (object Value, string Type)>();
    await using (var columns = new NpgsqlCommand(
        "SELECT column_name, data_type, is_nullable = 'YES' OR column_default IS NOT NULL OR is_identity = 'YES' " +
        "FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @table", connection))
    {
        columns.Parameters.AddWithValue("table", table);
        await using var reader = await columns.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var (name, type, optional) = (reader.GetString(0), reader.GetString(1), reader.GetBoolean(2));
            if (values.TryGetValue(name, out var value)) row[name] = (value, type);
            else if (!optional) row[name] = (Blank(type), type);
        }
    }
    await using var insert = new NpgsqlCommand { Connection = connection };
    var names = row.Keys.ToList();
    for (var i = 0; i < names.Count; i++) insert.Parameters.AddWithValue($"p{i}", Fit(row[names[i]].Value, row[names[i]].Type));
    insert.CommandText = names.Count == 0
        ? $"INSERT INTO {Quote(table)} DEFAULT VALUES"
        : $"INSERT INTO {Quote(table)} ({string.Join(", ", names.Select(Quote))}) " +
          $"VALUES ({string.Join(", ", names.Select((_, i) => $"@p{i}"))})";
    await insert.ExecuteNonQueryAsync();
}

// A given value in the column's own type.
static object Fit(object value, string type) => type switch
{
    "integer" => Convert.ToInt32(value), "smallint" => Convert.ToInt16(value), "bigint" => Convert.ToInt64(value),
    "numeric" => Convert.ToDecimal(value), "boolean" => value is bool b ? b : value is "Y" or "J" or 1,
    "character varying" or "character" or "text" => value.ToString()!,
    _ => value,
};

static object Blank(string type) => type switch
{
    "integer" => 0, "smallint" => (short)0, "bigint" => 0L, "numeric" => 0m, "real" => 0f, "double precision" => 0d,
    "boolean" => false, "date" or "timestamp without time zone" or "timestamp with time zone" => DateTime.Today,
    "bytea" => Array.Empty<byte>(),
    _ => "",
};
