/*
 * Builds general ledger account DTOs from database rows as an expression tree, trimming codes and
 * turning missing flags into false.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Account;

namespace BeasBusiness.Mappings.Entities.Account;

internal static class GlAccountMapper
{
    public static readonly Expression<Func<GlAccountDB, GlAccountDto>> FromDbToDto = db => new GlAccountDto
    {
        AcctCode = db.AcctCode == null ? "" : db.AcctCode.Trim(),
        FormatCode = db.FormatCode == null || db.FormatCode.Trim() == "" ? db.AcctCode == null ? "" : db.AcctCode.Trim() : db.FormatCode.Trim(),
        AcctName = db.AcctName,
        Postable = db.Postable ?? false,
        IsWipAccount = db.IsWipAccount ?? false,
    };
}
