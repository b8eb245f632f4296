using BeasBusiness.Models.CustomIcon;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Custom icons that users can upload, list and delete.
/// </summary>
public interface ICustomIconsRepository
{
	/// <summary>
	/// Returns an array, so an empty set is an empty array.
	/// </summary>
	Task<CustomIconDto[]> GetAllAsync();
	/// <summary>
	/// The returned DTO carries the stored name, which may differ from originalFileName.
	/// </summary>
	Task<CustomIconDto> UploadAsync(string originalFileName, Stream stream);
	/// <summary>
	/// Pass the stored file name, not the original upload name.
	/// </summary>
	Task DeleteAsync(string fileName);

	/// <summary>
	/// Returns the absolute path of <paramref name="fileName"/> if it exists inside the
	/// custom-icon directory, otherwise null. Path is sanitized to defend against
	/// directory-traversal (<c>../../etc/passwd</c>) and Windows device names.
	/// </summary>
	Task<string?> GetFilePathAsync(string fileName);
	/// <summary>
	/// Existence check by stored file name.
	/// </summary>
	Task<bool> ExistsAsync(string fileName);
}
