using Serilog;

namespace ValdaVex.Extensions;

/// <summary>
/// Konfiguracja hosta B.E.A.S. — logowanie, Kestrel, Windows Service.
/// </summary>
internal static class HostConfigurationExtensions
{
    /// <summary>
    /// Logowanie przez Serilog: konsola + codzienne pliki (ServerLayout.LogsDirectory). Minimum Microsoft.EntityFrameworkCore w Development
    /// to Warning, o ile konfiguracja nie ustawia własnego poziomu.
    /// </summary>
    internal static WebApplicationBuilder AddBeasLogging(this WebApplicationBuilder builder)
    {
        // The hyphen before the extension is where Serilog inserts the date on daily rolling, so
        // files come out as beas-yyyyMMdd.log in the logs directory.
        var logsPath = Path.Combine(BeasBusiness.Others.Shared.ServerLayout.LogsDirectory, "beas-.log");
        builder.Host.UseSerilog((context, config) =>
        {
            // Naming the Console and File sink assemblies explicitly lets configuration-driven
            // sinks resolve even when assembly scanning cannot find them, for example in
            // single-file publish.
            var readerOptions = new Serilog.Settings.Configuration.ConfigurationReaderOptions(
                typeof(Serilog.ConsoleLoggerConfigurationExtensions).Assembly,
                typeof(Serilog.FileLoggerConfigurationExtensions).Assembly);
            // Configuration is read first, so the code-defined sinks below are added on top of any
            // sinks declared in settings rather than replacing them.
            config.ReadFrom.Configuration(context.Configuration, readerOptions)
                  .Enrich.FromLogContext()
                  .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                  .WriteTo.File(logsPath,
                                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {RequestId} {SourceContext} {Message:lj}{NewLine}{Exception}",
                                fileSizeLimitBytes: 50_000_000,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 30);

            // The override is applied only when configuration leaves this key unset, so an
            // explicit level in appsettings always wins.
            if (context.HostingEnvironment.IsDevelopment()
                && context.Configuration["Serilog:MinimumLevel:Override:Microsoft.EntityFrameworkCore"] == null)
            {
                config.MinimumLevel.Override("Microsoft.EntityFrameworkCore", Serilog.Events.LogEventLevel.Warning);
            }
        });

        return builder;
    }

    /// <summary>
    /// Hosting: praca jako Windows Service (w usłudze ukrywa konsolę) oraz Kestrel z limitem rozmiaru body (10 MB zamiast domyślnych 30 MB).
    /// </summary>
    internal static WebApplicationBuilder AddBeasHosting(this WebApplicationBuilder builder)
    {
        builder.Host.UseWindowsService();

        builder.WebHost.ConfigureKestrel((context, options) =>
        {
            options.Configure(context.Configuration.GetSection("Kestrel"));
            // 10 * 1024 * 1024 = 10,485,760 bytes; this is set after the Kestrel section is bound,
            // so a limit in configuration is overridden here.
            options.Limits.MaxRequestBodySize = 10 * 1024 * 1024;
        });

        // Per-maszynowy plik (appsettings.{MachineName}.json), opcjonalny i przeładowywany przy zmianie — nadpisania konfiguracji per host.
        builder.Configuration.AddJsonFile($"appsettings.{Environment.MachineName}.json", optional: true, reloadOnChange: true);

        return builder;
    }
}
