/*
 * Maps a stored per-user state entry to its DTO; the user code and state key are trimmed, a null
 * ValueJson becomes empty text, and Version and ModifiedAt pass through.
 */
using BeasBusiness.Models.UserState;
using System;

namespace BeasBusiness.Mappings.Entities.UserState
{
    internal static class UserStateMapper
    {
        public static readonly System.Linq.Expressions.Expression<Func<UserStateDB, UserStateDto>> FromDbToDto =
        db => new UserStateDto
        {
            UserCode = db.UserCode.Trim(),
            StateKey = db.StateKey.Trim(),
            ValueJson = db.ValueJson ?? "",
            Version = db.Version,
            ModifiedAt = db.ModifiedAt
        };
    }
}
