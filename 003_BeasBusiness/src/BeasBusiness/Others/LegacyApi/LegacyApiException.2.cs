/*
 * Exception type for failures of the legacy API.
 */
namespace BeasBusiness.Others.LegacyApi;

public class LegacyApiException : Exception
{
    public LegacyApiException(string message) : base(message)
    {
    }

    public LegacyApiException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
