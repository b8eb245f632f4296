/*
 * Builds BeasDbContext's EF model once for provider HANA and checks its keys, table, view and
 * column names and its value converters, and that an unsupported provider is refused. Property<T>
 * looks properties up in that shared model for the converter and column checks.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Language;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.Tenant;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Options;

namespace Enterprise.Tests.DataModels;

/// <summary>
/// The EF model of BeasDbContext as the program configures it for Provider HANA (no connection is
/// opened: the model is built from OnConfiguring and OnModelCreating alone).
/// </summary>
public class BeasDbContextModelTests
{
    /// <summary>
    /// Shared by every test here and built once, when the class is first used.
    /// </summary>
    private static readonly IModel Model = BuildModel("HANA");

    /// <summary>
    /// Each call creates and disposes its own context, so any failure in building the context or
    /// its model surfaces from this call, which the provider test relies on.
    /// </summary>
    private static IModel BuildModel(string provider)
    {
        var options = Options.Create(new BeasDbOptions { Provider = provider, Server = "localhost:5432", User = "beas", Password = "beas" });
        using var context = new BeasDbContext(new DbContextOptions<BeasDbContext>(), new TenantProvider(new HttpContextAccessor(), options), options);
        return context.Model;
    }

    /// <summary>
    /// The lookups are null-forgiving, so an entity type missing from the model or a misnamed
    /// property fails the calling test with an exception rather than a readable assertion.
    /// </summary>
    private static IProperty Property<T>(string name) =>
        Model.FindEntityType(typeof(T))!.FindProperty(name)!;

    [Fact]
    public void Hana_model_maps_keys_tables_and_the_hana_column_names()
    {
        // Compared in order: the composite key is MaintenanceNumber first, then HistoryCounter.
        Assert.Equal(new[] { "MaintenanceNumber", "HistoryCounter" },
            Model.FindEntityType(typeof(MaintenanceHistoryDB))!.FindPrimaryKey()!.Properties.Select(p => p.Name));
        var language = Model.FindEntityType(typeof(LanguageDB))!;
        Assert.Equal("BEAS_SPR", language.GetTableName());
        Assert.Equal("SprId", Assert.Single(language.FindPrimaryKey()!.Properties).Name);

        // HANA renames the item's Beas UDF columns; the catalog view is SYS.TABLE_COLUMNS.
        Assert.Equal("U_beas_znr", Property<ItemDB>(nameof(ItemDB.DrawingNumber)).GetColumnName());
        var columns = Model.FindEntityType(typeof(DbColumnInfoDB))!;
        // The column catalog is keyless, so EF can only query it, never track its rows for
        // updates.
        Assert.Null(columns.FindPrimaryKey());
        Assert.Equal(("TABLE_COLUMNS", "SYS"), (columns.GetViewName(), columns.GetViewSchema()));
    }

    [Fact]
    public void Value_conversions_write_and_read_the_stored_flags()
    {
        var takeover = Property<WorkOrderTimeStampDB>("TakeoverFlag").GetValueConverter()!;
        // The expected values are boxed int values, so the takeover flag must be stored as an int,
        // while the account flags below are stored as strings.
        Assert.Equal(1, takeover.ConvertToProvider(true));
        Assert.Equal(0, takeover.ConvertToProvider(false));
        // Only 1 reads as true; 2 reads as false, so the read side does not treat every non-zero
        // value as true.
        Assert.Equal(false, takeover.ConvertFromProvider(2));
        Assert.Equal(true, takeover.ConvertFromProvider(1));

        var postable = Property<GlAccountDB>(nameof(GlAccountDB.Postable)).GetValueConverter()!;
        Assert.Equal("Y", postable.ConvertToProvider(true));
        Assert.Equal("N", postable.ConvertToProvider(false));
        // Reading is case-sensitive: lower-case "y" gives false.
        Assert.Equal(false, postable.ConvertFromProvider("y"));

        var wip = Property<GlAccountDB>(nameof(GlAccountDB.IsWipAccount)).GetValueConverter()!;
        Assert.Equal("U_beas_wip", Property<GlAccountDB>(nameof(GlAccountDB.IsWipAccount)).GetColumnName());
        // IsWipAccount reads "J" as true, a different letter from the "Y" that Postable writes for
        // true.
        Assert.Equal(true, wip.ConvertFromProvider("J"));
        Assert.Equal(false, wip.ConvertFromProvider("N"));
    }

    [Fact]
    public void Unknown_provider_is_refused_when_the_context_is_first_used()
    {
        Assert.Throws<NotSupportedException>(() => BuildModel("ORACLE"));
    }
}
