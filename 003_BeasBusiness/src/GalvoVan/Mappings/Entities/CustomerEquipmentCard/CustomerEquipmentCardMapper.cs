/*
 * Projects customer equipment card rows into DTOs as an expression tree that a LINQ provider can
 * translate. It copies the identifiers, customer and item details, both serial numbers and the
 * status unchanged, with no trimming or defaulting.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CustomerEquipmentCard;

namespace BeasBusiness.Mappings.Entities.CustomerEquipmentCard
{
    internal static class CustomerEquipmentCardMapper
    {
        public static readonly Expression<Func<CustomerEquipmentCardDB, CustomerEquipmentCardDto>> FromDbToDto = db =>
            new CustomerEquipmentCardDto
            {
                EquipmentId = db.EquipmentId,
                CustomerCode = db.CustomerCode,
                CustomerName = db.CustomerName,
                ItemCode = db.ItemCode,
                ItemName = db.ItemName,
                ManufacturerSerialNumber = db.ManufacturerSerialNumber,
                InternalSerialNumber = db.InternalSerialNumber,
                Status = db.Status
            };
    }
}
