namespace BeasBusiness.Data;

/// <summary>
/// The values BeasDbOptions.Provider (setting Database:Provider) takes. Written from its callers
/// (SapDbContext, SchemaMigrator), which compare the setting against these names exactly.
/// </summary>
public static class BeasDbProviders
{
    public const string MSSQL = "MSSQL";
    public const string HANA = "HANA";
}
