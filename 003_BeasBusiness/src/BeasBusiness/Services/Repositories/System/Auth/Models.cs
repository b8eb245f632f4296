using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using Microsoft.AspNetCore.DataProtection;

namespace BeasBusiness.Services.Repositories.System.Auth;

public static class AuthRepositoryExtensions {

    // A directory that cannot be read throws instead of yielding an empty company list;
    // the message carries the directory's server, port and reason.
    public static async Task<List<string>> GetCompanyDatabasesAsync(this IAuthRepository authRepository, CancellationToken cancellationToken) {
        var result = await authRepository.GetCompaniesAsync(cancellationToken);
        if(!result.Success) {
            // Failure is read only after Success is false; a failed result is expected to carry
            // it.
            var f = result.Failure!;
            throw new InvalidOperationException($"The company list could not be read from the SAP System Landscape Directory at {f.Server}:{f.Port} ({f.Reason}): {f.TechnicalMessage}");
        }
        // Only database names are returned, one per company, in the order the directory listed
        // them.
        return result.Companies.Select(c => c.Database).ToList();
    }
}

public class UserInfoResult {
    public string UserCode { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public int? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string? EmployeePicture { get; set; }
    public Boolean IsLocked { get; set; }
}


// Result class for Service Layer login response
public class ServiceLayerLoginResult {
    public bool Success { get; set; }
    public string? SessionId { get; set; }
    public string? Error { get; set; }
    public int StatusCode { get; set; }
    /// <summary>
    /// Session timeout as reported by the Service Layer login response, carried unchanged.
    /// </summary>
    public int SessionTimeout { get; set; } // Timeout from SAP response
    public string? UserCode { get; set; } // User code from SAP Service Layer login response
    /// <summary>
    /// SAP's own <c>error.code</c> when the Service Layer answered with one. Null otherwise.
    /// </summary>
    public int? SapErrorCode { get; set; }
    /// <summary>SAP's own <c>error.message.value</c> when the Service Layer answered with one. Null when absent.</summary>
    public string? SapErrorMessage { get; set; }
}

/// <summary>
/// Unset separators fall back to "/", "." and ","; time decimals default to 3, every other decimal
/// count to 0.
/// </summary>
public class DisplaySettingsResult {
    public short DateFormat { get; set; }
    /// <summary>
    /// No initializer, so this stays null until the settings are read.
    /// </summary>
    public string TimeTemplate { get; set; }
    public short AmountDecimals { get; set; }
    public short PriceDecimals { get; set; }
    public short RateDecimals { get; set; }
    public short PercentDecimals { get; set; }
    public short QuantityDecimals { get; set; }
    public short MeasureDecimals { get; set; }
    public short QueryDecimals { get; set; }
    public short TimeDecimals { get; set; } = 3;
    public bool CurrencyOnRight { get; set; }
    public short UserLanguageCode { get; set; }
    public bool ManageItemCostPerWarehouse { get; set; }
    public string DateSeparator { get; set; } = "/";
    public string DecimalSeparator { get; set; } = ".";
    public string ThousandsSeparator { get; set; } = ",";
    public string SystemCurrency { get; set; } = string.Empty;
    public string LocalCurrency { get; set; } = string.Empty;
    public string DefaultCurrency { get; set; } = string.Empty;
}
