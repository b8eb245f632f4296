using GalvoVan.Models.Auth;
using System.Threading.Tasks;

namespace GalvoVan.Services.Repositories.System.Auth;

/// <summary>
/// Resolves an auto-login token to a result.
/// </summary>
public interface IAutoLoginRepository
{
	/// <summary>
	/// The token may be null; the outcome is reported through AutoLoginResult.
	/// </summary>
	Task<AutoLoginResult> ResolveAsync(string? rawToken);
}
