namespace BeasBusiness.Others.Scripting;

/// <summary>
/// The untyped SQL read the scripting host exposes: the columns of the first row and their names.
/// </summary>
internal interface IBeasScriptSql
{
  (object?[] Columns, string[] Names) First(string sql, object?[] args);
}
