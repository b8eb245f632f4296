using System.Linq.Expressions;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.Serial;

namespace BeasBusiness.Mappings.Entities.Serial
{
    internal static class SerialMapper
    {
        /// <summary>
        /// Maps no fields, so every projected SerialDto carries only its default values.
        /// </summary>
        public static readonly Expression<Func<SerialNumberDB, SerialDto>> FromDbToDto = webRequest => new SerialDto
        {
        };

        /// <summary>
        /// Null strings are sent as "" while missing dates become null and are dropped, so a date
        /// is only sent when it has a value.
        /// </summary>
        public static Dictionary<string, object> BuildSapSLRequest(SerialDto dto)
        {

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
                ["MFrWarrantyEnd"] = ToSapDate(dto.GuaranteeEnd),
                ["U_beas_ver"] = dto.Version ?? ""
            }
                .Where(kvp => kvp.Value != null)!
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)!;

            return payload!;
        }

        /// <summary>
        /// Date only, in ISO form, e.g. 2024-03-05; any time of day is discarded.
        /// </summary>
        private static string? ToSapDate(DateTime? date) => date?.ToString("yyyy-MM-dd");
    }
}
