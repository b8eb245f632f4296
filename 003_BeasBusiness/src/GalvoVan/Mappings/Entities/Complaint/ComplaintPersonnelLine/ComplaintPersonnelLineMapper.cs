/*
 * Converts complaint personnel lines between the database entity, the DTO and the domain object.
 * It follows the same read path as the complaint mapper, an expression inside the query followed
 * by an in-memory step to the domain object, and the same write path from domain object to entity.
 * Every field is copied unchanged. The only difference between the shapes is that the column
 * PersonnelCode is named Personnel on the DTO.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;

namespace BeasBusiness.Mappings.Entities.Complaint.ComplaintPersonnelLine
{
    internal static class ComplaintPersonnelLineMapper
    {
        /// <summary>
        /// Kept as an expression tree, like ComplaintMapper.FromDbToDto, so it can serve as a query
        /// projection; only plain member reads belong inside it.
        /// </summary>
        public static readonly Expression<Func<ComplaintPersonnelLineDB, ComplaintPersonnelLineDto>> FromDbToDto =
            db => new ComplaintPersonnelLineDto
            {
                // BK
                ComplaintId = db.ComplaintId,

                // COMPLAINT
                PositionId = db.PositionId,

                // OHEM
                Personnel = db.PersonnelCode,

                // RES
                InfoText = db.InfoText,

                // CMS2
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
        public static ComplaintPersonnelLineDomain FromDtoToDomain(ComplaintPersonnelLineDto dto)
            => new ComplaintPersonnelLineDomain
            {
                // BK
                ComplaintId = dto.ComplaintId,

                // COMPLAINT                
                PositionId = dto.PositionId,

                // OHEM
                PersonnelCode = dto.Personnel,

                // RES
                InfoText = dto.InfoText,

                // CMS2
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
        public static ComplaintPersonnelLineDB FromDomainToDb(ComplaintPersonnelLineDomain domain)
            => new ComplaintPersonnelLineDB
            {
                // BK
                ComplaintId = domain.ComplaintId,

                // COMPLAINT                
                PositionId = domain.PositionId,

                // OHEM
                PersonnelCode = domain.PersonnelCode,

                // RES
                InfoText = domain.InfoText,

                // CMS2
                SharePercent = domain.SharePercent,

                // UDF
                Udf1 = domain.Udf1,
                Udf2 = domain.Udf2,
                Udf3 = domain.Udf3,
                Udf4 = domain.Udf4

            };

    }
}
