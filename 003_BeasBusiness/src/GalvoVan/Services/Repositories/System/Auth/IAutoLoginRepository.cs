/*
 * Declares a single async call that resolves an optional raw token into an AutoLoginResult.
 */
using BeasBusiness.Models.Auth;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.System.Auth;

public partial interface IAutoLoginRepository
{
	Task<AutoLoginResult> ResolveAsync(string? rawToken);
}
