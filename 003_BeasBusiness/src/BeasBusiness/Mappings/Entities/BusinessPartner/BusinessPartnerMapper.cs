/*
 * Builds a BusinessPartnerDto from a BusinessPartnerDB record by copying every field straight
 * across. The group name is passed in separately by the caller instead of being read from the
 * record.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BusinessPartner;

namespace BeasBusiness.Mappings.Entities.BusinessPartner
{
    internal static partial class BusinessPartnerMapper
    {
        /// <summary>
        /// A null db throws NullReferenceException on the first property read. A null groupName is
        /// stored as null.
        /// </summary>
        internal static BusinessPartnerDto ToDto(
            BusinessPartnerDB db,
            string groupName)
        {
            // Unlike the bin location mappers, nothing is trimmed or defaulted here, so null and
            // padded values pass through unchanged.
            return new BusinessPartnerDto
            {
                CardCode = db.CardCode,
                CardName = db.CardName,
                CardType = db.CardType,
                GroupName = groupName,
                Address = db.Address,
                ZipCode = db.ZipCode,
                MailAddres = db.MailAddres,
                MailZipCode = db.MailZipCode,
                City = db.City,
                Country = db.Country,
                Phone1 = db.Phone1,
                Phone2 = db.Phone2,
                Fax = db.Fax,
                EMail = db.EMail,
                Pager = db.Pager,
                Cellular = db.Cellular,
                Notes = db.Notes,
                FreeText = db.FreeText
            };
        }
    }
}
