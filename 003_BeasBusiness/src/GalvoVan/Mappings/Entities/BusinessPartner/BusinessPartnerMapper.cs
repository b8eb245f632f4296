/*
 * Copies a business partner record field by field into a transfer object. The group name is not
 * read from the record; it comes in as a separate argument.
 */
using BeasBusiness.Models.BusinessPartner;

namespace BeasBusiness.Mappings.Entities.BusinessPartner;

internal static partial class BusinessPartnerMapper
{
    /// <summary>
    /// Values are copied as they are, with no trimming or conversion. A null groupName stays null
    /// in the result.
    /// </summary>
    internal static BusinessPartnerDto ToDto(BusinessPartnerDB db, string? groupName) => new()
    {
        CardCode = db.CardCode,
        CardName = db.CardName,
        CardType = db.CardType,
        GroupName = groupName,
        Address = db.Address,
        ZipCode = db.ZipCode,
        MailAddres = db.MailAddres,
        City = db.City,
        Country = db.Country,
        Phone1 = db.Phone1,
        Phone2 = db.Phone2,
        Fax = db.Fax,
        EMail = db.EMail,
        Pager = db.Pager,
        Cellular = db.Cellular,
        Notes = db.Notes
    };
}
