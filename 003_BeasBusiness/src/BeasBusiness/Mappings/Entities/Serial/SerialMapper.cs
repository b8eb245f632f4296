/*
 * Maps serial master rows to DTOs and turns a DTO back into a field dictionary for an update
 * request. The projection fills the DTO, and BuildSapSLRequest reads the editable DTO fields,
 * blanks null text and formats dates through ToSapDate.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.Serial;

namespace BeasBusiness.Mappings.Entities.Serial
{
    internal static class SerialMapper
    {
        /// <summary>
        /// Maps the serial master row; ItemName is left to the caller.
        /// </summary>
        public static readonly Expression<Func<SerialNumberDB, SerialDto>> FromDbToDto = webRequest => new SerialDto
        {
            AbsEntry = webRequest.AbsEntry,
            ItemCode = webRequest.ItemCode ?? "",
            DistNumber = webRequest.DistNumber ?? "",
            SysNumber = webRequest.SysNumber ?? 0,
            Status = webRequest.Status,
            Version = webRequest.Version,
            ManufacturerSerial = webRequest.MnfSerial,
            LotNumber = webRequest.LotNumber,
            Location = webRequest.Location,
            Notes = webRequest.Notes,
            AdmissionDate = webRequest.InDate,
            ManufacturingDate = webRequest.MnfDate,
            ExpirationDate = webRequest.ExpDate,
            GuaranteeStart = webRequest.GrntStart,
            GuaranteeEnd = webRequest.GrntExp,
            CreateDate = webRequest.CreateDate
        };

        /// <summary>
        /// Only the editable attribute fields are sent; AbsEntry, ItemCode, DistNumber, SysNumber,
        /// Status and CreateDate are not part of the payload.
        /// </summary>
        public static Dictionary<string, object> BuildSapSLRequest(this SerialDto dto)
        {

            // Text fields fall back to an empty string, so they are always present. Only the five
            // dates can be null here, and the filter below drops those keys. For example, a
            // missing ExpirationDate leaves that key out rather than sending it as null.
            var payload = new Dictionary<string, object?>
            {
                ["MfrSerialNo"] = dto.ManufacturerSerial ?? "",
                ["LotNumber"] = dto.LotNumber ?? "",
                ["Location"] = dto.Location ?? "",
                ["Details"] = dto.Notes ?? "",
                ["AdmissionDate"] = ToSapDate(dto.AdmissionDate),
                ["ManufacturingDate"] = ToSapDate(dto.ManufacturingDate),
                ["ExpirationDate"] = ToSapDate(dto.ExpirationDate),
                ["MfrWarrantyStart"] = ToSapDate(dto.GuaranteeStart),
                ["MfrWarrantyEnd"] = ToSapDate(dto.GuaranteeEnd),
                ["U_beas_ver"] = dto.Version ?? ""
            }
                .Where(kvp => kvp.Value != null)!
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)!;

            return payload!;
        }

        /// <summary>
        /// Uses the fixed yyyy-MM-dd pattern and drops the time of day; a null date yields null,
        /// which marks the key for removal above.
        /// </summary>
        private static string? ToSapDate(DateTime? date) => date?.ToString("yyyy-MM-dd");
    }
}
