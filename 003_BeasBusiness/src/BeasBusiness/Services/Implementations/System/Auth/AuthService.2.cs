/*
 * Implements the authentication service. It lists companies and diagnoses why the SAP database
 * cannot be reached. It logs users in and out of the SAP Service Layer over HTTP, and reads user,
 * display and setup values with raw SQL written once for Sql Server and once for HANA. It also
 * runs the OAuth code exchange and profile lookup for Google and Microsoft. Database exceptions
 * are first filtered by IsDatabaseFailure and then turned into stable reason keys by
 * ClassifyConnectionFailure and MapConnectionReason, which GetCompaniesAsync and
 * DiagnoseConnectionAsync share, while Service Layer rejections pass through ParseError and
 * MapLoginError.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.SBOCommon;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Others.Exceptions;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Tenant;
using System.Net.Http.Json;
using System.Linq;
using System.Text.Json;
using System.Net;
using System.Net.Sockets;
using System.Data.Common;

namespace BeasBusiness.Services.Implementations.System.Auth;

public partial class AuthService : IAuthRepository
{
    /// <summary>
    /// Upper bound for the raw TCP probe in DiagnoseConnectionAsync; the timeout message divides it
    /// by 1000, so it reports 5 seconds.
    /// </summary>
    private const int TcpProbeTimeoutMs = 5000;

    /// <summary>
    /// Used only for the company list and its diagnostics; every user, display and setup query
    /// below goes through beasContext instead.
    /// </summary>
    private readonly SapDbContext sapContext;
    private readonly BeasDbContext beasContext;
    private readonly IHttpClientFactory httpClientFactory;
    /// <summary>
    /// Unwrapped from IOptions once in the constructor; the OAuth methods read the Google and
    /// Microsoft sections from this copy.
    /// </summary>
    private readonly AuthSettings authSettings;
    /// <summary>
    /// Supplies Provider and Server, the only inputs ParseServer, ProbePort and
    /// ClassifyConnectionFailure use to describe the target database.
    /// </summary>
    private readonly BeasDbOptions beasDbOptions;
    private readonly ILogger<AuthService> logger;
    /// <summary>
    /// Asked on every raw-SQL call whether the tenant is "MSSQL"; any other value is treated as
    /// HANA by the queries below.
    /// </summary>
    private readonly TenantProvider tenantProvider;

    // SAP B1 language codes -> ISO 639-1 (2-letter)
    private static readonly Dictionary<int, string> SapLanguageMap = new()
    {
        { 1, "he" },      // Hebrew
        { 3, "en" },      // English (US)
        { 5, "pl" },      // Polish
        { 8, "en" },      // English (UK)
        { 9, "de" },      // German
        { 11, "da" },     // Danish
        { 12, "no" },     // Norwegian
        { 13, "it" },     // Italian
        { 14, "hu" },     // Hungarian
        { 15, "zh" },     // Chinese (Simplified)
        { 16, "nl" },     // Dutch
        { 17, "fi" },     // Finnish
        { 18, "el" },     // Greek
        { 19, "pt" },     // Portuguese (Portugal)
        { 20, "sv" },     // Swedish
        { 22, "fr" },     // French
        { 23, "es" },     // Spanish (Spain)
        { 24, "ru" },     // Russian
        { 25, "es-419" }, // Spanish (Latin America)
        { 26, "cs" },     // Czech
        { 27, "sk" },     // Slovak
        { 28, "ko" },     // Korean
        { 29, "pt-BR" },  // Portuguese (Brazil)
        { 30, "ja" },     // Japanese
        { 31, "tr" },     // Turkish
        { 32, "ar" },     // Arabic
        { 33, "uk" },     // Ukrainian
        { 35, "zh-TW" }   // Chinese (Traditional)
    };

    // SAP B1 DateFormat codes -> display format strings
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

    /// <summary>
    /// Receives the two database contexts, the named HTTP clients, both option sets, the logger and
    /// the tenant provider; the options are read through .Value only here.
    /// </summary>
    public AuthService(
        SapDbContext sapContext,
        BeasDbContext beasContext,
        IHttpClientFactory httpClientFactory,
        IOptions<AuthSettings> authSettings,
        IOptions<BeasDbOptions> beasDbOptions,
        ILogger<AuthService> logger,
        TenantProvider tenantProvider)
    {
        this.sapContext = sapContext;
        this.beasContext = beasContext;
        this.httpClientFactory = httpClientFactory;
        this.authSettings = authSettings.Value;
        this.beasDbOptions = beasDbOptions.Value;
        this.logger = logger;
        this.tenantProvider = tenantProvider;
    }

    public async Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default)
    {
        // Only exceptions that IsDatabaseFailure recognises are turned into a failed result; any
        // other exception leaves this method unchanged, so programming errors are not reported as
        // connectivity problems.
        try
        {
            var companies = await Get().ToListAsync(cancellationToken);
            return new CompanyListResult { Success = true, Companies = companies };
        }
        catch (Exception ex) when (IsDatabaseFailure(ex))
        {
            // The failure carries provider, host, port, a reason key and the innermost exception
            // message, which is all the caller gets besides Success = false.
            var failure = ClassifyConnectionFailure(ex);
            logger.LogError(ex,
                "Company list unavailable from {Provider} server {Server}: {Reason}",
                failure.Provider, failure.Server, failure.Reason);
            return new CompanyListResult { Success = false, Failure = failure };
        }
    }

    // Names the exact reason the backend cannot reach the SAP database, in order:
    // is it configured -> does the server name resolve -> does it answer -> does it accept a connection
    // -> can it be queried. The last two fail on different layers (server vs. tenant database), which is
    // why a green server ping does not guarantee that the app will connect.
    public async Task<DbConnectionDiagnostics> DiagnoseConnectionAsync(CancellationToken cancellationToken = default)
    {
        // Host and port are parsed once and reused for the report, the DNS lookup and the TCP
        // probe, so all three stages describe the same target.
        var (host, port) = ParseServer();
        var diagnostics = new DbConnectionDiagnostics
        {
            Provider = beasDbOptions.Provider,
            Server = host,
            Port = port
        };

        // Checked before any network work; with no Provider or Server there is nothing to resolve
        // or probe, and every later flag stays at its default.
        if (string.IsNullOrWhiteSpace(beasDbOptions.Provider) || string.IsNullOrWhiteSpace(host))
        {
            diagnostics.Reason = "DB_NOT_CONFIGURED";
            diagnostics.TechnicalMessage = "The Database section of appsettings.json has no Provider or Server value.";
            return diagnostics;
        }

        // DNS first: a typo in the server name fails here in milliseconds instead of after the driver's timeout.
        if (!IPAddress.TryParse(host, out _))
        {
            // Skipped for a literal IP address, since there is no name to resolve; HostResolved is
            // then left at its default rather than set to true.
            try
            {
                await Dns.GetHostAddressesAsync(host, cancellationToken);
                diagnostics.HostResolved = true;
            }
            catch (SocketException dnsFailure)
            {
                diagnostics.HostResolved = false;
                diagnostics.Reason = "DB_HOST_NOT_FOUND";
                diagnostics.TechnicalMessage = dnsFailure.Message;
                return diagnostics;
            }
        }

        // Pure TCP probe: says whether the SERVICE is reachable, independent of ADO.NET and of the tenant database.
        var probePort = ProbePort(port);
        // A null probe port means the port cannot be known from configuration, so this stage is
        // skipped and PortReachable keeps its default.
        if (probePort is not null)
        {
            try
            {
                using var probe = new TcpClient();
                // Linking to the caller's token lets either the 5-second limit or the caller
                // cancel the connect; the filter on the next catch tells the two apart.
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(TcpProbeTimeoutMs);
                await probe.ConnectAsync(host, probePort.Value, timeout.Token);
                diagnostics.PortReachable = true;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                diagnostics.PortReachable = false;
                diagnostics.Reason = "DB_CONNECTION_TIMEOUT";
                diagnostics.TechnicalMessage = $"No answer from {host}:{probePort} within {TcpProbeTimeoutMs / 1000} seconds.";
                return diagnostics;
            }
            catch (SocketException socketFailure)
            {
                diagnostics.PortReachable = false;
                diagnostics.Reason = socketFailure.SocketErrorCode == SocketError.HostNotFound
                    ? "DB_HOST_NOT_FOUND"
                    : "DB_SERVER_UNREACHABLE";
                diagnostics.TechnicalMessage = socketFailure.Message;
                return diagnostics;
            }
        }
        // No port in hand (for example an Sql Server instance name) -> leave it to ADO.NET below.

        try
        {
            // Opening and closing through EF tests login and database selection on the real
            // connection string, which the TCP probe cannot see.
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

        try
        {
            // Take(1) fetches at most one row of the same query GetCompaniesAsync uses, so this
            // checks read access without loading the whole list.
            await Get().Take(1).ToListAsync(cancellationToken);
            diagnostics.CompanyListReadable = true;
        }
        catch (Exception ex) when (IsDatabaseFailure(ex))
        {
            var failure = ClassifyConnectionFailure(ex);
            diagnostics.CompanyListReadable = false;
            // At this point the connection has already opened, so a failure the word matching
            // cannot place is reported as the company list being unreadable rather than as
            // unknown.
            diagnostics.Reason = failure.Reason == "DB_UNKNOWN_ERROR" ? "DB_COMPANY_LIST_UNAVAILABLE" : failure.Reason;
            diagnostics.TechnicalMessage = failure.TechnicalMessage;
            return diagnostics;
        }

        // Success is set only when every stage ran without an early return; any failing stage
        // returns with Reason and TechnicalMessage filled in.
        diagnostics.Success = true;
        return diagnostics;
    }

    public async Task<ServiceLayerLoginResult> LoginSBO(string companyDB, string userName, string password)
    {
        // "Login" is a relative URI, so it resolves against the base address of the "SapSL" named
        // client.
        var client = httpClientFactory.CreateClient("SapSL");

        try
        {
            var request = new SapSLBodyRequest
            {
                CompanyDB = companyDB,
                UserName = userName,
                Password = password
            };

            // A null naming policy serialises CompanyDB, UserName and Password under exactly those
            // names.
            var response = await client.PostAsJsonAsync("Login", request, new JsonSerializerOptions
            {
                PropertyNamingPolicy = null // SAP uses PascalCase
            });

            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Case-insensitive matching tolerates any casing of SessionId and SessionTimeout
                // in the reply; a missing timeout falls back to 30.
                var sapResponse = JsonSerializer.Deserialize<SapSLResponse>(responseContent, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                return new ServiceLayerLoginResult
                {
                    Success = true,
                    SessionId = sapResponse?.SessionId,
                    SessionTimeout = sapResponse?.SessionTimeout ?? 30,
                    StatusCode = (int)response.StatusCode
                };
            }

            // A non-success status keeps the real HTTP status code and turns the body into a
            // stable key through MapLoginError.
            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = MapLoginError(responseContent),
                StatusCode = (int)response.StatusCode
            };
        }
        catch (HttpRequestException)
        {
            // The Service Layer refused or dropped the connection.
            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = "SAP_SERVICE_UNAVAILABLE",
                StatusCode = StatusCodes.Status503ServiceUnavailable
            };
        }
        catch (TaskCanceledException)
        {
            // An HttpClient timeout surfaces as TaskCanceledException, so a slow Service Layer is
            // reported as 408 with a timeout key.
            return new ServiceLayerLoginResult
            {
                Success = false,
                Error = "SAP_SERVICE_TIMEOUT",
                StatusCode = StatusCodes.Status408RequestTimeout
            };
        }
    }

    public async Task<bool> LogoutSBO(string sessionId)
    {
        // Uses the same named client as LoginSBO, so "Logout" resolves against the same base
        // address.
        var client = httpClientFactory.CreateClient("SapSL");

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "Logout");
            // The session to end is identified only by this header, carrying the SessionId that
            // LoginSBO returned.
            request.Headers.Add("B1SESSION", sessionId);

            var response = await client.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            // Any failure, network or otherwise, is logged and reported as false, so logout never
            // throws to the caller.
            logger.LogWarning(ex, "SAP Service Layer logout failed");
            return false;
        }
    }

    public async Task<UserInfoResult?> GetUserInfoAsync(string userCode)
    {
        try
        {
            // The connection comes from EF and is opened here but never closed in this method. It
            // is opened only when it is not already open, so a connection left open earlier is
            // shared.
            var connection = beasContext.Database.GetDbConnection();
            // Opened only when closed, so a connection already opened elsewhere on the same
            // context is reused as it is.
            if (connection.State != global::System.Data.ConnectionState.Open)
                await connection.OpenAsync();

            using var command = connection.CreateCommand();

            // The two branches differ only in dialect: Sql Server uses brackets, + and an
            // @-prefixed parameter, while HANA uses double quotes, || and a :-prefixed marker
            // whose parameter name has no colon.
            if (tenantProvider.GetProvider() == "MSSQL")
            {
                // The LEFT JOIN keeps a user with no employee record, whose employee columns come
                // back NULL. CROSS JOIN OADP multiplies the user row by every OADP row, and only
                // the first row is read below. When either name part is NULL the concatenation is
                // NULL, so COALESCE falls back to whichever single name exists, e.g. firstName
                // "Ann" and lastName NULL gives "Ann".
                command.CommandText = @"
                        SELECT
                            u.[USER_CODE] as UserCode,
                            u.[U_NAME] as UserName,
                            e.[empID] as EmployeeId,
                            COALESCE(RTRIM(e.[firstName]) + ' ' + RTRIM(e.[lastName]), e.[firstName], e.[lastName]) as EmployeeName,
                            e.[picture] as EmployeePicture,
                            p.[BitmapPath] as BitmapPath
                        FROM [OUSR] u
                        LEFT JOIN [OHEM] e ON e.[userId] = u.[USERID]
                        CROSS JOIN [OADP] p
                        WHERE u.[USER_CODE] = @userCode";
                var p = command.CreateParameter();
                p.ParameterName = "@userCode";
                p.Value = userCode;
                command.Parameters.Add(p);
            }
            else // HANA
            {
                command.CommandText = @"
                        SELECT
                            u.""USER_CODE"" as ""UserCode"",
                            u.""U_NAME"" as ""UserName"",
                            e.""empID"" as ""EmployeeId"",
                            COALESCE(TRIM(e.""firstName"") || ' ' || TRIM(e.""lastName""), e.""firstName"", e.""lastName"") as ""EmployeeName"",
                            e.""picture"" as ""EmployeePicture"",
                            p.""BitmapPath"" as ""BitmapPath""
                        FROM ""OUSR"" u
                        LEFT JOIN ""OHEM"" e ON e.""userId"" = u.""USERID""
                        CROSS JOIN ""OADP"" p
                        WHERE u.""USER_CODE"" = :userCode";
                var p = command.CreateParameter();
                p.ParameterName = "userCode";
                p.Value = userCode;
                command.Parameters.Add(p);
            }

            // The reader is disposed at the end of the method, but the connection is left open, as
            // in GetDisplaySettingsAsync.
            using var reader = await command.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // An empty picture value is stored as null, so callers only need to check for
                // null.
                var pictureValue = reader["EmployeePicture"]?.ToString();

                var result = new UserInfoResult
                {
                    UserCode = reader["UserCode"]?.ToString() ?? string.Empty,
                    UserName = reader["UserName"]?.ToString() ?? string.Empty,
                    EmployeeId = reader["EmployeeId"] == DBNull.Value ? null : Convert.ToInt32(reader["EmployeeId"]),
                    EmployeeName = reader["EmployeeName"]?.ToString(),
                    EmployeePicture = string.IsNullOrEmpty(pictureValue) ? null : pictureValue,
                };

                logger.LogDebug("GetUserInfo: UserCode={UserCode}, UserName={UserName}, EmployeeId={EmployeeId}",
                    result.UserCode, result.UserName, result.EmployeeId);
                return result;
            }

            // Null here means no OUSR row matched; the catch below also returns null, so the two
            // cases differ only in the log level.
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
    /// Looks up the SAP language code in SapLanguageMap; any code not listed, e.g. 99, falls back
    /// to "en", while 25 gives "es-419".
    /// </summary>
    internal static string MapSapLanguageToIso(int sapCode)
    {
        return SapLanguageMap.TryGetValue(sapCode, out var iso) ? iso : "en";
    }

    /// <summary>
    /// Unknown codes fall back to "DD/MM/YYYY"; e.g. 4 gives "YYYY/MM/DD" and 7 gives the fallback.
    /// </summary>
    internal static string MapSapDateFormat(int sapCode)
    {
        return SapDateFormatMap.TryGetValue(sapCode, out var fmt) ? fmt : "DD/MM/YYYY";
    }

    /// <summary>
    /// Copies the raw settings and adds the two derived values: DateFormatString from the date code
    /// and UserLanguage as an ISO code from the numeric SAP language. A null input gives null, so a
    /// failed GetDisplaySettingsAsync passes straight through.
    /// </summary>
    public static DisplaySettingsDto? MapDisplaySettings(DisplaySettingsResult? result)
    {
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
            ManageItemCostPerWarehouse = result.ManageItemCostPerWarehouse
        };
    }

    public async Task<DisplaySettingsResult?> GetDisplaySettingsAsync(string userCode)
    {
        try
        {
            // Same open-if-closed pattern as GetUserInfoAsync; the connection stays open so the
            // second command below can run on it.
            var connection = beasContext.Database.GetDbConnection();
            if (connection.State != global::System.Data.ConnectionState.Open)
                await connection.OpenAsync();

            using var command = connection.CreateCommand();

            // Read once into a local because both the main query and the later setup query need
            // it.
            var dbProvider = tenantProvider.GetProvider();
            if (dbProvider == "MSSQL")
            {
                // OADM is cross-joined with the single user row, so the company-wide formats come
                // back together with that user's Language; an unknown user gives no row at all.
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
                var p = command.CreateParameter();
                p.ParameterName = "@userCode";
                p.Value = userCode;
                command.Parameters.Add(p);
            }
            else // HANA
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
                var p = command.CreateParameter();
                p.ParameterName = "userCode";
                p.Value = userCode;
                command.Parameters.Add(p);
            }

            DisplaySettingsResult? result = null;
            using (var reader = await command.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    // A TimeFormat of 1 becomes "12H"; anything else, including NULL read as 0,
                    // becomes "24H".
                    var timeFormat = reader["TimeFormat"] != DBNull.Value ? Convert.ToInt16(reader["TimeFormat"]) : (short)0;

                    // NULL numeric columns take fixed defaults: 2 decimals for most kinds, 6 for
                    // rates, date format 0 and language 3, which MapSapLanguageToIso turns into
                    // "en".
                    result = new DisplaySettingsResult
                    {
                        DateFormat = reader["DateFormat"] != DBNull.Value ? Convert.ToInt16(reader["DateFormat"]) : (short)0,
                        TimeTemplate = timeFormat == 1 ? "12H" : "24H",
                        AmountDecimals = reader["SumDec"] != DBNull.Value ? Convert.ToInt16(reader["SumDec"]) : (short)2,
                        PriceDecimals = reader["PriceDec"] != DBNull.Value ? Convert.ToInt16(reader["PriceDec"]) : (short)2,
                        RateDecimals = reader["RateDec"] != DBNull.Value ? Convert.ToInt16(reader["RateDec"]) : (short)6,
                        PercentDecimals = reader["PercentDec"] != DBNull.Value ? Convert.ToInt16(reader["PercentDec"]) : (short)2,
                        QuantityDecimals = reader["QtyDec"] != DBNull.Value ? Convert.ToInt16(reader["QtyDec"]) : (short)2,
                        MeasureDecimals = reader["MeasureDec"] != DBNull.Value ? Convert.ToInt16(reader["MeasureDec"]) : (short)2,
                        QueryDecimals = reader["QueryDec"] != DBNull.Value ? Convert.ToInt16(reader["QueryDec"]) : (short)2,
                        DateSeparator = reader["DateSep"]?.ToString()?.Trim() ?? "/",
                        DecimalSeparator = reader["DecSep"]?.ToString()?.Trim() ?? ".",
                        ThousandsSeparator = reader["ThousSep"]?.ToString()?.Trim() ?? ",",
                        CurrencyOnRight = reader["CurOnRight"]?.ToString()?.Trim() == "Y",
                        SystemCurrency = reader["SysCurrncy"]?.ToString()?.Trim() ?? string.Empty,
                        LocalCurrency = reader["MainCurncy"]?.ToString()?.Trim() ?? string.Empty,
                        DefaultCurrency = reader["MainCurncy"]?.ToString()?.Trim() ?? string.Empty,
                        UserLanguageCode = reader["Language"] != DBNull.Value ? Convert.ToInt16(reader["Language"]) : (short)3,
                        ManageItemCostPerWarehouse = reader["PriceSys"]?.ToString()?.Trim() == "Y"
                    };
                }
            }

            // Separate query: the result reader above must be closed before a second command runs.
            if (result != null)
            {
                // Runs only when the user row was found; TOP 1 and LIMIT 1 are the dialect forms
                // of reading a single row.
                using var beasCmd = connection.CreateCommand();
                beasCmd.CommandText = dbProvider == "MSSQL"
                    ? "SELECT TOP 1 RTRIM(LTRIM([INHALT])) AS [Value] FROM [BEAS_SYS_SETUP] WHERE RTRIM(LTRIM([VARIABLE_ID])) = 'display_timedec'"
                    : "SELECT TRIM(\"INHALT\") AS \"Value\" FROM \"BEAS_SYS_SETUP\" WHERE TRIM(\"VARIABLE_ID\") = 'display_timedec' LIMIT 1";

                var beasResult = await beasCmd.ExecuteScalarAsync();
                if (beasResult != null && beasResult != DBNull.Value)
                {
                    // A missing, NULL or non-numeric value leaves TimeDecimals at whatever
                    // DisplaySettingsResult gives it by default; e.g. "3" sets it to 3 and "x"
                    // changes nothing.
                    if (short.TryParse(beasResult.ToString()?.Trim(), out var timeDec))
                    {
                        result.TimeDecimals = timeDec;
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // Any failure, including a missing table, is logged as a warning and reported as null,
            // the same as an unknown user.
            logger.LogWarning(ex, "Failed to get display settings for user {UserCode}", userCode);
            return null;
        }
    }

    public async Task<ExternalTokenResponse> ExchangeCodeForTokensAsync(string provider, string code, string codeVerifier, string redirectUri)
    {
        var client = httpClientFactory.CreateClient("OAuth");

        // The provider name is matched case-insensitively; an unknown provider throws here, before
        // settings are read or any request is sent. Microsoft uses the configured tenant, or
        // "common" when none is set.
        var tokenEndpoint = provider.ToLower() switch
        {
            "google" => "https://oauth2.googleapis.com/token",
            "microsoft" => $"https://login.microsoftonline.com/{authSettings.Microsoft?.TenantId ?? "common"}/oauth2/v2.0/token",
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };

        // Throws InvalidOperationException when the provider is known but has no section in the
        // auth settings.
        var providerSettings = GetProviderSettings(provider);

        // A standard authorization_code grant form; code_verifier must be the verifier whose
        // challenge was sent when the code was requested.
        var parameters = new Dictionary<string, string>
        {
            ["client_id"] = providerSettings.ClientId,
            ["client_secret"] = providerSettings.ClientSecret,
            ["code"] = code,
            ["code_verifier"] = codeVerifier,
            ["redirect_uri"] = redirectUri,
            ["grant_type"] = "authorization_code"
        };

        var response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(parameters));
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // The provider's response body is included in the message, with 502 passed as the
            // second argument.
            throw new RenrizaOperationException($"Token exchange failed: {content}", 502);
        }

        // access_token is required and GetProperty throws if it is absent; the other fields are
        // optional, and a missing expires_in is taken as 3600 seconds.
        using var json = JsonDocument.Parse(content);
        return new ExternalTokenResponse
        {
            AccessToken = json.RootElement.GetProperty("access_token").GetString(),
            IdToken = json.RootElement.TryGetProperty("id_token", out var idToken) ? idToken.GetString() : null,
            RefreshToken = json.RootElement.TryGetProperty("refresh_token", out var refreshToken) ? refreshToken.GetString() : null,
            ExpiresIn = json.RootElement.TryGetProperty("expires_in", out var expiresIn) ? expiresIn.GetInt32() : 3600
        };
    }

    public async Task<ExternalUserInfo> GetExternalUserInfoAsync(string provider, string accessToken)
    {
        var client = httpClientFactory.CreateClient("OAuth");

        // An unknown provider throws before any request is made.
        var userInfoEndpoint = provider.ToLower() switch
        {
            "google" => "https://www.googleapis.com/oauth2/v2/userinfo",
            "microsoft" => "https://graph.microsoft.com/v1.0/me",
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };

        var request = new HttpRequestMessage(HttpMethod.Get, userInfoEndpoint);
        // The access token from ExchangeCodeForTokensAsync is sent as a Bearer token.
        request.Headers.Authorization = new global::System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

        var response = await client.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new RenrizaOperationException($"Failed to get user info: {content}", 502);
        }

        using var json = JsonDocument.Parse(content);

        // Google must return id and email or GetProperty throws. For Microsoft, mail is used
        // unless it is missing or JSON null, and userPrincipalName is the fallback, which must
        // then exist.
        return provider.ToLower() switch
        {
            "google" => new ExternalUserInfo
            {
                Id = json.RootElement.GetProperty("id").GetString(),
                Email = json.RootElement.GetProperty("email").GetString(),
                Name = json.RootElement.TryGetProperty("name", out var name) ? name.GetString() : null,
                Picture = json.RootElement.TryGetProperty("picture", out var picture) ? picture.GetString() : null
            },
            "microsoft" => new ExternalUserInfo
            {
                Id = json.RootElement.GetProperty("id").GetString(),
                Email = json.RootElement.TryGetProperty("mail", out var mail) && mail.ValueKind != JsonValueKind.Null
                    ? mail.GetString()
                    : json.RootElement.GetProperty("userPrincipalName").GetString(),
                Name = json.RootElement.TryGetProperty("displayName", out var displayName) ? displayName.GetString() : null,
                Picture = null // Microsoft Graph requires separate call for photo
            },
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };
    }

    public async Task<ExternalUserMappingDto?> GetUserMappingAsync(string provider, string email)
    {
        // Matches provider and email exactly as passed, with no case folding in this code; the
        // read is untracked because the row is only copied into a DTO.
        var dbUser = await beasContext.OAuthUsers
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Provider == provider && m.Email == email);

        return dbUser == null ? null : MapToDto(dbUser);
    }

    public async Task UpdateLastLoginAsync(string code)
    {
        // The mapping row is loaded with tracking and the context is saved only when a row exists;
        // any other pending change on beasContext is saved with it.
        if (await beasContext.OAuthUsers.FirstOrDefaultAsync(m => m.Code == code) is not null)
        {
            await beasContext.SaveChangesAsync();
        }
    }

    public ExternalAuthConfigDto GetExternalAuthConfig()
    {
        // Only client ids, redirect URIs and the tenant id are copied; ClientSecret never leaves
        // this method. An unconfigured provider appears as null.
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

    /// <summary>
    /// Used by the token exchange, which needs the secret as well as the client id; missing
    /// configuration and an unknown name raise different exception types.
    /// </summary>
    private ExternalAuthProviderSettings GetProviderSettings(string provider)
    {
        return provider.ToLower() switch
        {
            "google" => authSettings.Google ?? throw new InvalidOperationException("Google OAuth not configured"),
            "microsoft" => authSettings.Microsoft ?? throw new InvalidOperationException("Microsoft OAuth not configured"),
            _ => throw new ArgumentException($"Unknown provider: {provider}")
        };
    }

    private static ExternalUserMappingDto MapToDto(OAuthUsersDB db) => new()
    {
        Code = db.Code,
        Name = "a",
        Provider = db.Provider,
        ProviderUserId = db.ProviderUserId,
        Email = db.Email,
        SapUserCode = db.SapUserCode
    };

    public async Task<string?> GetBeasSetupValueAsync(string code)
    {
        // The command is created before the connection is opened; OpenConnectionAsync and
        // CloseConnectionAsync are paired in try/finally so the close runs even when the query
        // throws.
        using var command = beasContext.Database.GetDbConnection().CreateCommand();
        await beasContext.Database.OpenConnectionAsync();

        try
        {
            if (tenantProvider.GetProvider() == "MSSQL")
            {
                command.CommandText = "SELECT [U_BEAS_VALUE] FROM [@BEASWEB_SYS_SETUP] WHERE [Code] = @code";
                var p = command.CreateParameter();
                p.ParameterName = "@code";
                p.Value = code;
                command.Parameters.Add(p);
            }
            else // HANA
            {
                // HANA quoted identifiers are case-sensitive, so this column name must match its
                // stored spelling exactly, which differs in case from the Sql Server form.
                command.CommandText = "SELECT \"U_beas_value\" FROM \"@BEASWEB_SYS_SETUP\" WHERE \"Code\" = :code";
                var p = command.CreateParameter();
                p.ParameterName = "code";
                p.Value = code;
                command.Parameters.Add(p);
            }

            // With no matching Code the scalar is null and the method returns null; otherwise the
            // value comes back with surrounding whitespace removed.
            var result = await command.ExecuteScalarAsync();
            return result?.ToString()?.Trim();
        }
        finally
        {
            await beasContext.Database.CloseConnectionAsync();
        }
    }

    public async Task<long?> GetBeasDbVersionAsync()
    {
        // Reads the first dbversion2 value through EF without tracking; only this single column is
        // fetched.
        var raw = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(x => x.VariableId == "dbversion2")
            .Select(x => x.Value)
            .FirstOrDefaultAsync();

        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        // Blank or non-numeric text gives null; e.g. " 42 " is trimmed and parsed to 42.
        return long.TryParse(raw.Trim(), out var version) ? version : null;
    }

    public Task<string?> GetBitmapPathAsync() => GetOadpPathAsync(OadpPathColumn.BitmapPath);

    public Task<string?> GetAttachPathAsync() => GetOadpPathAsync(OadpPathColumn.AttachPath);

    /// <summary>
    /// Shared by the bitmap and attachment path getters; the connection is opened and closed around
    /// a single scalar read, as in GetBeasSetupValueAsync.
    /// </summary>
    private async Task<string?> GetOadpPathAsync(OadpPathColumn column)
    {
        using var command = beasContext.Database.GetDbConnection().CreateCommand();
        await beasContext.Database.OpenConnectionAsync();

        try
        {
            command.CommandText = OadpPathStatement(column, tenantProvider.GetProvider());

            var result = await command.ExecuteScalarAsync();
            // The first OADP row's value is returned without trailing slashes or backslashes, e.g.
            // "C:\Pics\" becomes "C:\Pics", so callers can append their own separator.
            return result?.ToString()?.TrimEnd('\\', '/');
        }
        finally
        {
            await beasContext.Database.CloseConnectionAsync();
        }
    }

    // Static table names and columns only; no user input reaches the SQL text.
    private static string OadpPathStatement(OadpPathColumn column, string dbProvider)
    {
        // Any provider other than "MSSQL" gets the quoted HANA form.
        var isMssql = dbProvider == "MSSQL";

        // Each enum value maps to a fixed statement; a value outside the enum throws
        // ArgumentOutOfRangeException.
        return column switch
        {
            OadpPathColumn.BitmapPath => isMssql ? "SELECT [BitmapPath] FROM [OADP]" : "SELECT \"BitmapPath\" FROM \"OADP\"",
            OadpPathColumn.AttachPath => isMssql ? "SELECT [AttachPath] FROM [OADP]" : "SELECT \"AttachPath\" FROM \"OADP\"",
            _ => throw new ArgumentOutOfRangeException(nameof(column))
        };
    }

    /// <summary>
    /// Names the two OADP columns GetOadpPathAsync can read; OadpPathStatement turns each into its
    /// SQL.
    /// </summary>
    private enum OadpPathColumn
    {
        BitmapPath,
        AttachPath
    }

    // A connection failure surfaces as a DbException, a SocketException or a NotSupportedException
    // somewhere in the inner exception chain. Anything else must keep failing loudly.
    private static bool IsDatabaseFailure(Exception ex)
    {
        // Walks from the outer exception through each InnerException, so a DbException wrapped by
        // EF or the driver is still recognised.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            if (current is DbException || current is SocketException || current is NotSupportedException)
            {
                return true;
            }
        }

        return false;
    }

    private DbConnectionFailure ClassifyConnectionFailure(Exception ex)
    {
        // Parsed again here so the failure report uses the same host and port as the diagnostics.
        var (host, port) = ParseServer();

        // The technical message is the innermost exception's, which usually names the real cause
        // rather than a wrapper.
        var failure = new DbConnectionFailure
        {
            Provider = beasDbOptions.Provider,
            Server = host,
            Port = port,
            TechnicalMessage = Innermost(ex).Message
        };

        // An empty Provider or Server setting is reported as missing configuration.
        if (string.IsNullOrWhiteSpace(beasDbOptions.Provider) || string.IsNullOrWhiteSpace(host))
        {
            failure.Reason = "DB_NOT_CONFIGURED";
            return failure;
        }

        // Reached only when both settings are present, so DB_NOT_CONFIGURED from here comes only
        // from an unsupported-provider exception.
        failure.Reason = MapConnectionReason(ex);
        return failure;
    }

    // Ordered most-specific -> least-specific. Word-match only on the messages of the exception chain,
    // never on a whole stack trace.
    internal static string MapConnectionReason(Exception ex)
    {
        // SocketException is authoritative and needs no string matching.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            // The first SocketException in the chain decides the result on its error code; e.g.
            // ConnectionRefused gives DB_SERVER_UNREACHABLE, and codes not listed also give that
            // key.
            if (current is SocketException socket)
            {
                return socket.SocketErrorCode switch
                {
                    SocketError.HostNotFound => "DB_HOST_NOT_FOUND",
                    SocketError.NoData => "DB_HOST_NOT_FOUND",
                    SocketError.ConnectionRefused => "DB_SERVER_UNREACHABLE",
                    SocketError.TimedOut => "DB_CONNECTION_TIMEOUT",
                    _ => "DB_SERVER_UNREACHABLE"
                };
            }

            // An unsupported provider surfaces as a NotSupportedException naming the provider.
            if (current is NotSupportedException && current.Message.Contains("provider", StringComparison.OrdinalIgnoreCase))
            {
                return "DB_NOT_CONFIGURED";
            }
        }

        // All messages of the chain are joined with " | " so one search covers outer and inner
        // texts; e.g. "Login failed for user 'x'" matches no earlier group and gives
        // DB_AUTH_FAILED.
        var message = string.Join(" | ", Chain(ex).Select(e => e.Message));

        static bool Has(string term, string msg) => msg.Contains(term, StringComparison.OrdinalIgnoreCase);

        if (Has("cannot resolve host name", message) || Has("no such host is known", message)
            || Has("unknown host", message) || Has("name or service not known", message)
            || Has("network-related or instance-specific", message))
        {
            return "DB_HOST_NOT_FOUND";
        }

        // The broad terms "socket" and "system call" sit here, so any message containing them is
        // classed as unreachable before the timeout and authentication checks run.
        if (Has("connection refused", message) || Has("actively refused", message)
            || Has("no route to host", message) || Has("could not open a connection", message)
            || Has("network path was not found", message) || Has("connection failed", message)
            || Has("system call", message) || Has("socket", message))
        {
            return "DB_SERVER_UNREACHABLE";
        }

        if (Has("timeout", message) || Has("timed out", message))
        {
            return "DB_CONNECTION_TIMEOUT";
        }

        // A message naming both "password" and "user" also counts as an authentication failure,
        // but only when no host, reachability or timeout term matched first.
        if (Has("authentication failed", message) || Has("invalid username or password", message)
            || Has("login failed for user", message) || Has("insufficient privilege", message)
            || Has("not authorized", message) || (Has("password", message) && Has("user", message)))
        {
            return "DB_AUTH_FAILED";
        }

        if (Has("invalid schema name", message) || Has("invalid table name", message)
            || Has("cannot open database", message) || Has("sbo-common", message)
            || Has("sbocommon", message) || Has("srgc", message))
        {
            return "DB_COMPANY_LIST_UNAVAILABLE";
        }

        // Returned when nothing matched; DiagnoseConnectionAsync replaces this key at the query
        // stage.
        return "DB_UNKNOWN_ERROR";
    }

    // appsettings: "Server": "203.0.113.10:1433". Returns (host, port); port is null when not stated.
    private (string Host, int? Port) ParseServer()
    {
        // Text up to and including the first '@' is dropped, e.g. "svc@dbhost:30015" becomes
        // "dbhost:30015".
        var raw = beasDbOptions.Server ?? string.Empty;

        var slash = raw.IndexOf('@');
        if (slash >= 0)
        {
            raw = raw[(slash + 1)..];
        }

        // The last ':' or ',' splits off the port, so both "dbhost:30015" and "dbhost,1433" work.
        // A separator at index 0 or a non-numeric tail keeps the whole text as the host with no
        // port, e.g. "sql01\INST" stays whole.
        var separator = raw.LastIndexOfAny(new[] { ':', ',' });
        if (separator > 0 && int.TryParse(raw[(separator + 1)..], out var port))
        {
            return (raw[..separator].Trim(), port);
        }

        return (raw.Trim(), null);
    }

    // Without a stated port only a default Sql Server instance is probed, on 1433. HANA and a named
    // Sql Server instance (Host\Instance) are probed only when a port was stated explicitly.
    private int? ProbePort(int? configuredPort)
    {
        // An explicit port always wins, whatever the provider.
        if (configuredPort is not null)
        {
            return configuredPort;
        }

        // The backslash is searched in the raw Server setting, before ParseServer strips anything.
        var isNamedInstance = (beasDbOptions.Server ?? string.Empty).Contains('\\');

        if (beasDbOptions.Provider == "MSSQL" && !isNamedInstance)
        {
            return 1433;
        }

        return null;
    }

    /// <summary>
    /// Yields the exception itself and then each inner exception in turn, lazily.
    /// </summary>
    private static IEnumerable<Exception> Chain(Exception ex)
    {
        for (var current = ex; current is not null; current = current.InnerException)
        {
            yield return current;
        }
    }

    /// <summary>
    /// The chain always holds at least the given exception, so Last never runs on an empty
    /// sequence.
    /// </summary>
    private static Exception Innermost(Exception ex) => Chain(ex).Last();

    // Map Service Layer reject messages to stable keys.
    // Order matters: check specific conditions before falling back to the generic "Password" key.
    private static string MapLoginError(string content)
    {
        // The code and message come from the Service Layer error JSON, or the raw body when it
        // cannot be parsed.
        var (code, message) = ParseError(content);

        static bool Has(string term, string msg) => msg.Contains(term, StringComparison.OrdinalIgnoreCase);

        // e.g. "User password has expired" skips the lock check and matches the next rule,
        // SAP_PASSWORD_EXPIRED; checked later it would have hit the generic credentials rule,
        // which also matches "password".
        if (Has("locked", message))
        {
            return "SAP_USER_LOCKED";
        }

        if (Has("password", message) && (Has("expired", message) || Has("expire", message)))
        {
            return "SAP_PASSWORD_EXPIRED";
        }

        if (Has("license", message) || Has("licence", message))
        {
            return "SAP_NO_LICENSE";
        }

        // Checked before the credentials rule, so a message naming both a company and a user is
        // reported as a database problem.
        if (Has("company", message) || Has("database", message) || Has("failed to connect", message)
            || Has("cannot open", message) || Has("dbserver", message) || Has("db server", message))
        {
            return "SAP_DATABASE_UNAVAILABLE";
        }

        // Code -304 and the None-SSO text mean the credentials were rejected.
        if (code == -304 || Has("None-SSO", message) || Has("invalid", message)
            || Has("password", message) || Has("user", message))
        {
            return "SAP_INVALID_CREDENTIALS";
        }

        // With no rule matching, the Service Layer's own message, or the raw body, is returned as
        // the error instead of a key.
        return string.IsNullOrEmpty(message) ? "Unknown error" : message;
    }

    private static (int? Code, string Message) ParseError(string content)
    {
        try
        {
            using var json = JsonDocument.Parse(content);

            // A body without a top-level "error" property is treated like unparseable text and
            // returned raw.
            if (json.RootElement.TryGetProperty("error", out var errorElement))
            {
                int? code = null;
                if (errorElement.TryGetProperty("code", out var codeElement))
                {
                    // The code may arrive as a JSON number or as a numeric string; any other form
                    // leaves it null.
                    if (codeElement.ValueKind == JsonValueKind.Number && codeElement.TryGetInt32(out var num))
                    {
                        code = num;
                    }
                    else if (codeElement.ValueKind == JsonValueKind.String && int.TryParse(codeElement.GetString(), out var numStr))
                    {
                        code = numStr;
                    }
                }

                var message = string.Empty;
                if (errorElement.TryGetProperty("message", out var messageProp))
                {
                    // The message may be an object holding "value" or a plain string; a message of
                    // any other kind makes GetString throw, and the catch below then returns the
                    // raw body.
                    message = messageProp.ValueKind == JsonValueKind.Object && messageProp.TryGetProperty("value", out var valueProp)
                        ? valueProp.GetString() ?? string.Empty
                        : messageProp.GetString() ?? string.Empty;
                }

                return (code, message);
            }
        }
        catch
        {
            // Fall through to returning the raw content
        }

        return (null, content ?? string.Empty);
    }
}
