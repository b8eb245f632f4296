using BeasBusiness.Data;
using BeasBusiness.Others.Precalculation.Engine;

namespace BeasBusiness.Others.Scripting;

/// <summary>
/// Runs script Records SQL against BEAS's database through the precalculation query service.
/// </summary>
internal sealed class BeasScriptDatabase(BeasDbContext db) : IBeasScriptSql
{
    /// <summary>
    /// A new query helper is built for every call over the shared context; the row values and their
    /// column names are returned together.
    /// </summary>
    public (object?[] Columns, string[] Names) First(string sql, object?[] args) => new PkSql(db).FirstWithColumns(sql, args);
}
