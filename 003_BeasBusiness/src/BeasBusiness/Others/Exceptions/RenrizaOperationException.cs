namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Raised when a Business Logic call fails. Carries the HTTP status the remote returned, so callers
/// can distinguish "not found" (404) from "refused" (403) from a genuine error.
/// </summary>
public class RenrizaOperationException(string message, int statusCode) : Exception(message)
{
    /// <summary>
    /// This is the remote's status code, and callers branch on it when choosing how to answer.
    /// </summary>
    public int StatusCode { get; } = statusCode;
}
