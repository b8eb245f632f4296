namespace BeasBusiness.Services.Implementations.System.Files;

using global::System.ComponentModel.DataAnnotations;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

/// <summary>
/// <see cref="IFileStoreRootsRepository"/> — resolves the pictures / attachments roots configured
/// in SAP Business One and the QC-copies root held in <c>@BEASWEB_SYS_SETUP</c>. In Development all
/// of them come from the <c>FileStorage:DevelopmentRootPath</c> override when it is set.
/// </summary>
public class FileStoreRootsService : IFileStoreRootsRepository
{
    /// <summary>appsettings key that redirects the file stores below one root in Development.</summary>
    internal const string DevelopmentRootKey = "FileStorage:DevelopmentRootPath";

    /// <summary><c>@BEASWEB_SYS_SETUP</c> variable holding the copies-of-QC-documents folder.</summary>
    internal const string QcCopiesVariable = "qsdoctree";

    /// <summary>Translation key of the error raised when no copies folder is set.</summary>
    internal const string QcCopiesFolderMissingKey = "QC_ORDERS.DOCUMENT_COPY_FOLDER_MISSING";

    private readonly IAuthRepository authRepository;
    private readonly ISystemSettingsRepository systemSettings;
    private readonly string? developmentRoot;

    public FileStoreRootsService(IAuthRepository authRepository,
                                 ISystemSettingsRepository systemSettings,
                                 IHostEnvironment environment,
                                 IConfiguration configuration)
    {
        this.authRepository = authRepository;
        this.systemSettings = systemSettings;

        var configured = configuration[DevelopmentRootKey];
        // The override applies only in Development and only when set to a non-blank value;
        // elsewhere every root comes from the tenant's own configuration.
        developmentRoot = environment.IsDevelopment() && !string.IsNullOrWhiteSpace(configured) ? configured : null;
    }

    public async Task<string> GetPicturesRootAsync()
    {
        // The Development override wins over the SAP Business One setting, so a local run never
        // touches the configured pictures share.
        var local = DevelopmentFolder("Pictures");
        if (local is not null) return local;
        return Required(await authRepository.GetBitmapPathAsync(),
            () => new ValidationException("No pictures folder is configured in SAP Business One (General Settings > Path > Pictures Folder)."));
    }

    public async Task<string> GetAttachmentsRootAsync()
    {
        var local = DevelopmentFolder("Attachments");
        if (local is not null) return local;
        return Required(await authRepository.GetAttachPathAsync(),
            () => new ValidationException("No attachments folder is configured in SAP Business One (General Settings > Path > Attachments Folder)."));
    }

    public async Task<string> GetQcCopiesRootAsync()
    {
        var local = DevelopmentFolder("QcCopies");
        if (local is not null) return local;
        // A missing row and a blank value both end up as null or empty here and raise the same
        // missing-folder error.
        var map = await systemSettings.GetMapAsync([QcCopiesVariable]);
        return Required(map.GetValueOrDefault(QcCopiesVariable), QcCopiesFolderMissing);
    }

    /// <summary>
    /// The error for an unset copies folder, carrying the <see cref="QcCopiesFolderMissingKey"/>
    /// translation key and a default message.
    /// </summary>
    internal static LocalizedValidationException QcCopiesFolderMissing() =>
        new(QcCopiesFolderMissingKey,
            "No folder is set for the copies of QC documents. Set 'Directory Copy Documents' in Configuration wizard → Quality control → Create.");

    /// <summary>The per-store folder under the Development override, or <c>null</c> when no override applies.</summary>
    private string? DevelopmentFolder(string store) =>
        developmentRoot is null ? null : Path.Combine(developmentRoot, store);

    /// <summary>
    /// Trims whitespace and trailing slashes so callers can combine the root with sub-paths; for
    /// example " D:\Pics\ " becomes "D:\Pics". A null, blank or slash-only path throws the supplied
    /// error instead.
    /// </summary>
    private static string Required(string? path, Func<ValidationException> missing)
    {
        var value = path?.Trim().TrimEnd('\\', '/');
        if (string.IsNullOrEmpty(value)) throw missing();
        return value;
    }
}
