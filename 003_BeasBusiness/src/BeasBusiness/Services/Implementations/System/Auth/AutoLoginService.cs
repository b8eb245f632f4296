/*
 * Turns a raw auto-login token into a Service Layer session. It reads the signing key from the
 * BEAS setup, verifies the token against the current UTC time, consumes the token's nonce, then
 * decrypts the user's latest stored password and logs in with it. A missing key, an unreachable
 * database, an invalid token or a reused nonce produce a rejection. A missing or undecryptable
 * credential, or a Service Layer refusal, produce a credential-unavailable result that keeps
 * company and user. Because the nonce is consumed before the credential steps, a token that ends
 * in a manual sign-in cannot be replayed.
 */
using BeasBusiness.Models.Auth;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.Logging;
using System.Data.Common;
using System.Text.Json.Serialization;

namespace BeasBusiness.Services.Implementations.System.Auth;

/// <summary>
/// Resolves an auto-login token into a SAP B1 Service Layer session.
/// </summary>
public class AutoLoginService : IAutoLoginRepository
{
    /// <summary>
    /// Name of the BEAS setup value that holds the auto-login signing key.
    /// </summary>
    private const string SigningKeySetupName = "BeasWebServerKey";

    /// <summary>
    /// Session timeout in minutes used when Service Layer reports none.
    /// </summary>
    private const int DefaultSapSessionTimeoutMinutes = 30;

    private readonly IAuthRepository authRepository;
    private readonly ISessionsRepository sessionsRepository;
    private readonly ISessionEncryptionService encryptionService;
    private readonly IAutoLoginNonceCache nonceCache;
    private readonly ILogger<AutoLoginService> logger;

    public AutoLoginService(
        IAuthRepository authRepository,
        ISessionsRepository sessionsRepository,
        ISessionEncryptionService encryptionService,
        IAutoLoginNonceCache nonceCache,
        ILogger<AutoLoginService> logger)
    {
        this.authRepository = authRepository;
        this.sessionsRepository = sessionsRepository;
        this.encryptionService = encryptionService;
        this.nonceCache = nonceCache;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<AutoLoginResult> ResolveAsync(string rawToken)
    {
        // The signing key lives in the company database named by the token, so that database must be
        // reachable before the signature can be checked.
        string? signingKey;
        // Only exceptions with a DbException somewhere in their chain become a rejection; any
        // other failure propagates to the caller.
        try
        {
            signingKey = await authRepository.GetBeasSetupValueAsync(SigningKeySetupName);
        }
        catch (Exception exception) when (IsDatabaseFailure(exception))
        {
            logger.LogWarning(exception, "Auto-login could not reach the company database named by the token.");
            return Reject("Company database is not reachable.");
        }

        // A null or empty key counts as not configured, so the token is never verified against it.
        if (string.IsNullOrEmpty(signingKey))
        {
            return Reject("No auto-login signing key is configured for this company.");
        }

        // The verifier's failure reason is used as given; a null token is handled the same as an
        // invalid result.
        var verification = AutoLoginTokenVerifier.Verify(rawToken, signingKey, DateTimeOffset.UtcNow);
        var token = verification.Token;
        if (!verification.IsValid || token is null)
        {
            return Reject(verification.FailureReason!);
        }

        var expiresAt = DateTimeOffset.FromUnixTimeSeconds(token.ExpiresAtUnixSeconds);
        // A false result means this company and nonce pair was already consumed.
        if (!nonceCache.TryConsume(token.CompanyDB, token.Nonce, expiresAt))
        {
            return Reject("Token has already been used.");
        }

        // The stored credential is looked up by user code alone, not by company.
        var encryptedPassword = await sessionsRepository.GetLatestEncryptedPasswordByUserCodeAsync(token.UserCode);
        if (string.IsNullOrEmpty(encryptedPassword))
        {
            return RequirePassword(token, "No stored credential for this user.");
        }

        string password;
        try
        {
            password = encryptionService.Decrypt(encryptedPassword);
        }
        catch (global::System.Security.Cryptography.CryptographicException exception)
        {
            logger.LogWarning(exception, "Auto-login could not decrypt the stored credential for {UserCode}.", token.UserCode);
            return RequirePassword(token, "Stored credential could not be decrypted.");
        }

        var slResult = await authRepository.LoginSBOAsUserAsync(token.CompanyDB, token.UserCode, password);
        if (!slResult.Success || string.IsNullOrEmpty(slResult.SessionId))
        {
            return RequirePassword(token, slResult.Error ?? "Service Layer rejected the stored credential.");
        }

        // A reported timeout of zero or less falls back to 30 minutes. The password is returned
        // still encrypted, never as plain text.
        return AutoLoginResult.Succeeded(
            token.CompanyDB,
            token.UserCode,
            slResult.SessionId,
            slResult.SessionTimeout > 0 ? slResult.SessionTimeout : DefaultSapSessionTimeoutMinutes,
            encryptedPassword);
    }

    /// <summary>
    /// True when the failure is a database problem rather than a bad token: a <see cref="DbException"/>
    /// anywhere in the exception chain.
    /// </summary>
    private static bool IsDatabaseFailure(Exception exception)
    {
        // The loop follows InnerException until it is null, so a wrapper around a DbException also
        // counts as a database failure.
        for (var current = exception; current is not null; current = current.InnerException!)
        {
            if (current is DbException)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Logged as a warning, and no company or user is attached.
    /// </summary>
    private AutoLoginResult Reject(string failureReason)
    {
        logger.LogWarning("Auto-login token rejected: {FailureReason}", failureReason);
        return AutoLoginResult.Rejected(failureReason);
    }

    /// <summary>
    /// Logged at information level, and carries company and user so the caller can ask for a manual
    /// sign-in.
    /// </summary>
    private AutoLoginResult RequirePassword(AutoLoginToken token, string failureReason)
    {
        logger.LogInformation(
            "Auto-login for {UserCode} needs a manual sign-in: {FailureReason}",
            token.UserCode, failureReason);
        return AutoLoginResult.CredentialUnavailable(token.CompanyDB, token.UserCode, failureReason);
    }
}
