/*
 * Projects audit configuration rows into DTOs, turning null names into empty strings and trimming
 * surrounding whitespace.
 */
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Mappings.Audit
{
    internal static class AuditConfigMapper
    {
        /// <summary>
        /// Kept as an expression tree so a LINQ provider can translate the projection rather than
        /// run it in memory.
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<Func<AuditConfigDB, AuditConfigDto>> FromDbToDto = db => new AuditConfigDto
        {
            EntityName = db.EntityName == null ? "" : db.EntityName.Trim(),
            IsEnabled = db.IsEnabled,
            RequiresReason = db.RequiresReason,
            ModifiedDate = db.ModifiedDate,
            ModifiedBy = db.ModifiedBy == null ? "" : db.ModifiedBy.Trim(),
        };
    }
}
