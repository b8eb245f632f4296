/*
 * Maps an audit-configuration row to its DTO as an expression tree, turning null entity or user
 * names into empty strings and trimming both.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Mappings.Audit
{
    internal static class AuditConfigMapper
    {
        /// <summary>
        /// The null guard matters if the expression is compiled and run in memory, where calling
        /// Trim on a null string would throw.
        /// </summary>
        public static readonly Expression<Func<AuditConfigDB, AuditConfigDto>> FromDbToDto =
            db => new AuditConfigDto
            {
                EntityName = (db.EntityName ?? "").Trim(),
                IsEnabled = db.IsEnabled,
                RequiresReason = db.RequiresReason,
                ModifiedDate = db.ModifiedDate,
                ModifiedBy = (db.ModifiedBy ?? "").Trim()
            };
    }
}
