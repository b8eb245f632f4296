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

// Command-line mode: encrypt a secret for the settings file and exit with the mode's code.
if (args.FirstOrDefault() == EncryptionCli.ArgSwitch)
    return EncryptionCli.Run(args);

var builder = WebApplication.CreateBuilder(args);
builder.AddBeasLogging();
builder.AddBeasHosting();

// Folders the attachment and picture services read and write, when set.
builder.Services.Configure<AttachmentsOptions>(builder.Configuration.GetSection("AttachmentsOptions"));
builder.Services.Configure<QcAttachmentsOptions>(builder.Configuration.GetSection("QcAttachments"));
builder.Services.Configure<SapAttachmentsOptions>(builder.Configuration.GetSection("SapAttachments"));
builder.Services.Configure<SapImagesOptions>(builder.Configuration.GetSection("SapImages"));

builder.Services.AddAuthorization();
builder.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
builder.Services.AddScoped<IAuthorizationHandler, PermissionAuthorizationHandler>();

builder.Services
    .AddControllers(options =>
    {
        options.Filters.Add<ODataErrorResultFilter>();
        options.Filters.Add(new RenrizaEnableQueryAttribute());
    })
    .AddOData(options => options.EnableQueryFeatures());

var app = builder.Build();

app.UseStatusCodePages(context => ApiStatusCodePages.WriteAsync(context.HttpContext));
app.UseRouting();
app.UseAuthorization();
app.MapControllers();

app.Run();
return 0;

public partial class Program;
