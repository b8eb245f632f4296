using BeasBusiness.Data;
using BeasBusiness.Models.Attachment;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.System.SapAttachments;
using BeasBusiness.Models.System.SapImages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.OData;
using ValdaVex.Cli;
using ValdaVex.Extensions;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Middlewares;

// Command-line mode: encrypt a secret for the settings file and exit with the mode's code.
if (args.FirstOrDefault() == EncryptionCli.ArgSwitch)
    return EncryptionCli.Run(args);

var builder = WebApplication.CreateBuilder(args);
builder.AddBeasLogging();
builder.AddBeasHosting();

var config = builder.Configuration;
builder.Services
    .AddBeasOptions(config)
    .AddBeasInfrastructure()
    .AddBeasCookieAuthentication(config, builder.Environment)
    .AddAuthServices()
    .AddEntityRepositories()
    .AddViewRepositories()
    .AddSystemServices()
    .AddAuditServices()
    .AddWebhookServices(config)
    .AddSapIntegration(config)
    .AddLegacyApiIntegration(config)
    .AddAnalyticsServices(config)
    .AddIframePreflightClient()
    .AddBeasOpenApi(builder.Environment)
    .AddBeasCors(config)
    .AddBeasRateLimiting(config);

// Folders the attachment and picture services read and write, when set.
builder.Services.Configure<AttachmentsOptions>(config.GetSection("AttachmentsOptions"));
builder.Services.Configure<QcAttachmentsOptions>(config.GetSection("QcAttachments"));
builder.Services.Configure<SapAttachmentsOptions>(config.GetSection("SapAttachments"));
builder.Services.Configure<SapImagesOptions>(config.GetSection("SapImages"));

builder.Services.AddAuthorization();
builder.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
builder.Services.AddScoped<IAuthorizationHandler, PermissionAuthorizationHandler>();

builder.Services
    .AddControllers(options =>
    {
        options.Filters.Add<ODataErrorResultFilter>();
        options.Filters.Add<FieldLengthValidationFilter>();
        options.Filters.Add(new RenrizaEnableQueryAttribute());
    })
    .ConfigureApiBehaviorOptions(options => options.InvalidModelStateResponseFactory = ModelStateErrorResult.Create)
    .AddDataAnnotationsLocalization()
    .AddOData(options => options
        .EnableQueryFeatures()
        .AddRouteComponents("api/renriza", ODataEdmModel.GetRenrizaEdmModel())
        // The global query filter reaches the views too, whose own top/skip parameters are not $top/$skip.
        .EnableNoDollarQueryOptions = false);

// After OData, the database and authentication, as the MCP server needs them.
builder.Services.AddBeasMcpServer(config);

var app = builder.Build();

app.LogStartupDiagnostics();
app.UseSecurityHeaders();
app.UseStatusCodePages(context => ApiStatusCodePages.WriteAsync(context.HttpContext));
// Analytics wraps the exception handling so it sees the status the error became.
app.UseMiddleware<AnalyticsMiddleware>();
app.UseMiddleware<ExceptionHandlingMiddleware>();
app.UseBeasRequestLocalization();
app.UseJsonBodyBuffering();
var spaFiles = app.UseSpaAndDocs();
app.UseRouting();
app.UseCors("WhiteListCORS");
app.UseBeasMcpApiKeyThrottle();
app.UseAuthentication();
app.UseMiddleware<CrossSiteRequestMiddleware>();
app.UseBeasRateLimiter(string.Equals(config["Database:Provider"], "HANA", StringComparison.OrdinalIgnoreCase));
app.UseMiddleware<AuthMiddleware>();
app.UseMiddleware<SchemaMigrationMiddleware>();
app.UseAuthorization();

// An entity set's $count route takes no part in link generation, so a create's Location names the new entity.
app.MapControllers().Add(endpoint =>
{
    if (endpoint is RouteEndpointBuilder route && route.RoutePattern.RawText?.EndsWith("/$count") == true)
        endpoint.Metadata.Add(new Microsoft.AspNetCore.Routing.SuppressLinkGenerationMetadata());
});
app.MapOpenApi();
app.MapBeasMcp();
app.MapFallbackToFile("index.html", spaFiles);

app.Run();
return 0;

public partial class Program;
