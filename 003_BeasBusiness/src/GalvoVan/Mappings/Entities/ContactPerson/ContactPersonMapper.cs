/*
 * Projects contact person rows into DTOs as an expression tree, so a LINQ query provider can
 * translate the mapping instead of running it in memory.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ContactPerson;

namespace BeasBusiness.Mappings.Entities.ContactPerson
{
    internal static class ContactPersonMapper
    {
        /// <summary>
        /// Only the exact value "N" marks a contact inactive; when run in memory, any other value,
        /// including null, yields Active = true.
        /// </summary>
        public static readonly Expression<Func<ContactPersonDB, ContactPersonDto>> FromDbToDto = db =>
            new ContactPersonDto
            {
                Code = db.Code,
                CardCode = db.CardCode,
                Name = db.Name,
                Position = db.Position,
                Phone = db.Phone,
                MobilePhone = db.MobilePhone,
                Email = db.Email,
                Active = db.Active != "N"
            };
    }
}
