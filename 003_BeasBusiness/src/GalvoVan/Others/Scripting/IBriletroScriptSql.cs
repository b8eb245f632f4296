namespace GalvoVan.Others.Scripting;

/// <summary>
/// The untyped SQL read the scripting host exposes: the columns of the first row and their names.
/// </summary>
internal interface IBriletroScriptSql
{
  (object?[] Columns, string[] Names) First(string sql, object?[] args);
}
