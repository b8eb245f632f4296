namespace ValdaVex.Infrastructure.Errors;

/// <summary>An exception the exception handler answers as a B-S-L error envelope.</summary>
internal sealed class ApiErrorException(ApiError error) : Exception(error.Message)
{
    /// <summary>
    /// The full error, including status, that the handler writes; the base message is only its
    /// message.
    /// </summary>
    public ApiError Error { get; } = error;
}
