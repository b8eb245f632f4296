using BeasBusiness.Models.ErrorLog;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.ErrorLog;

/// <summary>
/// Статический Mapper
/// </summary>
internal static class ErrorLogMapper
{
    /// <summary>
    /// Expression для проекции (можно использовать в Select)
    /// </summary>
    public static readonly Expression<Func<ErrorLogDB, ErrorLogDto>> FromDbToDto = db => new ErrorLogDto
    {
        Id = db.Id,
        Severity = (db.Severity ?? string.Empty).Trim(),
        ExceptionType = (db.ExceptionType ?? string.Empty).Trim(),
        Message = (db.Message ?? string.Empty).Trim(),
        StackTrace = db.StackTrace ?? string.Empty,
        Method = (db.Method ?? string.Empty).Trim(),
        Path = (db.Path ?? string.Empty).Trim(),
        StatusCode = db.StatusCode,
        UserCode = (db.UserCode ?? string.Empty).Trim(),
        IpAddress = (db.IpAddress ?? string.Empty).Trim(),
        UserAgent = db.UserAgent ?? string.Empty,
        ErrorCode = (db.ErrorCode ?? string.Empty).Trim(),
        Version = (db.Version ?? string.Empty).Trim(),
        CreatedAt = db.CreatedAt
    };
}
