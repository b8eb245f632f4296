using System.Linq.Expressions;
using BeasBusiness.Models.Session;

namespace BeasBusiness.Mappings.Entities.Session;

/// <summary>
/// Mapper for converting SessionDB entities to SessionDto for FetchAll and other query operations.
/// The expression is compilable by EF Core and can be consumed via <c>query.Select(SessionMapper.FromDbToDto)</c>.
/// </summary>
internal static class SessionMapper
{
    /// <summary>
    /// Projects a SessionDB row into a SessionDto.
    /// </summary>
    public static readonly Expression<Func<SessionDB, SessionDto>> FromDbToDto =
        db => new SessionDto
        {
            Code = db.Id.ToString(),
            UserCode = (db.UserCode ?? "").Trim(),
            UserName = (db.UserName ?? "").Trim(),
            SapSessionId = (db.SapSessionId ?? "").Trim(),
            IpAddress = (db.IpAddress ?? "").Trim(),
            UserAgent = db.UserAgent ?? "",
            IsActive = (db.IsActive ?? "N").Trim() == "Y",
            CreatedAt = db.CreatedAt,
            LastActivityAt = db.LastActivityAt,
            ExpiresAt = db.ExpiresAt,
            RevokedAt = db.RevokedAt,
            RevokedReason = db.RevokedReason
        };
}
