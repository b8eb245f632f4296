/*
 * Maps a stored per-user grid state to its DTO, trimming the key texts and joining them into one
 * combined Code.
 */
using BeasBusiness.Models.UserGridState;

namespace BeasBusiness.Mappings.Entities.UserGridState
{
    internal static class UserGridStateMapper
    {
        public static readonly System.Linq.Expressions.Expression<Func<UserGridStateDB, UserGridStateDto>> FromDbToDto =
            db => new UserGridStateDto
            {
                Code = db.UserCode.Trim() + "|" + db.ViewId.Trim(),
                UserCode = db.UserCode.Trim(),
                ViewId = db.ViewId.Trim(),
                StateJson = db.StateJson ?? "",
                ModifiedTimestamp = db.ModifiedTimestamp,
            };
    }
}
