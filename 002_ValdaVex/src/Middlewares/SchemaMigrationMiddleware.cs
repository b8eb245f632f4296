namespace ValdaVex.Middlewares;

public class SchemaMigrationMiddleware(RequestDelegate next)
{
    // How long to let a migration run before declaring it hung. A healthy retro-schema
    // pass completes well inside this even for a database with thousands of views; if
    // it is still running at the deadline, something is wrong, and it is better to fail
    // the one request than to hold the connection and a pool slot indefinitely.
    private static readonly TimeSpan MigrationTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Walks the exception chain looking for the wording the database providers use
    /// when the Data Source — or the database inside it — does not exist.
    /// </summary>
    private static bool IsTenantNotFound(Exception ex)
    {
        // Checks the outer exception and every inner one, since providers often wrap the
        // database's own message.
        for (var cursor = ex; cursor is not null; cursor = cursor.InnerException)
        {
            var message = cursor.Message;
            // Null or empty messages are skipped rather than ending the walk.
            if (string.IsNullOrEmpty(message)) continue;

            if (message.Contains("invalid schema name", StringComparison.OrdinalIgnoreCase)) return true; // HANA: unknown schema
            if (message.Contains("invalid database name", StringComparison.OrdinalIgnoreCase)) return true; // DB2:  unknown catalogued database
            if (message.Contains("Cannot open database", StringComparison.OrdinalIgnoreCase)) return true; // MSSQL: unknown catalog
            // Matching is case-insensitive substring search, so any message containing these
            // phrases counts as an unknown tenant.
            if (message.Contains("Cannot find database", StringComparison.OrdinalIgnoreCase)) return true; // database not found
        }

        return false;
    }
}
