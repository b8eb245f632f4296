/*
 * Maps a raw-material database row to its DTO as an expression tree for query projection; only
 * Code is trimmed, and every other field is copied unchanged.
 */
using BeasBusiness.Models.Item.RawMaterial;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.RawMaterial
{
    internal static class RawMaterialMapper
    {
        public static readonly Expression<Func<RawMaterialDB, RawMaterialDto>> FromDbToDto = db => new RawMaterialDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            GroupId = db.GroupId,
            Density = db.Density,
            Price = db.Price,
            Property1 = db.Property1,
            Property2 = db.Property2,
            Property3 = db.Property3,
            Property4 = db.Property4,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
