/*
 * Entity Framework context for the SAP Business One common database, exposing the company list and
 * picking SQL Server or HANA from the bound options when the context is configured.
 */
using BeasBusiness.Models.SBOCommon;
using BeasBusiness.Others.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Sap.EntityFrameworkCore.Hana;

namespace BeasBusiness.Data;

/// <summary>
/// DbContext for SAP Business One database integration
/// </summary>
public class SapDbContext: DbContext
{
    private readonly BeasDbOptions beasDbOptions;

    public SapDbContext(DbContextOptions<SapDbContext> options,IOptions<BeasDbOptions> beasDbOptions) : base(options)
    {
      this.beasDbOptions = beasDbOptions.Value;
    }

    /// <summary>
    /// SBO Common database set (for company lists)
    /// </summary>
    internal DbSet<SBOCompanyDB> SBOCommon { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options already set elsewhere, such as at registration, take precedence, and the
        // provider logic below is then skipped.
        if (optionsBuilder.IsConfigured)
        {
            return;
        }
        string provider = this.beasDbOptions.Provider;
        string connectionString = Formatters.BuildConnectionString(provider, this.beasDbOptions, string.Empty);

        // The provider is matched exactly against the two constants, so any other value, including
        // a different letter case, reaches the exception and fails when the context is first used.
        if (provider == BeasDbProviders.MSSQL)
        {
          optionsBuilder = optionsBuilder.UseSqlServer(connectionString);
        }
        else if (provider == BeasDbProviders.HANA)
        {
          optionsBuilder = optionsBuilder.UseHana(connectionString);
        }
        else
        {
          throw new NotSupportedException($"Unsupported database provider: {provider}");
        }
    }

}
