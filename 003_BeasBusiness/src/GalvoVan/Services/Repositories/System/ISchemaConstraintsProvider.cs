using BeasBusiness.Models.System.Metadata;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Reads per-column schema facts from INFORMATION_SCHEMA.COLUMNS for a
/// given table, using the existing OData /Self/sqlquery transport (no DbConnection
/// is opened here — this service must play nicely with the EF
/// SuppressTransactionWarning setting and never run concurrent raw queries).
/// Cached for the process lifetime via IMemoryCache, same pattern as
/// UpdateAndDeleteChecksCacheProvider.
/// </summary>
public interface ISchemaConstraintsProvider
{
	/// <summary>
	/// Returns column facts keyed by column name for the given table. Cached results last for the
	/// process lifetime, so schema changes only show up after a restart.
	/// </summary>
	Task<IReadOnlyDictionary<string, ColumnFacts>> GetColumnFactsAsync(
		string table,
		CancellationToken cancellationToken = default);
}
