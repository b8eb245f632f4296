using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Provides self-healing renewal of BEAS sessions and their embedded SAP Service Layer
/// session IDs. When SAP returns 401 because its short-lived session expired, callers
/// can use this service to transparently re-login to SAP using the stored credentials
/// — the UI keeps working without forcing the user to log out.
/// </summary>
public interface ISessionRenewalService
{
	/// <summary>
	/// Returns the SAP session ID stored on the BEAS session. If the SAP session has
	/// expired (401 on a probe call), transparently logs in again with the stored
	/// password, updates the BEAS session, and returns the fresh SAP session ID.
	///
	/// Throws <see cref="InvalidOperationException"/> when renewal is impossible
	/// (no password stored, password expired in SBO_Common, or credentials rejected).
	/// </summary>
	Task<string> GetOrRenewSapSessionAsync(string sessionId, string companyDB);

	/// <summary>
	/// Forces a fresh SAP login even if the current SAP session looks valid.
	/// Used by the proxy retry path when SAP returns 401 on a real call.
	/// </summary>
	Task<string> ForceRenewSapSessionAsync(string sessionId, string companyDB);
}
