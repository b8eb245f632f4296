/*
 * Defines a projection from a routing header database row to its DTO. Every field is copied one to
 * one except the item code, which has its surrounding whitespace trimmed. Because the projection
 * is an expression tree rather than a delegate, a LINQ provider can translate it into the query
 * itself, or callers can compile it for use in memory.
 */
using BeasBusiness.Models.RoutingHeader;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.RoutingHeader
{
    internal static class RoutingHeaderMapper
    {
        /// <summary>
        /// Only ItemCode is trimmed. ForItemCode, MatchCode and the other text fields keep whatever
        /// padding they have in storage, so a caller that compares ItemCode with ForItemCode must
        /// allow for that difference.
        /// </summary>
        public static readonly Expression<Func<RoutingHeaderDB, RoutingHeaderDto>> FromDbToDto = db => new RoutingHeaderDto
        {
            ItemCode = db.ItemCode.Trim(),
            ForItemCode = db.ForItemCode,
            MatchCode = db.MatchCode,
            Type = db.Type,
            Description = db.Description,
            Remarks = db.Remarks,
            ColorId = db.ColorId,
            BitmapName = db.BitmapName,
            RevisionLevel = db.RevisionLevel,
            Version = db.Version,
            Status = db.Status,
            CanModify = db.CanModify,
            Release = db.Release,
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
}
