using BeasBusiness.Others.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Sap.EntityFrameworkCore.Hana;

namespace BeasBusiness.Data;

/// <summary>
/// SAP shared database context using EF Core with dynamic database provider configuration.
/// Supports both Microsoft SQL Server and SAP HANA based on BeasDb configuration.
/// </summary>
public class SapDbContext : DbContext {
    private readonly BeasDbOptions beasDbOptions;

    /// <summary>
    /// Initializes a new instance of the SapDbContext class with database options.
    /// </summary>
    /// <param name="options">EF Core DbContext options.</param>
    /// <param name="beasDbOptions">BeasDb configuration options injected via IOptions.</param>
    public SapDbContext(DbContextOptions<SapDbContext> options, IOptions<BeasDbOptions> beasDbOptions)
        : base(options) {
        this.beasDbOptions = beasDbOptions.Value;
    }

    /// <summary>
    /// Configures the database provider based on BeasDb:Provider setting.
    /// Builds the connection string from the BeasDb options.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
        // Options supplied from outside, such as at registration or in tests, take precedence and
        // are never overridden here.
        if (optionsBuilder.IsConfigured) {
            return;
        }

        string provider = beasDbOptions.Provider;
        string connectionString = Formatters.BuildServerConnectionString(provider, beasDbOptions);

        // The comparison is exact and case-sensitive, so "mssql" or "Hana" reach the exception.
        if (provider == "MSSQL") {
            optionsBuilder.UseSqlServer(connectionString);
        } else if (provider == "HANA") {
            optionsBuilder.UseHana(connectionString);
        } else {
            // An unknown provider fails when the context is first used, not when it is
            // constructed.
            throw new NotSupportedException($"Unsupported database provider: {provider}");
        }
    }
}
