using BeasBusiness.Models.CustomIcon;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Read-only icon set; unlike custom icons it has no upload or delete.
/// </summary>
public interface IBeasIconsRepository
{
	/// <summary>
	/// Returns an array, so an empty set is an empty array.
	/// </summary>
	Task<CustomIconDto[]> GetAllAsync();

	/// <summary>
	/// Path is sanitized — same rule as custom icons so a sneaky
	/// <c>fileName = "../../etc/passwd"</c> cannot escape the icon directory.
	/// </summary>
	Task<string?> GetFilePathAsync(string fileName);
}
