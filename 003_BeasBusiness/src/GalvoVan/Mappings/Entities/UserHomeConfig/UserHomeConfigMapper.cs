/*
 * Maps a user's stored home configuration to its DTO, trimming the user code, turning a null
 * ConfigJson into empty text and copying Version and ModifiedAt.
 */
using BeasBusiness.Models.UserHomeConfig;
using System;

namespace BeasBusiness.Mappings.Entities.UserHomeConfig
{
    internal static class UserHomeConfigMapper
    {
        public static readonly System.Linq.Expressions.Expression<Func<UserHomeConfigDB, UserHomeConfigDto>> FromDbToDto =
        db => new UserHomeConfigDto
        {
            UserCode = db.UserCode.Trim(),
            ConfigJson = db.ConfigJson ?? "",
            Version = db.Version,
            ModifiedAt = db.ModifiedAt
        };
    }
}
