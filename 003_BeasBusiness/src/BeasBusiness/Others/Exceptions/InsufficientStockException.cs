using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Raised when the system refuses an operation because it would drive a balance below zero.
/// </summary>
public sealed class InsufficientStockException(string message) : ValidationException(message);
