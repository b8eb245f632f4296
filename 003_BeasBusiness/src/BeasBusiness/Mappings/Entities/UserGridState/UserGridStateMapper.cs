/*
 * Projects per-user grid state rows into DTOs within the query. User code and view id are trimmed,
 * and null JSON becomes empty.
 */
using BeasBusiness.Models.UserGridState;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.UserGridState;

internal static class UserGridStateMapper
{
    /// <summary>
    /// Code joins the trimmed user code and view id with a pipe. For example, "u1 " and "grid" give
    /// "u1|grid".
    /// </summary>
    public static readonly Expression<Func<UserGridStateDB, UserGridStateDto>> FromDbToDto =
        db => new UserGridStateDto
        {
            Code = db.UserCode.Trim() + "|" + db.ViewId.Trim(),
            UserCode = db.UserCode.Trim(),
            ViewId = db.ViewId.Trim(),
            StateJson = db.StateJson ?? "",
            ModifiedTimestamp = db.ModifiedTimestamp
        };
}
