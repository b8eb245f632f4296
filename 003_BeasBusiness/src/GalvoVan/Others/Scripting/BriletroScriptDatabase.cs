using GalvoVan.Data;
using GalvoVan.Others.Precalculation.Engine;

namespace GalvoVan.Others.Scripting;

/// <summary>
/// Runs script Records SQL against BRILETRO's database through the precalculation query service.
/// </summary>
internal sealed class BriletroScriptDatabase(BriletroDbContext db) : IBriletroScriptSql
{
    /// <summary>
    /// A new query helper is built for every call over the shared context; the row values and their
    /// column names are returned together.
    /// </summary>
    public (object?[] Row, string[] Columns) First(string sql, object?[] args) => new PkSql(db).FirstWithColumns(sql, args);
}
