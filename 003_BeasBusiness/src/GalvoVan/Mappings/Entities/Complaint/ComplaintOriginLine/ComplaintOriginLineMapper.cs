/*
 * Converts complaint origin lines between the database entity, the DTO and the domain object. It
 * follows the same read path as the complaint mapper, an expression inside the query followed by
 * an in-memory step to the domain object, and the same write path from domain object to entity.
 * Every field is copied unchanged. The only difference between the shapes is that the code column
 * ComplaintOriginCode is named ComplaintOrigin on the DTO.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;

namespace BeasBusiness.Mappings.Entities.Complaint.ComplaintOriginLine
{
    internal static class ComplaintOriginLineMapper
    {
        /// <summary>
        /// Kept as an expression tree, like ComplaintMapper.FromDbToDto, so it can serve as a query
        /// projection; only plain member reads belong inside it.
        /// </summary>
        public static readonly Expression<Func<ComplaintOriginLineDB, ComplaintOriginLineDto>> FromDbToDto =
            db => new ComplaintOriginLineDto
            {
                // BK
                ComplaintId = db.ComplaintId,

                // COMPLAINT
                PositionId = db.PositionId,

                // UDP
                ComplaintOrigin = db.ComplaintOriginCode,

                // RES
                InfoText = db.InfoText,

                // CMS4
                SharePercent = db.SharePercent,

                // UDF
                Udf1 = db.Udf1,
                Udf2 = db.Udf2,
                Udf3 = db.Udf3,
                Udf4 = db.Udf4,
            };

        /// <summary>
        /// SharePercent is passed through as given, with no range check and no total across lines;
        /// a null dto throws NullReferenceException.
        /// </summary>
        public static ComplaintOriginLineDomain FromDtoToDomain(ComplaintOriginLineDto dto)
            => new ComplaintOriginLineDomain
            {
                // BK
                ComplaintId = dto.ComplaintId,

                // COMPLAINT                
                PositionId = dto.PositionId,

                // UDP
                ComplaintOriginCode = dto.ComplaintOrigin,

                // RES
                InfoText = dto.InfoText,

                // CMS4
                SharePercent = dto.SharePercent,

                // UDF
                Udf1 = dto.Udf1,
                Udf2 = dto.Udf2,
                Udf3 = dto.Udf3,
                Udf4 = dto.Udf4
            };
        /// <summary>
        /// ComplaintId and PositionId are copied as they are, so the caller must set them to match
        /// the complaint this line belongs to.
        /// </summary>
        public static ComplaintOriginLineDB FromDomainToDb(ComplaintOriginLineDomain domain)
            => new ComplaintOriginLineDB
            {
                // BK
                ComplaintId = domain.ComplaintId,

                // COMPLAINT                
                PositionId = domain.PositionId,

                // UDP
                ComplaintOriginCode = domain.ComplaintOriginCode,

                // RES
                InfoText = domain.InfoText,

                // CMS4
                SharePercent = domain.SharePercent,

                // UDF
                Udf1 = domain.Udf1,
                Udf2 = domain.Udf2,
                Udf3 = domain.Udf3,
                Udf4 = domain.Udf4

            };

    }
}
