/*
 * Holds ORDER BY text either shared by every database provider or split into separate MSSQL and
 * HANA variants. The chosen constructor fixes which form GetSql returns.
 */
namespace BeasBusiness.Others.Shared
{
    public sealed record OrderByExpression
    {
        private readonly string? _sharedOrderBy;
        private readonly string? _mssqlOrderBy;
        private readonly string? _hanaOrderBy;
        private readonly bool _isSameOrderBy;
        public OrderByExpression(string orderBy)
        {
            _sharedOrderBy = orderBy;
            _isSameOrderBy = true;
        }
        
        public OrderByExpression(string MSSQL, string HANA)
        {
            _mssqlOrderBy = MSSQL;
            _hanaOrderBy = HANA;
            _isSameOrderBy = false;
        }

        public string? GetSql(string? provider)
        {
            if (!_isSameOrderBy)
            {
                // The match is exact and case-sensitive: any other provider string, including
                // null, gets the HANA text.
                return provider == "MSSQL" ? _mssqlOrderBy : _hanaOrderBy;
            }

            return _sharedOrderBy;
        }

   }
}
