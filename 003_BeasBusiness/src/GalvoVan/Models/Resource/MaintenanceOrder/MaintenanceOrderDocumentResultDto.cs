/*
 * Document number plus an ItemsWithoutBom list that starts empty, not null.
 */
using System.Collections.Generic;

namespace BeasBusiness.Models.Resource.MaintenanceOrder
{
    public class MaintenanceOrderDocumentResultDto
    {
        public int DocumentNumber { get; set; }

        public List<string> ItemsWithoutBom { get; set; } = new();
    }
}
