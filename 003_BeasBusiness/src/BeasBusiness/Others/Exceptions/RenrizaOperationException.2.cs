/*
 * Carries a failure message together with a numeric status code for callers.
 */
namespace BeasBusiness.Others.Exceptions;

public class RenrizaOperationException : Exception
{
    public int StatusCode { get; }

    public RenrizaOperationException(string message, int statusCode) : base(message)
    {
        StatusCode = statusCode;
    }
}
