using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Others.Exceptions;

// Thrown when a confirmed [Stock] would go negative. A recoverable validation failure, distinct from
// the unrecoverable RenrizaOperationException.
public sealed class InsufficientStockException : ValidationException
{
    /// <summary>
    /// Deriving from ValidationException lets the caller handle it as a validation failure.
    /// </summary>
    public InsufficientStockException(string message) : base(message)
    {
    }
}
