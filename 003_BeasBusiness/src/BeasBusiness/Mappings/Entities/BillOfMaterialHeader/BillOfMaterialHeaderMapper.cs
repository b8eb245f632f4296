/*
 * Projects a bill of material header database row into its DTO as an expression tree, so it can be
 * passed to a LINQ query provider as a select projection or compiled for in-memory use. Every
 * field is copied unchanged except ItemCode, which is trimmed.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BillOfMaterialHeader;

namespace BeasBusiness.Mappings.Entities.BillOfMaterialHeader;

internal static class BillOfMaterialHeaderMapper
{
    /// <summary>
    /// Because this is an Expression rather than a delegate, objects must call Compile() before
    /// invoking it. ItemCode "A100  " becomes "A100". The ! only silences the compiler's null
    /// warning, so a null ItemCode makes Trim throw NullReferenceException when the compiled form
    /// runs in memory.
    /// </summary>
    public static readonly Expression<Func<BillOfMaterialHeaderDB, BillOfMaterialHeaderDto>> FromDbToDto =
        db => new BillOfMaterialHeaderDto
        {
            ItemCode = db.ItemCode!.Trim(),
            Typ = db.Typ,
            Description = db.Description,
            ForItemCode = db.ForItemCode,
            MatchCode = db.MatchCode,
            Remarks = db.Remarks,
            ColorId = db.ColorId,
            BitmapName = db.BitmapName,
            Znr = db.Znr,
            RoutingId = db.RoutingId,
            Version = db.Version,
            RevisionLevel = db.RevisionLevel,
            Status = db.Status,
            Release = db.Release,
            CanModify = db.CanModify,
            ReleasePersName = db.ReleasePersName,
            ReleaseStationId = db.ReleaseStationId,
            ReleaseDate = db.ReleaseDate,
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            Block = db.Block,
            BlockReason = db.BlockReason,
            BlockName = db.BlockName,
            BlockDate = db.BlockDate,
            AccessGroup = db.AccessGroup,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            UDF5 = db.UDF5,
            UDF6 = db.UDF6,
            UDF7 = db.UDF7,
            UDF8 = db.UDF8,
            UDF9 = db.UDF9,
            UDF10 = db.UDF10,
            UDF11 = db.UDF11,
            UDF12 = db.UDF12,
            UDF13 = db.UDF13,
            UDF14 = db.UDF14,
            UDF15 = db.UDF15,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
