/*
 * Maps only the key and document number of the ODLN table, registered as a read-only deliveries
 * permission resource.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Delivery;

[Table("ODLN")]
            [PermissionResource("deliveries", Category = "Documents", Module = "Logistics", ReadOnly = true)]
internal class DeliveryDB
{
    [System.ComponentModel.DataAnnotations.Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }
    [Column("DocNum")]
    public int? DocNum { get; set; }

}
