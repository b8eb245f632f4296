using Microsoft.Data.SqlClient;
using Sap.Data.Hana;

namespace ValdaVex.Infrastructure.Data;

/// <summary>
/// Identifies database-engine errors by the error numbers each engine reports
/// (MS SQL Server's <see cref="SqlException"/> numbers, SAP HANA's
/// <see cref="HanaException"/> native numbers), checked against a known set, the
/// way <see cref="ValdaVex.Infrastructure.Errors.ExceptionClassifier"/> needs them.
/// </summary>
/// <remarks>
/// The same code classifies a 4060 from SQL Server and a 362 from HANA without
/// the caller knowing which engine it headed for.
/// </remarks>
internal static class DatabaseErrors
{
    /// <summary>
    /// SQL Server 4060 "Cannot open database" and 911 "Database does not exist" —
    /// the database a connection names is not there.
    /// </summary>
    private static readonly HashSet<int> SqlServerMissingDatabase = [4060, 911];

    /// <summary>
    /// HANA 362 "Invalid schema name" — the schema was never created, or was
    /// dropped since.
    /// </summary>
    private static readonly HashSet<int> HanaMissingSchema = [362];

    /// <summary>
    /// True when any exception in the chain is a database error reporting the
    /// tenant's database or schema missing.
    /// </summary>
    /// <remarks>
    /// Scanned through the chain rather than read off the outermost exception:
    /// it can arrive wrapped by EF Core.
    /// </remarks>
    public static bool IsMissingDatabase(Exception exception) =>
        AnyInChain(exception, SqlServerMissingDatabase, HanaMissingSchema);

    /// <summary>
    /// MS SQL Server 515 and HANA 287 — a write carried NULL into a column the
    /// database won't let hold one.
    /// </summary>
    public static bool IsNullViolation(Exception exception) =>
        AnyInChain(exception, SqlServerNullViolation, HanaNullViolation);

    /// <summary>
    /// MS SQL Server 515 — see <see cref="IsNullViolation"/>.
    /// </summary>
    private static readonly HashSet<int> SqlServerNullViolation = [515];

    /// <summary>
    /// HANA 287 — see <see cref="IsNullViolation"/>.
    /// </summary>
    private static readonly HashSet<int> HanaNullViolation = [287];

    /// <summary>
    /// Whether any exception in the chain is a provider error carrying one of
    /// its engine's numbers.
    /// </summary>
    private static bool AnyInChain(
        Exception exception,
        HashSet<int> sqlServerNumbers,
        HashSet<int> hanaNumbers)
    {
        // Every level of the InnerException chain is checked, so a provider error wrapped by EF
        // Core is still found.
        for (Exception? thrown = exception; thrown is not null; thrown = thrown.InnerException)
        {
            var matched = thrown switch
            {
                SqlException sqlException =>
                    sqlException.Errors.Cast<SqlError>()
                        .Any(error => sqlServerNumbers.Contains(error.Number)),

                HanaException hanaException =>
                    hanaNumbers.Contains(hanaException.NativeError),

                _ => false
            };

            if (matched) return true;
        }

        return false;
    }
}
