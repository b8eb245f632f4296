namespace BeasBusiness.Others.Shared;

/// <summary>
/// Holds an ORDER BY expression, optionally with different variants for MSSQL and HANA.
/// Two construction modes: shared (same SQL for both providers) or per-provider (different SQL).
/// </summary>
public sealed record OrderByExpression
{
    private readonly string? _sharedOrderBy;
    private readonly string? _mssqlOrderBy;
    private readonly string? _hanaOrderBy;
    private readonly bool _isSameOrderBy;

    /// <summary>Shared: same ORDER BY SQL for both providers.</summary>
    public OrderByExpression(string orderBy)
    {
        _sharedOrderBy = orderBy;
        _isSameOrderBy = true;
    }

    /// <summary>Per-provider: different ORDER BY SQL per provider (e.g. type-aware sorting).</summary>
    public OrderByExpression(string MSSQL, string HANA)
    {
        _mssqlOrderBy = MSSQL;
        _hanaOrderBy = HANA;
        _isSameOrderBy = false;
    }

    /// <summary>Returns the ORDER BY SQL for the given provider.</summary>
    public string GetSql(string provider)
    {
        // A shared expression ignores the provider value.
        if (_isSameOrderBy) return _sharedOrderBy!;
        // Any provider value other than exactly "MSSQL", including a case variant or an empty
        // string, gets the HANA SQL.
        return provider == "MSSQL" ? _mssqlOrderBy! : _hanaOrderBy!;
    }
}
