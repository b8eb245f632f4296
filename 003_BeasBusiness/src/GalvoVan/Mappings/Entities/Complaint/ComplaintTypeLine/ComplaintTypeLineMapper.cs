/*
 * Converts complaint type lines between the database entity, the DTO and the domain object. It
 * follows the same read path as the complaint mapper, an expression inside the query followed by
 * an in-memory step to the domain object, and the same write path from domain object to entity.
 * Every field is copied unchanged. The only difference between the shapes is that the code column
 * ComplaintTypeCode is named ComplaintType on the DTO.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;

namespace BeasBusiness.Mappings.Entities.Complaint.ComplaintTypeLine
{
    internal static class ComplaintTypeLineMapper
    {
        /// <summary>
        /// Kept as an expression tree so it can serve as a query projection; unlike the origin and
        /// personnel lines, it carries no SharePercent.
        /// </summary>
        public static readonly Expression<Func<ComplaintTypeLineDB, ComplaintTypeLineDto>> FromDbToDto =
            db => new ComplaintTypeLineDto
            {
                // BK
                ComplaintId = db.ComplaintId,

                // COMPLAINT
                PositionId = db.PositionId,

                // UDP
                ComplaintType = db.ComplaintTypeCode,

                // RES
                InfoText = db.InfoText,

                // UDF
                Udf1 = db.Udf1,
                Udf2 = db.Udf2,
                Udf3 = db.Udf3,
                Udf4 = db.Udf4,
            };

        /// <summary>
        /// Copies the DTO into a new domain object with no checks; a null dto throws
        /// NullReferenceException.
        /// </summary>
        public static ComplaintTypeLineDomain FromDtoToDomain(ComplaintTypeLineDto dto)
            => new ComplaintTypeLineDomain
            {
                // BK
                ComplaintId = dto.ComplaintId,

                // COMPLAINT                
                PositionId = dto.PositionId,

                // UDP
                ComplaintTypeCode = dto.ComplaintType,

                // RES
                InfoText = dto.InfoText,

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
        public static ComplaintTypeLineDB FromDomainToDb(ComplaintTypeLineDomain domain)
            => new ComplaintTypeLineDB
            {
                // BK
                ComplaintId = domain.ComplaintId,

                // COMPLAINT                
                PositionId = domain.PositionId,

                // UDP
                ComplaintTypeCode = domain.ComplaintTypeCode,

                // RES
                InfoText = domain.InfoText,

                // UDF
                Udf1 = domain.Udf1,
                Udf2 = domain.Udf2,
                Udf3 = domain.Udf3,
                Udf4 = domain.Udf4

            };
    }
}
