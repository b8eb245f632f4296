/*
 * Maps a material group entity to its DTO. It copies each scalar column and turns every surcharge
 * child into a DTO through MaterialGroupSurchargeMapper.
 */
using BeasBusiness.Models.Item.MaterialGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.MaterialGroup
{
    internal static class MaterialGroupMapper
    {
        /// <summary>
        /// Surcharges goes through AsQueryable so that the expression-typed surcharge mapper can be
        /// passed to Select, and the result is a new List. If the compiled delegate runs on an
        /// entity whose Surcharges is null, AsQueryable throws ArgumentNullException.
        /// </summary>
        public static readonly Expression<Func<MaterialGroupDB, MaterialGroupDto>> FromDbToDto = db => new MaterialGroupDto
        {
            Code = db.Code,
            Description = db.Description,
            FullCostsSurchargePercent = db.FullCostsSurchargePercent,
            MarginalCostsSurchargePercent = db.MarginalCostsSurchargePercent,
            FullCostsAccount = db.FullCostsAccount,
            MarginalCostsAccount = db.MarginalCostsAccount,
            AccountF = db.AccountF,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            BitmapId = db.BitmapId,
            ColorId = db.ColorId,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
            Surcharges = db.Surcharges.AsQueryable().Select(MaterialGroupSurchargeMapper.FromDBToDTO).ToList()
        };
    }
}
