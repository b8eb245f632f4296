using ValdaVex.Mcp;
using ValdaVex.Infrastructure.Authentication;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Localization;
using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Session;
using BeasBusiness.Others.Auth;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace ValdaVex.Controllers.RENRIZA.Auth;

/// <summary>
/// Every sign-in path sets the tenant override from CompanyDB before any tenant-scoped read. Each
/// issues a cookie whose CompanyDB, UserCode, SapSessionId, SessionId, IsSuperuser and Perm: claims
/// the other endpoints read back.
/// </summary>
[Route("api/renriza/auth")]
[Tags("Authentication")]
public class AuthController : BaseODataController
{
    /// <summary>
    /// Error que token-login devuelve cuando el portal debe pedir password al
    /// usuario (el token más reciente está anulado). El portal reintenta con el
    /// password tecleado.
    /// </summary>
    private const string AutoLoginRequiresPasswordError = "AUTOLOGIN_REQUIRES_PASSWORD";

    private readonly IAuthRepository authService;
    private readonly IAutoLoginRepository autoLoginService;
    private readonly ISessionsRepository sessionsService;
    private readonly ISessionEncryptionService encryptionService;
    private readonly TenantProvider tenantProvider;
    private readonly IStringLocalizer<SharedMessages> localizer;
    private readonly SessionSettings sessionSettings;
    private readonly LegacyApiProcessManager legacyApiProcessManager;
    private readonly SchemaMigrator schemaMigrator;
    private readonly IPermissionResolutionService permissionResolver;
    private readonly IHostApplicationLifetime lifetime;
    private readonly McpOptions mcpOptions;
    private readonly IWorkOrdersRepository workOrders;
    private readonly SessionRevocationCheck sessionRevocation;
    private readonly ISapUsersRepository sapUsers;
    private readonly ILogger<AuthController> logger;

    public AuthController(
        IAuthRepository authService,
        IAutoLoginRepository autoLoginService,
        ISessionsRepository sessionsService,
        ISessionEncryptionService encryptionService,
        TenantProvider tenantProvider,
        IStringLocalizer<SharedMessages> localizer,
        IOptions<SessionSettings> sessionSettings,
        LegacyApiProcessManager legacyApiProcessManager,
        SchemaMigrator schemaMigrator,
        IPermissionResolutionService permissionResolver,
        IHostApplicationLifetime lifetime,
        IOptions<McpOptions> mcpOptions,
        IWorkOrdersRepository workOrders,
        SessionRevocationCheck sessionRevocation,
        ISapUsersRepository sapUsers,
        ILogger<AuthController> logger)
    {
        this.sapUsers = sapUsers;
        this.workOrders = workOrders;
        this.sessionRevocation = sessionRevocation;
        this.logger = logger;
        this.authService = authService;
        this.autoLoginService = autoLoginService;
        this.sessionsService = sessionsService;
        this.encryptionService = encryptionService;
        this.tenantProvider = tenantProvider;
        this.localizer = localizer;
        this.sessionSettings = sessionSettings.Value;
        this.legacyApiProcessManager = legacyApiProcessManager;
        this.schemaMigrator = schemaMigrator;
        this.permissionResolver = permissionResolver;
        this.lifetime = lifetime;
        this.mcpOptions = mcpOptions.Value;
    }

    /// <summary>
    /// Authenticates a user: with username + SBO password (login.aspx) or with the
    /// portal API key (portal.aspx). Creates an independent session per request.
    /// </summary>
    [HttpPost("login")]
    [NoAuthNeeded]
    [EnableRateLimiting("login")]
    [ProducesResponseType(typeof(LoginResponseDto), 200)]
    [ProducesResponseType(typeof(LoginResponseDto), 400)]
    [ProducesResponseType(typeof(LoginResponseDto), 401)]
    public async Task<ActionResult<LoginResponseDto>> Login([FromBody] LoginDto request)
    {
        // CompanyDB and UserName are required on both the API-key and password paths.
        if (request == null
            || string.IsNullOrEmpty(request.CompanyDB)
            || string.IsNullOrEmpty(request.UserName))
        {
            return BadRequest(new LoginResponseDto { Success = false, Error = localizer["CredentialsRequired"] });
        }

        // MCP clients get their own session lifetime.
        int? expirationDaysOverride = string.Equals(request.Purpose, "Mcp", StringComparison.OrdinalIgnoreCase)
            ? mcpOptions.SessionExpirationDays
            : null;

        // Path 1: Portal authentication by API key (validated against the stored server key).
        if (!string.IsNullOrEmpty(request.ApiKey))
        {
            // Must come before the setup lookup, because SolnoBexKey is read from this company
            // database.
            tenantProvider.SetTenantOverride(request.CompanyDB);

            var storedKey = await authService.GetBeasSetupValueAsync("SolnoBexKey");
            // FixedTimeEquals returns false when the UTF-8 lengths differ, and otherwise takes the
            // same time wherever the bytes differ. An empty or missing stored key rejects every
            // API key.
            if (string.IsNullOrEmpty(storedKey)
                || !CryptographicOperations.FixedTimeEquals(
                    Encoding.UTF8.GetBytes(request.ApiKey),
                    Encoding.UTF8.GetBytes(storedKey)))
            {
                return Unauthorized(new LoginResponseDto { Success = false, Error = localizer["AuthenticationFailed"] });
            }

            // There was no SBO login on this path, so the session gets an empty SAP session id and
            // no stored password. Only the key is checked, not the user name.
            return await CreateSession(request.CompanyDB, request.UserName, "", 480, "", expirationDaysOverride);
        }

        // Path 2: SBO authentication with username + password
        if (string.IsNullOrEmpty(request.Password))
        {
            return BadRequest(new LoginResponseDto { Success = false, Error = localizer["CredentialsRequired"] });
        }

        var loginResult = await authService.LoginSBO(request.CompanyDB, request.UserName, request.Password);

        if (!loginResult.Success)
        {
            // The SBO status code is passed through. The localized message is used only when SBO
            // gives no error text.
            return StatusCode(loginResult.StatusCode, new LoginResponseDto
            {
                Success = false,
                Error = loginResult.Error ?? localizer["AuthenticationFailed"]
            });
        }

        // The password reaches the session only through Encrypt.
        return await CreateSession(
            request.CompanyDB,
            request.UserName,
            loginResult.SessionId ?? "",
            loginResult.SessionTimeout > 0 ? loginResult.SessionTimeout : 30,
            encryptionService.Encrypt(request.Password),
            expirationDaysOverride);
    }

    /// <summary>
    /// Inicio de sesión mediante token automático persistente ("Recordarme"). Público: la
    /// autoridad es el propio token. <c>CompanyDB</c> se lee sin verificar: solo selecciona
    /// el tenant en el que se resuelve el token.
    /// </summary>
    [HttpPost("token-login")]
    [NoAuthNeeded]
    [EnableRateLimiting("login")]
    [ProducesResponseType(typeof(LoginResponseDto), 200)]
    [ProducesResponseType(typeof(LoginResponseDto), 400)]
    [ProducesResponseType(typeof(LoginResponseDto), 401)]
    public async Task<ActionResult<LoginResponseDto>> TokenLogin([FromBody] AutoLoginDto request)
    {
        if (request == null || string.IsNullOrWhiteSpace(request.Token))
        {
            return BadRequest(new LoginResponseDto { Success = false, Error = localizer["CredentialsRequired"] });
        }

        // The CompanyDB is read before any verification and only picks the tenant. ResolveAsync
        // does the real check. An unreadable CompanyDB gets the same 401 as an invalid token.
        var companyDB = AutoLoginTokenVerifier.ReadUnverifiedCompanyDB(request.Token);
        if (string.IsNullOrEmpty(companyDB))
        {
            return Unauthorized(new LoginResponseDto { Success = false, Error = localizer["AuthenticationFailed"] });
        }

        // Must precede ResolveAsync, because the token is looked up in this tenant's database.
        tenantProvider.SetTenantOverride(companyDB);

        var resolved = await autoLoginService.ResolveAsync(request.Token);

        // Invalid token → treated as a login failure.
        if (resolved.Status == AutoLoginStatus.Rejected)
        {
            return Unauthorized(new LoginResponseDto { Success = false, Error = localizer["AuthenticationFailed"] });
        }

        // Token anulado: el portal pide el password.
        // 200 + error sobre el wire (no 401): es un código de contrato para el portal.
        if (resolved.Status == AutoLoginStatus.CredentialUnavailable)
        {
            // Success is false but the status is 200. Clients must match Error against the
            // constant, not the HTTP status.
            return Ok(new LoginResponseDto
            {
                Success = false,
                Error = AutoLoginRequiresPasswordError,
                CompanyDB = resolved.CompanyDB,
                UserCode = resolved.UserCode
            });
        }

        // Token login passes no override, so it always gets the default expiration even when the
        // token came from an MCP session.
        return await CreateSession(resolved.CompanyDB, resolved.UserCode, resolved.SapSessionId,
            resolved.SessionTimeoutMinutes, resolved.EncryptedPassword);
    }

    /// <summary>
    /// Shared session bootstrap after Login and TokenLogin: pending migrations, legacy API,
    /// app-level session, permission claims, cookie sign-in and the response envelope.
    /// </summary>
    private async Task<ActionResult<LoginResponseDto>> CreateSession(
        string companyDB,
        string userName,
        string sapSessionId,
        int sessionTimeoutMinutes,
        string encryptedPassword = "",
        int? expirationDaysOverride = null)
    {
        // Example: an MCP login with McpOptions set to 90 days and SessionExpirationDays set to 7
        // gets 90-day session and cookie expiry.
        var expirationDays = expirationDaysOverride ?? sessionSettings.SessionExpirationDays;

        // Tenant-scoped checks must run inside this database's tenant context.
        tenantProvider.SetTenantOverride(companyDB);

        // A fresh tenant database has no schema version until its migrations run: the first
        // login migrates it (bounded to five minutes and to application shutdown) before
        // recording the session. Bases that already have a version skip this.
        var peekStatus = await schemaMigrator.GetStatusAsync(HttpContext.RequestAborted);
        // Only a null CurrentVersion migrates here. A base that has a version but still has
        // pending migrations is left to post-login, and the response reports its PendingCount.
        if (peekStatus.CurrentVersion == null)
        {
            // Linked to ApplicationStopping rather than RequestAborted, so a client that
            // disconnects does not cancel a migration halfway. Only shutdown or the five-minute
            // limit stops it.
            using var migrationCts = CancellationTokenSource
                .CreateLinkedTokenSource(lifetime.ApplicationStopping);
            migrationCts.CancelAfter(TimeSpan.FromMinutes(5));

            // First login on a fresh database: build the schema before anything reads it.
            await schemaMigrator.EnsureMigratedAsync(migrationCts.Token);
        }

        // Ensure the legacy API is up for this base as soon as a session is
        // established. Fire and forget — the login doesn't wait for detection.
        legacyApiProcessManager.EnsureDetectedAsync(companyDB);

        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var userAgent = HttpContext.Request.Headers.UserAgent.ToString();
        var expiresAt = DateTime.Now.AddDays(expirationDays);

        // 1. Get user info from SBO.
        var userInfo = await authService.GetUserInfoAsync(userName);

        // 2. Create independent session in DB (not tied to SBO session).
        var dbSession = await sessionsService.CreateAsync(
            userName,
            userInfo?.UserName ?? userName,
            sapSessionId,
            encryptedPassword,
            ipAddress,
            userAgent,
            expiresAt);

        // 2b. Enforce max concurrent sessions per user (oldest first).
        await sessionsService.EnforceMaxSessionsAsync(userName, sessionSettings.MaxSessionsPerUser);

        // 2c. Sembrar los valores por defecto del control de sesión del usuario.
        //     Tolerante a fallos: no puede tumbar un login que ya validó las credenciales.
        try
        {
            await workOrders.SeedSetupDefaultsAsync(userName, HttpContext.RequestAborted);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Seeding the work order setup defaults failed for {User} on {CompanyDB}", userName, companyDB);
        }

        // 3. Build auth cookie with claims.
        var claims = new List<Claim>
        {
            new("CompanyDB", companyDB),
            new("UserCode", userName),
            new("SapSessionId", sapSessionId),
            new("SessionId", dbSession.Code),
            new(ClaimTypes.NameIdentifier, companyDB + "/" + userName)
        };

        // Permission claims: superuser flag + permission level per menu code.
        var effective = await permissionResolver.ResolveEffectivePermissionsAsync(userName);
        // IsSuperuser is always written, as "false" too. Validate treats a missing IsSuperuser
        // claim as a cookie issued before permission claims existed, so every sign-in path must
        // add it.
        claims.Add(new("IsSuperuser", effective.IsSuperuser ? "true" : "false"));
        foreach (var (codeMenu, level) in effective.Levels)
        {
            // One claim per menu code. Example: menu code "X1" at level "2" becomes claim
            // "Perm:X1" = "2". GetMyPermissions strips the prefix back off.
            claims.Add(new("Perm:" + codeMenu, level));
        }

        var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);

        // A persistent cookie outlives browser restarts. Example: with 7 days, it expires 7 days
        // after sign-in, in UTC.
        var authProperties = new AuthenticationProperties
        {
            IsPersistent = true,
            ExpiresUtc = DateTime.UtcNow.AddDays(expirationDays)
        };

        await HttpContext.SignInAsync(
            CookieAuthenticationDefaults.AuthenticationScheme,
            new ClaimsPrincipal(claimsIdentity),
            authProperties);

        // 4. Fetch display settings (non-blocking — returns null on failure).
        var displayResult = await authService.GetDisplaySettingsAsync(userName);

        var dto = new LoginResponseDto
        {
            Success = true,
            SessionId = HttpContext.Items["BeasSession"] as string,
            UserCode = userName,
            UserName = userInfo?.UserName ?? userName,
            EmployeeId = userInfo?.EmployeeId,
            EmployeeName = userInfo?.EmployeeName,
            EmployeePicture = userInfo?.EmployeePicture,
            DisplaySettings = BeasBusiness.Services.Implementations.System.Auth.AuthService.MapDisplaySettings(displayResult)
        };

        // 5. Schema-status fields used by the post-login gate.
        // Re-read the catalog after a possible EnsureMigratedAsync.
        var schemaStatus = await schemaMigrator.GetStatusAsync(HttpContext.RequestAborted);
        dto.SchemaStatus = new SchemaStatusDto
        {
            CurrentVersion = schemaStatus.CurrentVersion,
            PendingCount   = schemaStatus.PendingCount
        };

        return Ok(dto);
    }

    /// <summary>
    /// Post-login housekeeping: runs pending schema migrations for the current tenant.
    /// </summary>
    [HttpPost("post-login")]
    [ProducesResponseType(200)]
    [ProducesResponseType(503)]
    public async Task<IActionResult> PostLogin()
    {
        // Cancelled by the request being aborted, unlike the login-time migration, and has no time
        // limit of its own.
        await schemaMigrator.EnsureMigratedAsync(HttpContext.RequestAborted);
        return Ok();
    }

    /// <summary>
    /// Cierra la sesión del usuario: invalida el token en la base de datos y
    /// elimina la cookie de autenticación.
    /// </summary>
    [HttpPost("logout")]
    [ProducesResponseType(typeof(LogoutResponseDto), 200)]
    public async Task<ActionResult<LogoutResponseDto>> Logout()
    {
        var sessionId = User.FindFirst("SessionId")?.Value;

        if (!string.IsNullOrEmpty(sessionId))
        {
            // API-key and OAuth sessions store an empty SAP session id, so they skip the SBO
            // logout.
            var sapSessionId = await sessionsService.GetSapSessionIdAsync(sessionId);

            if (!string.IsNullOrEmpty(sapSessionId))
            {
                await authService.LogoutSBO(sapSessionId);
            }

            // Revocation errors are swallowed so the cookie below is still removed.
            try
            {
                await sessionsService.RevokeAsync(sessionId, "Logout");
            }
            catch { /* ignore revocation failure */ }

            // The cookie check caches an active session for a while; the revoked one must not
            // pass it again.
            sessionRevocation.Forget(User.FindFirst("CompanyDB")?.Value ?? string.Empty, sessionId);
        }
        else if (User.FindFirst("SapSessionId")?.Value is { Length: > 0 } staleSapSessionId)
        {
            // Sesión sin SessionId en claims →
            // cerrar usando el claim SapSessionId directo.
            await authService.LogoutSBO(staleSapSessionId);
        }

        // Runs on every path, including when the cookie carries neither session claim.
        await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

        return Ok(new LogoutResponseDto { Message = localizer["LoggedOutSuccessfully"] });
    }

    /// <summary>
    /// Valida si la sesión actual sigue activa y devuelve el usuario
    /// autenticado. Útil para recuperar la sesión tras recargar la página
    /// sin tener que volver a hacer login con una cookie persistente.
    /// </summary>
    [HttpPost("validate")]
    [ProducesResponseType(typeof(ValidateResponseDto), 200)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<ValidateResponseDto>> Validate()
    {
        if (User.Identity?.IsAuthenticated ?? false)
        {
            var sessionId = User.FindFirst("SessionId")?.Value;

            if (!string.IsNullOrEmpty(sessionId))
            {
                var dbSession = await sessionsService.GetByKeyAsync(sessionId);

                // A session revoked or removed in the database ends here at the next validate,
                // even though the cookie has not expired.
                if (dbSession == null || !dbSession.IsActive)
                {
                    await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
                    return Unauthorized(new { statusCode = 401, message = localizer["UserNotAuthenticated"].Value });
                }

                // Sliding expiration: la actividad extiende el TTL de la sesión.
                await sessionsService.UpdateLastActivityAsync(sessionId);
            }

            var userCode = User.FindFirst("UserCode")?.Value ?? string.Empty;

            // Cookies issued before the permission claims existed: recompute the
            // permissions and re-issue the cookie so the session does not run
            // without permissions until the user logs out.
            if (!User.HasClaim(c => c.Type == "IsSuperuser"))
            {
                var companyDB = User.FindFirst("CompanyDB")?.Value ?? string.Empty;
                if (!string.IsNullOrEmpty(companyDB))
                {
                    // Without a CompanyDB claim, permissions are resolved in whatever tenant is
                    // already current.
                    tenantProvider.SetTenantOverride(companyDB);
                }

                var effectivePermissions = await permissionResolver.ResolveEffectivePermissionsAsync(userCode);

                // Old IsSuperuser and Perm: claims are dropped before new ones are added, so each
                // type appears once. Other claims are copied by type and value only.
                var migratedClaims = User.Claims
                    .Where(c => c.Type != "IsSuperuser" && !c.Type.StartsWith("Perm:", StringComparison.Ordinal))
                    .Select(c => new Claim(c.Type, c.Value))
                    .ToList();
                migratedClaims.Add(new Claim("IsSuperuser", effectivePermissions.IsSuperuser ? "true" : "false"));
                foreach (var (codeMenu, level) in effectivePermissions.Levels)
                {
                    migratedClaims.Add(new Claim("Perm:" + codeMenu, level));
                }

                var identity = new ClaimsIdentity(migratedClaims, CookieAuthenticationDefaults.AuthenticationScheme);
                // The re-issued cookie always uses the default expiration, counted from now, even
                // for a session that started with the MCP override.
                await HttpContext.SignInAsync(
                    CookieAuthenticationDefaults.AuthenticationScheme,
                    new ClaimsPrincipal(identity),
                    new AuthenticationProperties
                    {
                        IsPersistent = true,
                        ExpiresUtc = DateTime.UtcNow.AddDays(sessionSettings.SessionExpirationDays)
                    });
            }

            var userInfo = await authService.GetUserInfoAsync(userCode);
            var displayResult = await authService.GetDisplaySettingsAsync(userCode);

            return Ok(new ValidateResponseDto
            {
                CompanyDB = User.FindFirst("CompanyDB")?.Value ?? string.Empty,
                UserCode = userCode,
                UserName = userInfo?.UserName ?? userCode,
                EmployeeId = userInfo?.EmployeeId,
                EmployeeName = userInfo?.EmployeeName,
                EmployeePicture = userInfo?.EmployeePicture,
                DisplaySettings = BeasBusiness.Services.Implementations.System.Auth.AuthService.MapDisplaySettings(displayResult)
            });
        }

        return Unauthorized(new { statusCode = 401, message = localizer["UserNotAuthenticated"].Value });
    }

    // ─── External OAuth Login ──────────────────────────────────

    /// <summary>
    /// Returns which external OAuth provider is configured and its public client ID.
    /// Used by the frontend to decide whether to show OAuth buttons.
    /// </summary>
    [HttpGet("external/config")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(ExternalAuthConfigDto), 200)]
    public ActionResult<ExternalAuthConfigDto> GetExternalAuthConfig()
    {
        var config = authService.GetExternalAuthConfig();
        return Ok(config);
    }

    /// <summary>
    /// Authenticates a user via OAuth authorization code exchange.
    /// The frontend obtains the code via redirect flow, sends it here with the PKCE verifier,
    /// and the backend exchanges it for an access token + user info, then creates a session.
    /// </summary>
    [HttpPost("external/login")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(LoginResponseDto), 200)]
    [ProducesResponseType(typeof(LoginResponseDto), 400)]
    [ProducesResponseType(typeof(LoginResponseDto), 401)]
    public async Task<ActionResult<LoginResponseDto>> ExternalLogin([FromBody] ExternalLoginDto request)
    {
        if (request == null
            || string.IsNullOrEmpty(request.CompanyDB)
            || string.IsNullOrEmpty(request.Provider)
            || string.IsNullOrEmpty(request.AuthorizationCode)
            || string.IsNullOrEmpty(request.CodeVerifier)
            || string.IsNullOrEmpty(request.RedirectUri))
        {
            return BadRequest(new LoginResponseDto { Success = false, Error = localizer["ExternalLoginFieldsRequired"] });
        }

        // Must precede the mapping lookup, which reads this tenant's data.
        tenantProvider.SetTenantOverride(request.CompanyDB);

        // 1. Exchange authorization code for tokens
        var tokens = await authService.ExchangeCodeForTokensAsync(
            request.Provider, request.AuthorizationCode, request.CodeVerifier, request.RedirectUri);

        // 2. Get user info from the OAuth provider
        var userInfo = await authService.GetExternalUserInfoAsync(request.Provider, tokens.AccessToken);

        // 3. Look up email → SAP user mapping
        var mapping = await authService.GetUserMappingAsync(request.Provider, userInfo.Email);
        // The mapping holds the SAP user's number (OUSR.USERID); the session needs its USER_CODE.
        var sapUser = mapping == null ? null : await sapUsers.GetByUserIdAsync((short)mapping.SapUserCode);
        // Error carries the provider email after the EXTERNAL_NOT_LINKED: prefix.
        if (mapping == null || sapUser == null)
        {
            return Unauthorized(new LoginResponseDto
            {
                Success = false,
                Error = $"EXTERNAL_NOT_LINKED:{userInfo.Email}"
            });
        }

        // 4. Resolve SAP user and create session
        var sapUserCode = sapUser.UserCode;

        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var userAgentStr = HttpContext.Request.Headers.UserAgent.ToString();
        var expiresAt = DateTime.Now.AddDays(sessionSettings.SessionExpirationDays);

        var sapUserInfo = await authService.GetUserInfoAsync(sapUserCode);

        // This path does not go through CreateSession. It has no schema check, no max-session
        // enforcement, no setup seeding and no MCP override.
        var dbSession = await sessionsService.CreateAsync(
            sapUserCode,
            sapUserInfo?.UserName ?? sapUserCode,
            string.Empty, // No SAP session — external auth doesn't use SBO login
            string.Empty, // OAuth users don't have an SBO password to encrypt
            ipAddress,
            userAgentStr,
            expiresAt);

        // 5. Build auth cookie with claims
        var claims = new List<Claim>
        {
            new("CompanyDB", request.CompanyDB),
            new("UserCode", sapUserCode),
            new("SapSessionId", string.Empty),
            new("SessionId", dbSession.Code),
            new("ExternalProvider", request.Provider),
            new("ExternalEmail", userInfo.Email),
            new(ClaimTypes.NameIdentifier, request.CompanyDB + "/" + sapUserCode)
        };

        // Permission claims (superuser flag + level per menu code).
        var effectivePermissions = await permissionResolver.ResolveEffectivePermissionsAsync(sapUserCode);
        // Same rule as CreateSession: IsSuperuser must always be present, or Validate will rebuild
        // the cookie.
        claims.Add(new("IsSuperuser", effectivePermissions.IsSuperuser ? "true" : "false"));
        foreach (var (codeMenu, level) in effectivePermissions.Levels)
        {
            claims.Add(new("Perm:" + codeMenu, level));
        }

        var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);

        var authProperties = new AuthenticationProperties
        {
            IsPersistent = true,
            ExpiresUtc = DateTime.UtcNow.AddDays(sessionSettings.SessionExpirationDays)
        };

        await HttpContext.SignInAsync(
            CookieAuthenticationDefaults.AuthenticationScheme,
            new ClaimsPrincipal(claimsIdentity),
            authProperties);

        // 6. Update last login timestamp on the mapping
        await authService.UpdateLastLoginAsync(mapping.Code);

        // 7. Fetch display settings
        var displayResult = await authService.GetDisplaySettingsAsync(sapUserCode);

        return Ok(new LoginResponseDto
        {
            Success = true,
            SessionId = HttpContext.Items["BeasSession"] as string,
            UserCode = sapUserCode,
            UserName = sapUserInfo?.UserName ?? sapUserCode,
            EmployeeId = sapUserInfo?.EmployeeId,
            EmployeeName = sapUserInfo?.EmployeeName,
            EmployeePicture = sapUserInfo?.EmployeePicture,
            DisplaySettings = BeasBusiness.Services.Implementations.System.Auth.AuthService.MapDisplaySettings(displayResult)
        });
    }

    /// <summary>
    /// Returns the effective permission map for the authenticated user, read from
    /// claims (no DB hit). Shape matches the bootstrap "permissions" object:
    /// { isSuperuser, levels: { code_menu: bit } }.
    /// </summary>
    [HttpGet("me/permissions")]
    [ProducesResponseType(typeof(EffectivePermissionsDto), 200)]
    public ActionResult<EffectivePermissionsDto> GetMyPermissions()
    {
        // Only the exact value "true" counts. A missing claim means false.
        var isSuperuser = User.HasClaim("IsSuperuser", "true");
        // ToDictionary throws on a repeated menu code. Every sign-in path and Validate add each
        // code from Levels once.
        var levels = User.Claims
            .Where(c => c.Type.StartsWith("Perm:", StringComparison.Ordinal))
            .ToDictionary(c => c.Type.Substring("Perm:".Length), c => c.Value, StringComparer.Ordinal);

        return Ok(new EffectivePermissionsDto { IsSuperuser = isSuperuser, Levels = levels });
    }
}
