/*
 * Converts production type records between a database row, a DTO and a domain object. FromDbToDto
 * is an expression tree, so it can be compiled or given to a LINQ provider as a query projection.
 * It trims Code, turns null numeric columns into 0, and turns blank code columns into null.
 * FromDtoToDomain builds a domain object from a DTO, and ApplyDomainToDb writes a domain object
 * onto an existing row, so the two methods chain DTO → domain → row. Code and the created/modified
 * audit fields are never carried from the DTO into the domain object or from there onto the row.
 */
using BeasBusiness.Models.ProductionType;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ProductionType
{
    /// <summary>
    /// Mapping für ProductionTypeDB ↔ ProductionTypeDto
    /// </summary>
    internal static class ProductionTypeMapper
    {
        /// <summary>
        /// Each optional code column is trimmed, and an empty or whitespace-only value becomes
        /// null. For example, "  A1 " becomes "A1" and "   " becomes null. In memory, this
        /// conditional form gives the same result as CodeOrNull.
        /// </summary>
        public static readonly Expression<Func<ProductionTypeDB, ProductionTypeDto>> FromDbToDto =
            db => new ProductionTypeDto
            {
                Code = db.Code.Trim(),
                Description = db.Description,

                TimeCalculate = db.TimeCalculate ?? 0,
                Locked = db.Locked ?? 0,
                OverheadCosts = db.OverheadCosts ?? 0,
                WipDiff = db.WipDiff ?? 0,
                PlanningOrder = db.PlanningOrder ?? 0,

                BitmapClose = db.BitmapClose,
                BitmapLock = db.BitmapLock,
                ColorNumber = db.ColorNumber,

                Invisible = db.Invisible ?? 0,
                EditInWorkOrder = db.EditInWorkOrder ?? 0,
                ProjectOrder = db.ProjectOrder ?? 0,

                ProductionValuation = db.ProductionValuation == null || db.ProductionValuation.Trim() == "" ? null : db.ProductionValuation.Trim(),
                ProductionValuation2 = db.ProductionValuation2 == null || db.ProductionValuation2.Trim() == "" ? null : db.ProductionValuation2.Trim(),

                PostingPriceMethod = db.PostingPriceMethod == null || db.PostingPriceMethod.Trim() == "" ? null : db.PostingPriceMethod.Trim(),

                ExpandAll = db.ExpandAll ?? 0,
                PostInPrice = db.PostInPrice ?? 0,
                PostInBatchManually = db.PostInBatchManually ?? 0,

                ProductionPostingType = db.ProductionPostingType == null || db.ProductionPostingType.Trim() == "" ? null : db.ProductionPostingType.Trim(),

                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,

                CanCreateForLockedVersion = db.CanCreateForLockedVersion ?? 0,

                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// Builds a new domain object from the DTO's values, with no null defaults applied here.
        /// The four code fields pass through CodeOrNull again, so a DTO not built by FromDbToDto
        /// also yields trimmed, non-blank codes. Code and the audit fields are not copied.
        /// </summary>
        public static ProductionTypeDomain FromDtoToDomain(ProductionTypeDto dto)
        {
            return new ProductionTypeDomain
            {
                Description = dto.Description,
                TimeCalculate = dto.TimeCalculate,
                Locked = dto.Locked,
                OverheadCosts = dto.OverheadCosts,
                WipDiff = dto.WipDiff,
                PlanningOrder = dto.PlanningOrder,

                BitmapClose = dto.BitmapClose,
                BitmapLock = dto.BitmapLock,
                ColorNumber = dto.ColorNumber,

                Invisible = dto.Invisible,
                EditInWorkOrder = dto.EditInWorkOrder,
                ProjectOrder = dto.ProjectOrder,

                ProductionValuation = CodeOrNull(dto.ProductionValuation),
                ProductionValuation2 = CodeOrNull(dto.ProductionValuation2),

                PostingPriceMethod = CodeOrNull(dto.PostingPriceMethod),

                ExpandAll = dto.ExpandAll,
                PostInPrice = dto.PostInPrice,
                PostInBatchManually = dto.PostInBatchManually,

                ProductionPostingType = CodeOrNull(dto.ProductionPostingType),

                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,

                CanCreateForLockedVersion = dto.CanCreateForLockedVersion
            };
        }

        /// <summary>
        /// Overwrites the row's editable columns in place. Code and the created/modified columns
        /// are left as they were loaded. Description, bitmap, color and UDF values are written as
        /// given, including null.
        /// </summary>
        public static void ApplyDomainToDb(ProductionTypeDomain domain, ProductionTypeDB db)
        {
            db.Description = domain.Description;

            db.TimeCalculate = domain.TimeCalculate;
            db.Locked = domain.Locked;
            db.OverheadCosts = domain.OverheadCosts;
            db.WipDiff = domain.WipDiff;
            db.PlanningOrder = domain.PlanningOrder;

            db.BitmapClose = domain.BitmapClose;
            db.BitmapLock = domain.BitmapLock;
            db.ColorNumber = domain.ColorNumber;

            db.Invisible = domain.Invisible;
            db.EditInWorkOrder = domain.EditInWorkOrder;
            db.ProjectOrder = domain.ProjectOrder;

            db.ProductionValuation = domain.ProductionValuation;
            db.ProductionValuation2 = domain.ProductionValuation2;

            db.PostingPriceMethod = domain.PostingPriceMethod;

            db.ExpandAll = domain.ExpandAll;
            db.PostInPrice = domain.PostInPrice;
            db.PostInBatchManually = domain.PostInBatchManually;

            db.ProductionPostingType = domain.ProductionPostingType;

            db.UDF1 = domain.UDF1;
            db.UDF2 = domain.UDF2;
            db.UDF3 = domain.UDF3;
            db.UDF4 = domain.UDF4;

            db.CanCreateForLockedVersion = domain.CanCreateForLockedVersion;
        }

        /// <summary>
        /// Returns the trimmed code, or null for null, empty or whitespace-only input. For example,
        /// " X " becomes "X" and "  " becomes null.
        /// </summary>
        private static string? CodeOrNull(string? code)
            => string.IsNullOrWhiteSpace(code) ? null : code.Trim();
    }
}
