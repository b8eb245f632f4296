/*
 * Projects stored session rows into session DTOs, normalizing the text fields and the active flag.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Session;

namespace BeasBusiness.Mappings.Entities.Session
{
    internal static class SessionMapper
    {
        /// <summary>
        /// Code is the Id as text. IsActive is true only for a trimmed "Y", so null, "N" or "y"
        /// give false. UserAgent is the one text field that is not trimmed.
        /// </summary>
        public static readonly Expression<Func<SessionDB, SessionDto>> FromDbToDto = session => new SessionDto
        {
            Code = session.Id.ToString(),
            UserCode = (session.UserCode ?? "").Trim(),
            UserName = (session.UserName ?? "").Trim(),
            IpAddress = (session.IpAddress ?? "").Trim(),
            UserAgent = session.UserAgent ?? "",
            IsActive = (session.IsActive ?? "N").Trim() == "Y",
            CreatedAt = session.CreatedAt,
            LastActivityAt = session.LastActivityAt,
            ExpiresAt = session.ExpiresAt,
            RevokedAt = session.RevokedAt,
            RevokedReason = session.RevokedReason
        };
    }
}
