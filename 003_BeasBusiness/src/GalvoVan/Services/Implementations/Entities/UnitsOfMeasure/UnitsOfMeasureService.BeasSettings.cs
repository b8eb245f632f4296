using BeasBusiness.Models.UnitOfMeasure;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UnitsOfMeasure;

public partial class UnitsOfMeasureService
{
    /// <summary>
    /// Projects SAP units (OUOM) and joins the stored calculation parameters of the mirror row by
    /// unit code. A unit without a mirror row keeps the default Decimals (2) and no texts or
    /// rounding; its audit fields stay empty.
    /// </summary>
    private IQueryable<UnitOfMeasureDto> WithBeasSettings(IQueryable<UnitOfMeasureSapDB> sapSet) =>
        from sap in sapSet
        join beas in beasContext.UnitsOfMeasureBeas.AsNoTracking() on sap.UomCode equals beas.UomCode into mirrors
        from beas in mirrors.DefaultIfEmpty()
        select new UnitOfMeasureDto
        {
            UomCode = sap.UomCode.Trim(),
            UomEntry = sap.UomEntry,
            UomName = sap.UomName,
            Locked = sap.Locked,
            Length1 = sap.Length1,
            Width1 = sap.Width1,
            Height1 = sap.Height1,
            Volume = sap.Volume,
            Weight1 = sap.Weight1,
            TextSingular = beas != null ? beas.TextSingular : null,
            TextPlural = beas != null ? beas.TextPlural : null,
            Decimals = beas != null ? beas.Decimals : DefaultDecimals,
            MrpRoundingType = beas != null ? beas.MrpRoundingType : null,
            MrpRoundingDecimals = beas != null ? beas.MrpRoundingDecimals : null,
            BomRoundingType = beas != null ? beas.BomRoundingType : null,
            BomRoundingDecimals = beas != null ? beas.BomRoundingDecimals : null,
            CreatedTimestamp = beas != null ? beas.CreatedTimestamp : null,
            CreatedUser = beas != null ? beas.CreatedUser : null,
            ModifiedTimestamp = beas != null ? beas.ModifiedTimestamp : null,
            ModifiedUser = beas != null ? beas.ModifiedUser : null,
        };
}
