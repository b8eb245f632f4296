using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.System.Auth;

/// <summary>
/// Service implementation for authentication operations.
/// Handles SLD company listing and SAP B1 Service Layer login.
/// </summary>
public class AuthService : IAuthRepository
{
    private readonly SapDbContext sapContext;
    private readonly BeasDbContext beasContext;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly AuthSettings authSettings;
    private readonly BeasDbOptions beasDbOptions;
    private readonly ILogger<AuthService> logger;
    private readonly TenantProvider tenantProvider;
    private readonly ISldClient sldClient;

    public AuthService(
        SapDbContext sapContext,
        BeasDbContext beasContext,
        IHttpClientFactory httpClientFactory,
        IOptions<AuthSettings> authSettings,
        IOptions<BeasDbOptions> beasDbOptions,
        ILogger<AuthService> logger,
        TenantProvider tenantProvider,
        ISldClient sldClient)
    {
        this.sapContext = sapContext;
        this.beasContext = beasContext;
        this.httpClientFactory = httpClientFactory;
        this.authSettings = authSettings.Value;
        this.beasDbOptions = beasDbOptions.Value;
        this.logger = logger;
        this.tenantProvider = tenantProvider;
        this.sldClient = sldClient;
    }

    /// <summary>
    /// Get list of companies from SAP SLD. Delegates to the configured integration path.
    /// </summary>
    public Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default) =>
        sldClient.GetCompaniesAsync(cancellationToken);

    /// <summary>
    /// Get companies list filtered by Windows account credentials.
    /// For Windows accounts, validates credentials with SAP SLD using OpenUserCompanies.
    /// For SAP users, returns all companies (same as GetCompaniesAsync).
    /// </summary>
    public async Task<CompanyListResult> GetUserCompaniesAsync(string userName, string? password, CancellationToken cancellationToken = default)
    {
        if (!IsWindowsAccount(userName))
        {
            return await sldClient.GetCompaniesAsync(cancellationToken);
        }

        // Windows names are trimmed before validation against the SLD. The password may be null
        // and is passed through unchanged.
        return await sldClient.GetUserCompaniesAsync(userName.Trim(), password, cancellationToken);
    }

    /// <summary>
    /// Get SAP SSO login approach. Delegates to the configured integration path.
    /// </summary>
    public Task<LoginApproachDto> GetLoginApproachAsync(CancellationToken cancellationToken = default) =>
        sldClient.GetLoginApproachAsync(cancellationToken);

    /// <summary>
    /// True when the login name is a Windows account ("DOMAIN\username"). Anything else is a
    /// SAP-issued user name.
    /// </summary>
    internal static bool IsWindowsAccount(string? userName)
    {
        // DOMAIN\username: one backslash, two non-empty single-token parts (no whitespace)
        var parts = (userName ?? string.Empty).Trim().Split('\\');
        // For example, "CORP\jdoe" is a Windows account, while "jdoe", "A\B\C", "\jdoe" and
        // "CORP\j doe" are not. Only outer spaces are trimmed before the check.
        return parts.Length == 2
            && parts.All(part => part.Length > 0 && !part.Any(char.IsWhiteSpace));
    }

    // Longest the TCP probe waits for an unreachable database host
    private const int TcpProbeTimeoutMs = 5000;

    /// <summary>
    /// Run the 3-step DB connection diagnosis and return the outcome as data instead of an error.
    /// Every failure step is tolerable here, because reporting a dead database is the whole point.
    /// Only cancellation propagates.
    /// </summary>
    public async Task<DbConnectionDiagnostics> DiagnoseConnectionAsync(CancellationToken cancellationToken = default)
    {
        var (host, port) = ParseServer();
        var diagnostics = new DbConnectionDiagnostics
        {
            Provider = beasDbOptions.Provider,
            Server = host,
            Port = port
        };

        if (string.IsNullOrWhiteSpace(beasDbOptions.Provider) || string.IsNullOrWhiteSpace(host))
        {
            diagnostics.Reason = "DB_NOT_CONFIGURED";
            diagnostics.TechnicalMessage = "The Database section of appsettings.json has no Provider or Server value.";
            return diagnostics;
        }

        // A name only resolves here; an IP literal cannot fail the lookup.
        if (!global::System.Net.IPAddress.TryParse(host, out _))
        {
            try
            {
                await global::System.Net.Dns.GetHostAddressesAsync(host, cancellationToken);
                diagnostics.HostResolved = true;
            }
            catch (SocketException ex)
            {
                diagnostics.HostResolved = false;
                diagnostics.Reason = "DB_HOST_NOT_FOUND";
                diagnostics.TechnicalMessage = ex.Message;
                return diagnostics;
            }
        }

        var probePort = ProbePort(port);
        if (probePort is not null)
        {
            try
            {
                using var probe = new global::System.Net.Sockets.TcpClient();
                // The 5000 ms limit is linked to the caller's token. Either one stops the connect
                // attempt.
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(TcpProbeTimeoutMs);
                await probe.ConnectAsync(host, probePort.Value, timeout.Token);
                diagnostics.PortReachable = true;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                diagnostics.PortReachable = false;
                diagnostics.Reason = "DB_CONNECTION_TIMEOUT";
                // 5000 / 1000 gives "within 5 seconds"; the integer division drops any sub-second
                // remainder.
                diagnostics.TechnicalMessage = $"No answer from {host}:{probePort} within {TcpProbeTimeoutMs / 1000} seconds.";
                return diagnostics;
            }
            catch (SocketException ex)
            {
                diagnostics.PortReachable = false;
                // ConnectAsync can still fail name resolution, e.g. when the host was an
                // IP-looking string or the DNS answer changed. That case keeps the host-not-found
                // reason.
                diagnostics.Reason = ex.SocketErrorCode == SocketError.HostNotFound
                    ? "DB_HOST_NOT_FOUND"
                    : "DB_SERVER_UNREACHABLE";
                diagnostics.TechnicalMessage = ex.Message;
                return diagnostics;
            }
        }

        try
        {
            // This third step proves the credentials and database, not just the port. The
            // connection is closed again right away, so the diagnosis leaves no session open.
            await sapContext.Database.OpenConnectionAsync(cancellationToken);
            diagnostics.ConnectionOpened = true;
            await sapContext.Database.CloseConnectionAsync();
        }
        catch (Exception ex) when (IsDatabaseFailure(ex))
        {
            var failure = ClassifyConnectionFailure(ex);
            diagnostics.ConnectionOpened = false;
            diagnostics.Reason = failure.Reason;
            diagnostics.TechnicalMessage = failure.TechnicalMessage;
            return diagnostics;
        }

        // Success is set only after all three steps pass. Every early return leaves it false, with
        // Reason filled in.
        diagnostics.Success = true;
        return diagnostics;
    }

    /// <summary>
    /// Login to SAP B1 Service Layer
    /// </summary>
    public async Task<ServiceLayerLoginResult> LoginSBO(string companyDB, string userName, string password, bool resolveUserCode = false)
    {
        var client = httpClientFactory.CreateClient("SapSL");

        try
        {
            // Language is added when the user carries one, so Service Layer messages come back in that language.
            var loginRequest = new SapSLBodyRequest
            {
                CompanyDB = companyDB,
                UserName = userName,
                Password = password,
                Language = await GetServiceLayerLanguageAsync(companyDB, userName)
            };

            // Send login request
            var response = await client.PostAsJsonAsync("Login", loginRequest, new JsonSerializerOptions
            {
                PropertyNamingPolicy = null // SAP SL uses PascalCase
            });
            // The body is read before the status check, because both the success parse and the
            // error mapping need it.
            var content = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Parse session data
                var result = JsonSerializer.Deserialize<SapSLResponse>(content, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                return new ServiceLayerLoginResult
                {
                    Success = true,
                    SessionId = result?.SessionId,
                    SessionTimeout = result?.SessionTimeout ?? 30,
                    StatusCode = (int)response.StatusCode,
                    UserCode = resolveUserCode ? await GetSessionUserCodeAsync(result?.SessionId, userName) : null
                };
            }

            // SAP known login errors arrive as extended JSON envelopes:
            // { "error": { "code": -304, "message": { "value": "...", "lang": "en-us" } } }
            var sapError = ParseError(content);

            // Map SAP errors to friendlier messages
            var mappedError = MapLoginError(content);

            // SAP answers wrong credentials the same way whether or not the account is locked.
            // When the B1 user carries a "Y" lock flag, the message can say so.
            if (mappedError == "SAP_INVALID_CREDENTIALS" && await IsSapUserLockedAsync(companyDB, userName))
            {
                mappedError = "SAP_USER_LOCKED";
            }

            logger.LogWarning(
                "Service Layer login rejected for user {UserName} on {CompanyDB}: HTTP {StatusCode}, SAP code {SapCode}, \"{SapMessage}\" (shown as {Error})",
                userName, companyDB, (int)response.StatusCode, sapError.Code, sapError.Message, mappedError);

            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = mappedError,
                StatusCode = (int)response.StatusCode,
                SapErrorCode = sapError.Code,
                SapErrorMessage = string.IsNullOrEmpty(sapError.Message) ? null : sapError.Message,
            };
        }
        catch (HttpRequestException ex)
        {
            logger.LogWarning(
                "Service Layer login for user {UserName} on {CompanyDB} could not reach the Service Layer: {Message}",
                userName, companyDB, ex.Message);

            // 503 and 408 are synthetic statuses for transport failure and timeout.
            // LoginSBOAsUserAsync relies on them to skip its retry.
            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = "SAP_SERVICE_UNAVAILABLE",
                StatusCode = 503
            };
        }
        catch (TaskCanceledException)
        {
            logger.LogWarning("Service Layer login for user {UserName} on {CompanyDB} timed out", userName, companyDB);

            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = "SAP_SERVICE_TIMEOUT",
                StatusCode = 408
            };
        }
    }

    /// <summary>
    /// True when the B1 user carries a "Y" lock flag on the selected company. Unreadable -> false.
    /// </summary>
    private async Task<bool> IsSapUserLockedAsync(string companyDB, string loginName)
    {
        // Match the login name against UserCode first, then against DomainUser
        var normalized = loginName.Trim().ToUpperInvariant();
        try
        {
            // The tenant override is set first so that beasContext reads the users of the company
            // being logged into.
            tenantProvider.SetTenantOverride(companyDB);
            var locked = await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.UserCode != null && u.UserCode.ToUpper() == normalized)
                .Select(u => u.Locked)
                .FirstOrDefaultAsync();

            // The DomainUser match is tried only when no UserCode row matched, or when the
            // matching row has a null Locked flag.
            locked ??= await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.DomainUser != null && u.DomainUser.ToUpper() == normalized)
                .Select(u => u.Locked)
                .FirstOrDefaultAsync();

            // Only the exact, case-sensitive value "Y" counts as locked here.
            return locked == "Y";
        }
        catch (Exception ex)
        {
            // Purely additive UX: a lookup failure must not change the login error handling
            logger.LogWarning(ex, "Lock state of {LoginName} on {CompanyDB} could not be read", loginName, companyDB);
            // Any failure reads as "not locked", so the caller keeps the original
            // SAP_INVALID_CREDENTIALS.
            return false;
        }
    }

    /// <summary>
    /// The B1 user's SAP language (OUSR.Language) when the Service Layer accepts it.
    /// Null for any other value or when the lookup fails.
    /// </summary>
    private async Task<int?> GetServiceLayerLanguageAsync(string companyDB, string loginName)
    {
        var normalized = loginName.Trim().ToUpperInvariant();
        try
        {
            tenantProvider.SetTenantOverride(companyDB);
            var language = await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => (u.UserCode != null && u.UserCode.ToUpper() == normalized)
                    || (u.DomainUser != null && u.DomainUser.ToUpper() == normalized))
                .Select(u => u.Language)
                .FirstOrDefaultAsync();

            // Codes the Service Layer does not accept become null, so the login request carries no
            // Language and the session opens in the default language.
            return SapLanguages.IsServiceLayerLanguage(language) ? language : null;
        }
        catch (Exception ex)
        {
            // Purely additive: a lookup failure only loses the language on the SL session
            logger.LogWarning(ex, "SAP language of {LoginName} on {CompanyDB} could not be read; the Service Layer session opens in its default language", loginName, companyDB);
            return null;
        }
    }

    /// <summary>
    /// SAP B1 UserCode for the opened session (UsersService_GetCurrentUser).
    /// Best-effort: null on any failure, the login itself already succeeded.
    /// </summary>
    private async Task<string?> GetSessionUserCodeAsync(string? sapSessionId, string loginName)
    {
        if (string.IsNullOrEmpty(sapSessionId))
        {
            logger.LogWarning("Service Layer login for {LoginName} returned no session; the B1 user cannot be resolved", loginName);

            return null;
        }

        try
        {
            var client = httpClientFactory.CreateClient("SapSL");
            using var request = new HttpRequestMessage(HttpMethod.Post, "UsersService_GetCurrentUser");
            // The session is addressed through its cookie. No credentials are sent a second time.
            request.Headers.Add("Cookie", SapServiceLayerClient.SessionCookie(sapSessionId));

            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UsersService_GetCurrentUser failed with {StatusCode} for {LoginName}", (int)response.StatusCode, loginName);

                return null;
            }

            using var user = JsonDocument.Parse(await response.Content.ReadAsStringAsync());

            // A response without a UserCode property yields null, the same as any failure.
            return user.RootElement.TryGetProperty("UserCode", out var userCode) ? userCode.GetString() : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            logger.LogWarning(ex, "UsersService_GetCurrentUser failed for {LoginName}", loginName);

            return null;
        }
    }

    /// <summary>
    /// Reopen the SAP session as the supplied user's B1 account.
    /// Users with a DomainUser log in under it; users without one log in as their own
    /// name. When a mapped login is rejected, the UserCode login is tried as well.
    /// </summary>
    public async Task<ServiceLayerLoginResult> LoginSBOAsUserAsync(string companyDB, string userCode, string password)
    {
        // The lookup ignores case and surrounding spaces. The fallback logins still send userCode
        // exactly as supplied.
        var normalized = userCode.Trim().ToUpperInvariant();
        var domainUser = await beasContext.SapUsers
            .AsNoTracking()
            .Where(u => u.UserCode != null && u.UserCode.ToUpper() == normalized)
            .Select(u => u.DomainUser)
            .FirstOrDefaultAsync();

        if (string.IsNullOrWhiteSpace(domainUser))
        {
            // Users with no DomainUser mapping log in once, under the code as given.
            return await LoginSBO(companyDB, userCode, password);
        }

        var mapped = await LoginSBO(companyDB, domainUser, password);
        // A 5xx or 408 result means the Service Layer itself failed or timed out, so a second
        // login would hit the same problem. Only a rejection of the DomainUser login retries with
        // the UserCode.
        if (mapped.Success || (mapped.StatusCode is >= 500 or 408))
        {
            return mapped;
        }

        return await LoginSBO(companyDB, userCode, password);
    }

    /// <summary>
    /// Logout from SAP B1 Service Layer
    /// </summary>
    public async Task<bool> LogoutSBO(string sessionId)
    {
        // Bearer-token sessions have nothing on the SL side to close
        if (sessionId.StartsWith("b1iam-bearer:", StringComparison.Ordinal))
        {
            return true;
        }

        var client = httpClientFactory.CreateClient("SapSL");

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "Logout");
            request.Headers.Add("Cookie", SapServiceLayerClient.SessionCookie(sessionId));

            // A non-success status returns false. Transport failures are logged and also return
            // false, so logout never throws.
            var response = await client.SendAsync(request);

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SAP Service Layer logout failed");

            return false;
        }
    }

    /// <summary>
    /// Get user info from SAP for displaying name and picture.
    /// Queries OUSR and OHEM directly for user details.
    /// </summary>
    public async Task<UserInfoResult?> GetUserInfoAsync(string userCode)
    {
        try
        {
            var connection = beasContext.Database.GetDbConnection();
            if (connection.State != global::System.Data.ConnectionState.Open)
                await connection.OpenAsync();

            using var command = connection.CreateCommand();

            // Query user info from OUSR, OHEM (user-employee link), and OADP (bitmap path)
            // Note: Users without employee records will have NULL employee fields
            if (tenantProvider.GetProvider() == "MSSQL")
            {
                // MSSQL syntax with bracket identifiers
                command.CommandText = @"
                        SELECT
                            u.[USER_CODE] as UserCode,
                            u.[U_NAME] as UserName,
                            e.[empID] as EmployeeId,
                            COALESCE(RTRIM(e.[firstName]) + ' ' + RTRIM(e.[lastName]), e.[firstName], e.[lastName]) as EmployeeName,
                            e.[picture] as EmployeePicture,
                            p.[BitmapPath] as BitmapPath,
                            u.[Locked] as Locked
                        FROM [OUSR] u
                        LEFT JOIN [OHEM] e ON e.[userId] = u.[USERID]
                        CROSS JOIN [OADP] p
                        WHERE u.[USER_CODE] = @userCode";

                var userCodeParam = command.CreateParameter();
                userCodeParam.ParameterName = "@userCode";
                userCodeParam.Value = userCode;
                command.Parameters.Add(userCodeParam);
            }
            else
            {
                // HANA syntax with double-quote identifiers
                command.CommandText = @"
                        SELECT
                            u.""USER_CODE"" as ""UserCode"",
                            u.""U_NAME"" as ""UserName"",
                            e.""empID"" as ""EmployeeId"",
                            COALESCE(TRIM(e.""firstName"") || ' ' || TRIM(e.""lastName""), e.""firstName"", e.""lastName"") as ""EmployeeName"",
                            e.""picture"" as ""EmployeePicture"",
                            p.""BitmapPath"" as ""BitmapPath"",
                            u.""Locked"" as ""Locked""
                        FROM ""OUSR"" u
                        LEFT JOIN ""OHEM"" e ON e.""userId"" = u.""USERID""
                        CROSS JOIN ""OADP"" p
                        WHERE u.""USER_CODE"" = :userCode";

                var result = command.CreateParameter();
                result.ParameterName = "userCode";
                result.Value = userCode;
                command.Parameters.Add(result);
            }

            using var reader = await command.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // An empty picture value is stored as null, so the UI can test for a single "no
                // picture" case.
                var picture = reader["EmployeePicture"]?.ToString();
                var info = new UserInfoResult
                {
                    UserCode = reader["UserCode"]?.ToString() ?? string.Empty,
                    UserName = reader["UserName"]?.ToString() ?? string.Empty,
                    EmployeeId = reader["EmployeeId"] != DBNull.Value ? Convert.ToInt32(reader["EmployeeId"]) : null,
                    EmployeeName = reader["EmployeeName"]?.ToString(),
                    EmployeePicture = string.IsNullOrEmpty(picture) ? null : picture,
                    IsLocked = string.Equals(reader["Locked"]?.ToString()?.Trim(), "Y", StringComparison.OrdinalIgnoreCase)
                };

                logger.LogDebug("GetUserInfo: UserCode={UserCode}, UserName={UserName}, EmployeeId={EmployeeId}",
                    info.UserCode, info.UserName, info.EmployeeId);

                return info;
            }

            // Both an unknown user code and any query failure return null. Callers cannot tell the
            // two apart.
            logger.LogWarning("GetUserInfo: No user found for userCode {UserCode}", userCode);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetUserInfo failed for userCode {UserCode}", userCode);
            return null;
        }
    }

    /// <summary>
    /// Map a SAP B1 language code to the UI's language tag.
    /// </summary>
    internal static string MapSapLanguageToIso(int sapCode) => SapLanguages.ToWebLanguage(sapCode);

    /// <summary>
    /// Map SAP B1 DateFormat code to date format string.
    /// </summary>
    internal static string MapSapDateFormat(int sapCode)
    {
        // Unknown or new format codes fall back to "DD/MM/YYYY", e.g. 9 gives "DD/MM/YYYY".
        return SapDateFormatMap.TryGetValue(sapCode, out var format) ? format : "DD/MM/YYYY";
    }

    /// <summary>
    /// Map repository result DisplaySettingsResult to the API-facing DisplaySettingsDto.
    /// </summary>
    public static DisplaySettingsDto? MapDisplaySettings(DisplaySettingsResult? result)
    {
        // A null result passes through as null, so a failed settings lookup reaches the API as
        // null rather than as defaults.
        if (result == null) return null;

        return new DisplaySettingsDto
        {
            DateFormat = result.DateFormat,
            DateFormatString = MapSapDateFormat(result.DateFormat),
            TimeTemplate = result.TimeTemplate,
            AmountDecimals = result.AmountDecimals,
            PriceDecimals = result.PriceDecimals,
            RateDecimals = result.RateDecimals,
            PercentDecimals = result.PercentDecimals,
            QuantityDecimals = result.QuantityDecimals,
            MeasureDecimals = result.MeasureDecimals,
            QueryDecimals = result.QueryDecimals,
            TimeDecimals = result.TimeDecimals,
            DateSeparator = result.DateSeparator,
            DecimalSeparator = result.DecimalSeparator,
            ThousandsSeparator = result.ThousandsSeparator,
            CurrencyOnRight = result.CurrencyOnRight,
            SystemCurrency = result.SystemCurrency,
            LocalCurrency = result.LocalCurrency,
            DefaultCurrency = result.DefaultCurrency,
            UserLanguage = MapSapLanguageToIso(result.UserLanguageCode),
            ManageItemCostPerWarehouse = result.ManageItemCostPerWarehouse,
        };
    }

    /// <summary>
    /// Get display settings from SAP OADM (company defaults) and OUSR (user-specific language).
    /// </summary>
    public async Task<DisplaySettingsResult?> GetDisplaySettingsAsync(string userCode)
    {
        try
        {
            var connection = beasContext.Database.GetDbConnection();
            if (connection.State != global::System.Data.ConnectionState.Open)
                await connection.OpenAsync();

            using var command = connection.CreateCommand();

            if (tenantProvider.GetProvider() == "MSSQL")
            {
                command.CommandText = @"
                        SELECT
                            a.[DateFormat],
                            a.[TimeFormat],
                            a.[SumDec],
                            a.[PriceDec],
                            a.[RateDec],
                            a.[PercentDec],
                            a.[QtyDec],
                            a.[MeasureDec],
                            a.[QueryDec],
                            a.[DateSep],
                            a.[DecSep],
                            a.[ThousSep],
                            a.[CurOnRight],
                            a.[SysCurrncy],
                            a.[MainCurncy],
                            a.[PriceSys],
                            u.[Language]
                        FROM [OADM] a
                        CROSS JOIN [OUSR] u
                        WHERE u.[USER_CODE] = @userCode";

                var param = command.CreateParameter();
                param.ParameterName = "@userCode";
                param.Value = userCode;
                command.Parameters.Add(param);
            }
            else
            {
                command.CommandText = @"
                        SELECT
                            a.""DateFormat"",
                            a.""TimeFormat"",
                            a.""SumDec"",
                            a.""PriceDec"",
                            a.""RateDec"",
                            a.""PercentDec"",
                            a.""QtyDec"",
                            a.""MeasureDec"",
                            a.""QueryDec"",
                            a.""DateSep"",
                            a.""DecSep"",
                            a.""ThousSep"",
                            a.""CurOnRight"",
                            a.""SysCurrncy"",
                            a.""MainCurncy"",
                            a.""PriceSys"",
                            u.""Language""
                        FROM ""OADM"" a
                        CROSS JOIN ""OUSR"" u
                        WHERE u.""USER_CODE"" = :userCode";

                var param = command.CreateParameter();
                param.ParameterName = "userCode";
                param.Value = userCode;
                command.Parameters.Add(param);
            }

            DisplaySettingsResult? result = null;
            using (var reader = await command.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    var timeFormat = reader["TimeFormat"] != DBNull.Value
                        ? Convert.ToInt16(reader["TimeFormat"])
                        : (short)0;

                    result = new DisplaySettingsResult
                    {
                        DateFormat = reader["DateFormat"] != DBNull.Value
                            ? Convert.ToInt16(reader["DateFormat"])
                            : (short)0,
                        TimeTemplate = timeFormat == 1 ? "12H" : "24H",
                        AmountDecimals = reader["SumDec"] != DBNull.Value
                            ? Convert.ToInt16(reader["SumDec"])
                            : (short)2,
                        PriceDecimals = reader["PriceDec"] != DBNull.Value
                            ? Convert.ToInt16(reader["PriceDec"])
                            : (short)2,
                        RateDecimals = reader["RateDec"] != DBNull.Value
                            ? Convert.ToInt16(reader["RateDec"])
                            : (short)6,
                        PercentDecimals = reader["PercentDec"] != DBNull.Value
                            ? Convert.ToInt16(reader["PercentDec"])
                            : (short)2,
                        QuantityDecimals = reader["QtyDec"] != DBNull.Value
                            ? Convert.ToInt16(reader["QtyDec"])
                            : (short)2,
                        MeasureDecimals = reader["MeasureDec"] != DBNull.Value 
                            ? Convert.ToInt16(reader["MeasureDec"]) 
                            : (short)2,
                        QueryDecimals = reader["QueryDec"] != DBNull.Value 
                            ? Convert.ToInt16(reader["QueryDec"]) 
                            : (short)2,
                        DateSeparator = reader["DateSep"]?.ToString()?.Trim() ?? "/",
                        DecimalSeparator = reader["DecSep"]?.ToString()?.Trim() ?? ".",
                        ThousandsSeparator = reader["ThousSep"]?.ToString()?.Trim() ?? ",",
                        CurrencyOnRight = reader["CurOnRight"]?.ToString()?.Trim() == "Y",
                        SystemCurrency = reader["SysCurrncy"]?.ToString()?.Trim() ?? string.Empty,
                        LocalCurrency = reader["MainCurncy"]?.ToString()?.Trim() ?? string.Empty,
                        DefaultCurrency = reader["MainCurncy"]?.ToString()?.Trim() ?? string.Empty,
                        UserLanguageCode = reader["Language"] != DBNull.Value
                            ? Convert.ToInt16(reader["Language"])
                            : (short)3, // Default to English
                        // OADM.PriceSys = "Y": item cost is managed per warehouse
                        ManageItemCostPerWarehouse = reader["PriceSys"]?.ToString()?.Trim() == "Y",
                    };
                }
            }

            // Time decimals are a company default that lives in BEASWEB_SYS_SETUP (an unscoped key:
            // empty user = company default), not in OADM. A missing or unparsable value keeps the default.
            if (result != null)
            {
                // Both sides are trimmed, so padded keys still match. A blank User column marks
                // the company-wide entry.
                var timeSetting = await beasContext.BeasSysSetup
                    .AsNoTracking()
                    .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "display_timedec")
                    .Select(s => s.Value)
                    .FirstOrDefaultAsync();

                // A missing, blank or non-numeric value leaves TimeDecimals at the value
                // DisplaySettingsResult starts with.
                if (short.TryParse(timeSetting?.Trim(), out var timeDecimals))
                {
                    result.TimeDecimals = timeDecimals;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get display settings for user {UserCode}", userCode);
            return null;
        }
    }

    /// <summary>
    /// SAP B1 date format codes → date format string.
    /// </summary>
    private static readonly Dictionary<int, string> SapDateFormatMap = new()
    {
        { 0, "DD/MM/YY" },
        { 1, "DD/MM/YYYY" },
        { 2, "MM/DD/YY" },
        { 3, "MM/DD/YYYY" },
        { 4, "YYYY/MM/DD" },
        { 5, "DD/Month/YYYY" },
        { 6, "YY/MM/DD" }
    };

    // ==================== EXTERNAL AUTH (OAUTH) METHODS ====================

    /// <summary>
    /// Exchanges authorization code for access token and optional refresh token.
    /// </summary>
    public async Task<ExternalTokenResponse> ExchangeCodeForTokensAsync(string provider, string code, string codeVerifier, string redirectUri)
    {
        var client = httpClientFactory.CreateClient("OAuth");

        // Microsoft falls back to the "common" tenant when no TenantId is configured. An unknown
        // provider throws before any settings are read.
        var tokenEndpoint = provider.ToLower() switch
        {
            "google" => $"{authSettings.Google?.SignInHost ?? "https://oauth2.googleapis.com"}/token",
            "microsoft" => $"{authSettings.Microsoft?.SignInHost ?? "https://login.microsoftonline.com"}/{authSettings.Microsoft?.TenantId ?? "common"}/oauth2/v2.0/token",
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };

        // A known provider without configuration throws InvalidOperationException here, before any
        // request is sent.
        var providerConfig = GetProviderSettings(provider);

        var tokenRequest = new Dictionary<string, string>
        {
            { "client_id", providerConfig.ClientId },
            { "client_secret", providerConfig.ClientSecret },
            { "code", code },
            { "code_verifier", codeVerifier },
            { "redirect_uri", redirectUri },
            { "grant_type", "authorization_code" }
        };

        var response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(tokenRequest));
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Log the external-provider detail; surface a controlled message
            logger.LogWarning("OAuth token exchange failed for provider '{Provider}' with status {StatusCode}: {Body}", provider, (int)response.StatusCode, content);
            // The provider's response body is only logged. Callers get a fixed message with status
            // 502.
            throw new RenrizaOperationException("Token exchange failed", 502);
        }

        using var doc = JsonDocument.Parse(content);
        var root = doc.RootElement;

        return new ExternalTokenResponse
        {
            AccessToken = root.GetProperty("access_token").GetString()!,
            IdToken = root.TryGetProperty("id_token", out var idToken) ? idToken.GetString() : null,
            RefreshToken = root.TryGetProperty("refresh_token", out var refreshToken) ? refreshToken.GetString() : null,
            ExpiresIn = root.TryGetProperty("expires_in", out var expiresIn) ? expiresIn.GetInt32() : 3600
        };
    }

    /// <summary>
    /// Gets user info from OAuth provider using access token.
    /// </summary>
    public async Task<ExternalUserInfo> GetExternalUserInfoAsync(string provider, string accessToken)
    {
        var client = httpClientFactory.CreateClient("OAuth");

        var userInfoEndpoint = provider.ToLower() switch
        {
            "google" => $"{authSettings.Google?.ApiHost ?? "https://www.googleapis.com"}/oauth2/v2/userinfo",
            "microsoft" => $"{authSettings.Microsoft?.ApiHost ?? "https://graph.microsoft.com"}/v1.0/me",
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };

        var request = new HttpRequestMessage(HttpMethod.Get, userInfoEndpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        var response = await client.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Log the external-provider detail; surface a controlled message
            logger.LogWarning("OAuth userinfo fetch failed for provider '{Provider}' with status {StatusCode}: {Body}", provider, (int)response.StatusCode, content);
            throw new RenrizaOperationException("Failed to get user info", 502);
        }

        using var doc = JsonDocument.Parse(content);
        var root = doc.RootElement;

        return provider.ToLower() switch
        {
            "google" => new ExternalUserInfo
            {
                Id = root.GetProperty("id").GetString()!,
                // Unverified Google emails must not reach the mapping lookup
                Email = GoogleLoginEmail(
                    root.GetProperty("email").GetString()!,
                    root.TryGetProperty("verified_email", out var ve) && ve.ValueKind == JsonValueKind.True),
                Name = root.TryGetProperty("name", out var name) ? name.GetString() : null,
                Picture = root.TryGetProperty("picture", out var pic) ? pic.GetString() : null
            },
            "microsoft" => new ExternalUserInfo
            {
                Id = root.GetProperty("id").GetString()!,
                // "mail" is the account's mailbox; userPrincipalName is the sign-in name
                Email = MicrosoftLoginEmail(
                    root.GetProperty("userPrincipalName").GetString()!,
                    root.TryGetProperty("mail", out var mail) && mail.ValueKind == JsonValueKind.String ? mail.GetString() : null),
                Name = root.TryGetProperty("displayName", out var dn) ? dn.GetString() : null,
                Picture = null
            },
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };
    }

    /// <summary>
    /// Identity email for a Microsoft sign-in. The mail address is used only when it is set and
    /// shares the domain of the userPrincipalName; otherwise the userPrincipalName is used.
    /// </summary>
    internal static string MicrosoftLoginEmail(string userPrincipalName, string? mail)
    {
        // The domain is everything after the last '@'. An address without '@' is compared whole,
        // because LastIndexOf returns -1.
        static string Domain(string address) => address[(address.LastIndexOf('@') + 1)..];

        if (string.IsNullOrWhiteSpace(mail))
        {
            return userPrincipalName;
        }

        return string.Equals(Domain(mail), Domain(userPrincipalName), StringComparison.OrdinalIgnoreCase)
            ? mail
            : userPrincipalName;
    }

    /// <summary>
    /// Identity email for a Google sign-in. An unverified email address must not pair with a login.
    /// </summary>
    internal static string GoogleLoginEmail(string email, bool verified) =>
        verified ? email : throw new UnauthorizedAccessException("The Google account's email address is not verified.");

    /// <summary>
    /// Gets user mapping from database by provider and email.
    /// </summary>
    public async Task<ExternalUserMappingDto?> GetUserMappingAsync(string provider, string email)
    {
        var mapping = await beasContext.OAuthUsers
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Provider == provider && m.Email == email);

        return mapping == null ? null : MapToDto(mapping);
    }

    /// <summary>
    /// Updates last login time for a mapping.
    /// </summary>
    public async Task UpdateLastLoginAsync(string code)
    {
        var existing = await beasContext.OAuthUsers
            .FirstOrDefaultAsync(m => m.Code == code);

        if (existing != null)
        {
            await beasContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Gets external auth configuration (not secrets).
    /// </summary>
    public ExternalAuthConfigDto GetExternalAuthConfig()
    {
        // Only the client id, redirect URI and tenant are exposed. ClientSecret never leaves the
        // server through this DTO.
        return new ExternalAuthConfigDto
        {
            Google = authSettings.Google == null ? null : new ExternalProviderConfigDto
            {
                ClientId = authSettings.Google.ClientId,
                RedirectUri = authSettings.Google.RedirectUri
            },
            Microsoft = authSettings.Microsoft == null ? null : new ExternalProviderConfigDto
            {
                ClientId = authSettings.Microsoft.ClientId,
                RedirectUri = authSettings.Microsoft.RedirectUri,
                TenantId = authSettings.Microsoft.TenantId
            }
        };
    }

    // ==================== HELPER METHODS ====================

    private ExternalAuthProviderSettings GetProviderSettings(string provider)
    {
        return provider.ToLower() switch
        {
            "google" => authSettings.Google ?? throw new InvalidOperationException("Google OAuth not configured"),
            "microsoft" => authSettings.Microsoft ?? throw new InvalidOperationException("Microsoft OAuth not configured"),
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };
    }

    private static ExternalUserMappingDto MapToDto(OAuthUsersDB db)
    {
        return new ExternalUserMappingDto
        {
            Code = db.Code,
            Name = "a",
            Provider = db.Provider,
            ProviderUserId = db.ProviderUserId,
            Email = db.Email,
            SapUserCode = db.SapUserCode
        };
    }

    /// <summary>
    /// Reads a value from BEASWEB_SYS_SETUP by its Code.
    /// </summary>
    public async Task<string?> GetBeasSetupValueAsync(string code)
    {
        // The connection is opened through the context and closed in finally, so the context's
        // connection state is restored even when the query throws.
        using var command = beasContext.Database.GetDbConnection().CreateCommand();
            await beasContext.Database.OpenConnectionAsync();
            try
            {
                if (tenantProvider.GetProvider() == "MSSQL")
                {
                    command.CommandText = "SELECT [U_BEAS_VALUE] FROM [@BEASWEB_SYS_SETUP] WHERE [Code] = @code";
                    var codeParam = command.CreateParameter();
                    codeParam.ParameterName = "@code";
                    codeParam.Value = code;
                    command.Parameters.Add(codeParam);
                }
                else
                {
                    command.CommandText = "SELECT \"U_beas_value\" FROM \"@BEASWEB_SYS_SETUP\" WHERE \"Code\" = :code";
                    var param = command.CreateParameter();
                    param.ParameterName = "code";
                    param.Value = code;
                    command.Parameters.Add(param);
                }

                var result = await command.ExecuteScalarAsync();
                // A missing row and a NULL value both return null. Surrounding spaces are trimmed.
                return result?.ToString()?.Trim();
        }
        finally
        {
            await beasContext.Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// BEAS DB version: integer build number of the BEAS database schema
    /// (BEASWEB_SYS_SETUP variable_id dbversion2).
    /// Null when unreadable or non-numeric - callers skip the comparison.
    /// </summary>
    public async Task<long?> GetBeasDbVersionAsync()
    {
        var value = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(x => x.VariableId == "dbversion2")
            .Select(x => x.Value)
            .FirstOrDefaultAsync();
        // The value is trimmed before parsing, e.g. " 1234 " gives 1234. "1.2" or an empty value
        // gives null.
        return string.IsNullOrWhiteSpace(value) ? null : long.TryParse(value.Trim(), out var v) ? v : null;
    }

    /// <summary>
    /// SAP DB version: integer build number of the SAP database schema.
    /// Null when unreadable - callers skip the comparison.
    /// </summary>
    public async Task<int?> GetSapDbVersionAsync() =>
        await beasContext.CompanyVersions.AsNoTracking().Select(x => x.Version).FirstOrDefaultAsync();

    public async Task<string?> GetBitmapPathAsync()
    {
        return await GetOadpPathAsync(OadpPathColumn.BitmapPath);
    }

    public async Task<string?> GetAttachPathAsync()
    {
        return await GetOadpPathAsync(OadpPathColumn.AttachPath);
    }

    /// <summary>
    /// Selectable OADP path columns. The whitelist stays in code so the provider-specific
    /// identifier quoting always uses literal names.
    /// </summary>
    private enum OadpPathColumn
    {
        BitmapPath,
        AttachPath
    }

    private async Task<string?> GetOadpPathAsync(OadpPathColumn column)
    {
        using var command = beasContext.Database.GetDbConnection().CreateCommand();
        await beasContext.Database.OpenConnectionAsync();
        try
        {
            // The column is chosen from the enum, so the SQL text only ever holds one of the
            // literal statements below and never caller input.
            command.CommandText = OadpPathStatement(column, tenantProvider.GetProvider());
            var result = await command.ExecuteScalarAsync();
            // Trailing path separators are removed, e.g. "C:\Pics\" becomes "C:\Pics", so callers
            // can append "\file" themselves.
            return result?.ToString()?.TrimEnd('\\', '/');
        }
        finally
        {
            await beasContext.Database.CloseConnectionAsync();
        }
    }

    private static string OadpPathStatement(OadpPathColumn column, string? dbProvider)
    {
        var mssql = dbProvider == "MSSQL";
        return column switch
        {
            OadpPathColumn.BitmapPath => mssql
                ? "SELECT [BitmapPath] FROM [OADP]"
                : "SELECT \"BitmapPath\" FROM \"OADP\"",
            OadpPathColumn.AttachPath => mssql
                ? "SELECT [AttachPath] FROM [OADP]"
                : "SELECT \"AttachPath\" FROM \"OADP\"",
            _ => throw new ArgumentOutOfRangeException(nameof(column))
        };
    }

    /// <summary>
    /// True when the exception chain holds an error a connection attempt produces - a socket
    /// failure, a provider rejection (DbException), or an unusable connection setting.
    /// </summary>
    private static bool IsDatabaseFailure(Exception ex) =>
        Chain(ex).Any(e => e is global::System.Data.Common.DbException or SocketException or NotSupportedException);

    /// <summary>
    /// Classifies a connection failure into one of the DB diagnostic reasons. Detection reads the
    /// full exception chain because the provider wraps the driver error one or more levels deep.
    /// </summary>
    private DbConnectionFailure ClassifyConnectionFailure(Exception ex)
    {
        // The server string is parsed again here, so the reported host and port match what the
        // diagnosis used.
        var (host, port) = ParseServer();
        var failure = new DbConnectionFailure
        {
            Provider = beasDbOptions.Provider,
            Server = host,
            Port = port,
            TechnicalMessage = Innermost(ex).Message
        };

        // Configuration not confirmed yet -> keep the setup wizard flow
        if (string.IsNullOrWhiteSpace(beasDbOptions.Provider) || string.IsNullOrWhiteSpace(host))
        {
            failure.Reason = "DB_NOT_CONFIGURED";
            return failure;
        }

        failure.Reason = MapConnectionReason(ex);
        return failure;
    }

    /// <summary>
    /// Maps a connection exception to a database diagnostic reason code. A typed socket error decides
    /// DB_HOST_NOT_FOUND / DB_SERVER_UNREACHABLE / DB_CONNECTION_TIMEOUT; the message
    /// keywords decide the rest. Unclassifiable errors fall back to DB_UNKNOWN_ERROR.
    /// </summary>
    internal static string MapConnectionReason(Exception ex)
    {
        // The chain is walked from the outermost exception inward. The first SocketException found
        // decides the result, before any message text is inspected.
        foreach (var e in Chain(ex))
        {
            if (e is SocketException socket)
            {
                // NoData is grouped with HostNotFound: both mean the name gave no address. Every
                // other socket error counts as the server being unreachable.
                return socket.SocketErrorCode switch
                {
                    SocketError.HostNotFound or SocketError.NoData => "DB_HOST_NOT_FOUND",
                    SocketError.TimedOut => "DB_CONNECTION_TIMEOUT",
                    _ => "DB_SERVER_UNREACHABLE",
                };
            }

            // An unsupported provider is a configuration problem
            if (e is NotSupportedException && e.Message.Contains("provider", StringComparison.OrdinalIgnoreCase))
            {
                return "DB_NOT_CONFIGURED";
            }
        }

        // The messages of the whole chain are joined into one string, e.g. "outer | inner". A
        // keyword anywhere in the chain therefore matches.
        var message = string.Join(" | ", Chain(ex).Select(e => e.Message));
        bool Has(string term) => message.Contains(term, StringComparison.OrdinalIgnoreCase);

        // Host-name keywords are tested before the unreachable ones. The SQL Server
        // "network-related or instance-specific" text is deliberately counted as host-not-found.
        if (Has("cannot resolve host name") || Has("no such host is known")
            || Has("unknown host") || Has("name or service not known")
            || Has("network-related or instance-specific"))
        {
            return "DB_HOST_NOT_FOUND";
        }

        // "socket" and "system call" are broad terms. Because this branch runs before the timeout
        // check, a message containing both "socket" and "timed out" yields DB_SERVER_UNREACHABLE.
        if (Has("connection refused") || Has("actively refused") || Has("no route to host")
            || Has("could not open a connection") || Has("network path was not found")
            || Has("connection failed") || Has("system call") || Has("socket"))
        {
            return "DB_SERVER_UNREACHABLE";
        }

        if (Has("timeout") || Has("timed out"))
        {
            return "DB_CONNECTION_TIMEOUT";
        }

        // Authentication is checked last among the known reasons. The pair rule means any message
        // naming both "password" and "user" counts as DB_AUTH_FAILED.
        if (Has("authentication failed") || Has("invalid username or password")
            || Has("login failed for user") || Has("insufficient privilege")
            || Has("not authorized") || (Has("password") && Has("user")))
        {
            return "DB_AUTH_FAILED";
        }

        return "DB_UNKNOWN_ERROR";
    }

    /// <summary>
    /// The server is stored as a HANA alias or a host with an optional port.
    /// The port (after ':' or ',') is not part of the host string, so split it out.
    /// </summary>
    private (string Host, int? Port) ParseServer()
    {
        var server = beasDbOptions.Server ?? string.Empty;

        // Only the part after '@' is the server
        var at = server.IndexOf('@');
        if (at >= 0)
        {
            server = server[(at + 1)..];
        }

        // The last ':' or ',' separates the port, covering both "host:30015" and SQL Server's
        // "host,1433". A separator at index 0 or a non-numeric tail leaves the port null and keeps
        // the whole string as host. For example, "srv\inst" becomes ("srv\inst", null).
        var sep = server.LastIndexOfAny([':', ',']);
        if (sep > 0 && int.TryParse(server[(sep + 1)..], out var port))
        {
            return (server[..sep].Trim(), port);
        }

        return (server.Trim(), null);
    }

    /// <summary>
    /// The port used for the TCP probe: the configured port, otherwise the SQL Server default.
    /// null = skip the probe and let the connection attempt detect the error.
    /// </summary>
    private int? ProbePort(int? configuredPort)
    {
        if (configuredPort is not null)
        {
            return configuredPort;
        }

        // "host\instance" is a SQL Server named instance, resolved through SQL Browser.
        var namedInstance = (beasDbOptions.Server ?? string.Empty).Contains('\\');
        // With no explicit port, only a plain MSSQL host is probed, on 1433. A named instance
        // ("host\instance") and every other provider skip the probe, and the connection attempt
        // reports the error instead.
        return beasDbOptions.Provider == "MSSQL" && !namedInstance
            ? 1433
            : null;
    }

    private static IEnumerable<Exception> Chain(Exception ex)
    {
        for (var current = ex; current is not null; current = current.InnerException)
        {
            yield return current;
        }
    }

    /// <summary>
    /// Chain always yields at least the exception itself, so Last never fails.
    /// </summary>
    private static Exception Innermost(Exception ex) => Chain(ex).Last();

    /// <summary>
    /// SAP Login errors: -304/"None-SSO" or invalid user/password -> SAP_INVALID_CREDENTIALS, -334/"Domain login" -> SAP_SSO_MISMATCH,
    /// locked user, expired password and license issues get their own codes; anything
    /// unmapped is returned as-is so the UI can show the raw message.
    /// </summary>
    internal static string MapLoginError(string content)
    {
        var (code, message) = ParseError(content);

        bool Has(string term) => message.Contains(term, StringComparison.OrdinalIgnoreCase);

        // SAP error -334 or a "domain login" message must win over every keyword check below it. A
        // domain-login rejection also mentions the user, and would otherwise be reported as
        // SAP_INVALID_CREDENTIALS.
        if (code == -334 || Has("domain login"))
        {
            return "SAP_SSO_MISMATCH";
        }

        // "locked" is checked before the password and credential keywords, because a lock message
        // often names the user as well. For example, "User account is locked" maps to
        // SAP_USER_LOCKED, not SAP_INVALID_CREDENTIALS.
        if (Has("locked"))
        {
            return "SAP_USER_LOCKED";
        }

        // This check must stay ahead of the credential branch. Its catch-all "password" keyword
        // would otherwise swallow "Password has expired".
        if (Has("password") && (Has("expired") || Has("expire")))
        {
            return "SAP_PASSWORD_EXPIRED";
        }

        if (Has("license") || Has("licence"))
        {
            return "SAP_NO_LICENSE";
        }

        // Database and company keywords come before the credential branch. A message such as
        // "Failed to connect to company database for user X" therefore maps to
        // SAP_DATABASE_UNAVAILABLE, even though it contains "user".
        if (Has("company") || Has("database") || Has("failed to connect")
            || Has("cannot open") || Has("dbserver") || Has("db server"))
        {
            return "SAP_DATABASE_UNAVAILABLE";
        }

        // This is the broadest rule: -304, "None-SSO", or any message that mentions "invalid",
        // "password" or "user". Anything placed after it only sees messages that contain none of
        // those words.
        if (code == -304 || Has("None-SSO") || Has("invalid") || Has("password") || Has("user"))
        {
            return "SAP_INVALID_CREDENTIALS";
        }

        // A real SAP message nothing above recognised: hand it through verbatim
        if (!string.IsNullOrEmpty(message))
        {
            // The unmatched SAP text becomes the Error value itself, so callers can receive free
            // text here instead of one of the SAP_* codes.
            return message;
        }

        // This is reached only when the body parsed as an envelope but held no message text, or
        // when the body itself was empty.
        return "Unknown error";
    }

    /// <summary>
    /// Pulls the error envelope apart: { "error": { "code": -304, "message": { "value": "..." } } }.
    /// Both message forms are accepted (an object holding "value", or a plain string).
    /// Unparseable content keeps the full string as message with a null code.
    /// </summary>
    private static (int? Code, string Message) ParseError(string content)
    {
        try
        {
            // If the body is not JSON, or has no "error" property, an exception is thrown here.
            // The catch below then treats the whole body as the message, with a null code.
            var error = JsonDocument.Parse(content).RootElement.GetProperty("error");
            int? code = null;
            if (error.TryGetProperty("code", out var codeElement))
            {
                // A numeric code that does not fit in an int leaves the code null, so only the
                // message keywords can classify the error.
                if (codeElement.ValueKind == JsonValueKind.Number && codeElement.TryGetInt32(out var codeNumber))
                {
                    code = codeNumber;
                }
                else if (codeElement.ValueKind == JsonValueKind.String && int.TryParse(codeElement.GetString(), out var codeText))
                {
                    code = codeText;
                }
            }

            var message = string.Empty;
            if (error.TryGetProperty("message", out var messageElement))
            {
                // A message object without a "value" property falls through to GetString on an
                // object. That throws, and the catch returns the whole body as the message.
                message = messageElement.ValueKind == JsonValueKind.Object
                    && messageElement.TryGetProperty("value", out var value)
                        ? value.GetString() ?? string.Empty
                        : messageElement.GetString() ?? string.Empty;
            }

            return (code, message);
        }
        catch
        {
            // In this path the code is always null. MapLoginError then runs its keyword checks
            // against the raw body text.
            return (null, content ?? string.Empty);
        }
    }
}
