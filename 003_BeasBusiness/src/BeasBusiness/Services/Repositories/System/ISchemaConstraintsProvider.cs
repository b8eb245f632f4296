/*
 * Returns ColumnFacts for one table as a dictionary keyed by string.
 */
using BeasBusiness.Models.System.Metadata;

namespace BeasBusiness.Services.Repositories.System;

public interface ISchemaConstraintsProvider
{
    Task<IReadOnlyDictionary<string, ColumnFacts>> GetColumnFactsAsync(string table, CancellationToken cancellationToken = default);
}
