/*
 * Builds a serial number DTO from a serial row and its optional item master row, as an expression
 * tree usable in a query projection.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.SerialNumber;

namespace BeasBusiness.Mappings.Entities.SerialNumber
{
    internal static class SerialNumberMapper
    {
        /// <summary>
        /// With no item master row, ItemName, ProcurementMethod and DrawingNumber are null, while
        /// the serial fields still map.
        /// </summary>
        public static readonly Expression<Func<SerialNumberDB, ItemDB?, SerialNumberDto>> FromDbToDto = (serialDb, itemMaster) => new SerialNumberDto
        {
            AbsEntry = serialDb.AbsEntry,
            DistNumber = serialDb.DistNumber,
            ItemCode = serialDb.ItemCode,

            // From ITem Master
            ItemName = itemMaster != null ? itemMaster.ItemName : null,
            ProcurementMethod = itemMaster != null ? itemMaster.ProcurementMethod : null,
            DrawingNumber = itemMaster != null ? itemMaster.DrawingNumber : null,
            ManufacturerSerialNumber = serialDb.MnfSerial
        };
    }
}
