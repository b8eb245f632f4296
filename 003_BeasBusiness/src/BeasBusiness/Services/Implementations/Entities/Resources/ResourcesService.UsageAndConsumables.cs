using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        /// <summary>
        /// Runs three separate queries one after another on the same context; an unknown code gives
        /// an empty list, not null. Each block keeps its own database ordering, and the blocks are
        /// never sorted against each other.
        /// </summary>
        public async Task<List<ResourceUsageEntryDto>> GetUsageAsync(string code)
        {
            // 1) Операции каталога, ссылающиеся на ресурс
            var fromOperations = await beasContext.Operations
                .AsNoTracking()
                .Where(o => o.ResourceId == code)
                .OrderBy(o => o.Code)
                .Select(o => new { o.Code, o.Description })
                .ToListAsync();

            var operationLinks = fromOperations
                .Select(o => new ResourceUsageEntryDto
                {
                    Category = "OPERATION",
                    Context = null,  // операции каталога — прикладной контекст не используется, всегда null
                    Reference = o.Code,
                    Description = o.Description
                })
                .ToList();

            // 2) Routings деталей, привязанные к ресурсу через ResourceCode
            var fromItemRoutings = await beasContext.ItemRoutings
                .AsNoTracking()
                .Where(r => r.ResourceCode == code)
                .OrderBy(r => r.ItemCode)
                .ThenBy(r => r.PositionId)
                .Select(r => new { r.ItemCode, r.PositionId, r.OperationDescription })
                .ToListAsync();

            // PositionId is turned into text so all three categories share the string Reference
            // field; ordering was already done on the numeric value in the query, so position 10
            // still follows position 9.
            var itemRoutingLinks = fromItemRoutings
                .Select(r => new ResourceUsageEntryDto
                {
                    Category = "ITEM_ROUTING",
                    Context = r.ItemCode,
                    Reference = r.PositionId.ToString(),
                    Description = r.OperationDescription
                })
                .ToList();

            // 3) Routings производственных заказов, привязанные к ресурсу через ResourceId
            var fromWorkOrders = await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .Where(w => w.ResourceId == code)
                .OrderBy(w => w.DocEntry)
                .ThenBy(w => w.LineNumber)
                .ThenBy(w => w.PosId)
                .Select(w => new { w.DocEntry, w.LineNumber, w.PosId, w.Description })
                .ToListAsync();

            // Context packs the two-part work-order key as "DocEntry/LineNumber", e.g. DocEntry
            // 1502 and line 3 give "1502/3"; PosId goes to Reference, so a work-order entry is
            // identified only by Context and Reference together.
            var workOrderLinks = fromWorkOrders
                .Select(w => new ResourceUsageEntryDto
                {
                    Category = "WORK_ORDER",
                    // WorkOrderDocEntry/WorkOrderLineNumber — двухкомпонентный составной ключ заказа-маршрута: 
                    // склеиваем в один прикладной контекст, чтобы не добавлять еще 1 структуру для контекста из двух полей-чисел.
                    Context = $"{w.DocEntry}/{w.LineNumber}",
                    Reference = w.PosId.ToString(),
                    Description = w.Description
                })
                .ToList();

            // Собираем все ссылки в один список строго в порядке блоков OPERATION → ITEM_ROUTING → WORK_ORDER
            var result = new List<ResourceUsageEntryDto>(
                operationLinks.Count + itemRoutingLinks.Count + workOrderLinks.Count);

            // The append order fixes the output order OPERATION, then ITEM_ROUTING, then
            // WORK_ORDER; callers relying on grouped output depend on it.
            result.AddRange(operationLinks);
            result.AddRange(itemRoutingLinks);
            result.AddRange(workOrderLinks);

            return result;
        }

        /// <summary>
        /// Inner join: a consumable whose ItemCode has no row in Items is dropped from the result,
        /// and duplicate item codes in Items would repeat the consumable. Sorting runs after the
        /// join, so it orders by the item code carried into the DTO.
        /// </summary>
        public async Task<List<ResourceConsumableDto>> GetConsumablesAsync(string aplatzId)
        {
            // Список расходных материалов, привязанных к ресурсу с заданным APLATZ_ID,
            // с подтягиванием наименования материала из ITEMS
            return await beasContext.ResourceConsumables
                .AsNoTracking()
                .Where(c => c.AplatzId == aplatzId)
                .Join(beasContext.Items,
                    c => c.ItemCode,
                    i => i.ItemCode,
                    (c, i) => new ResourceConsumableDto
                    {
                        // Хвостовые пробелы CHAR-поля APLATZ_ID срезаются здесь
                        AplatzId = c.AplatzId.Trim(),
                        ItemCode = c.ItemCode,
                        ItemName = i.ItemName,
                        Info = c.Info
                    })
                .OrderBy(c => c.ItemCode)
                .ToListAsync();
        }
    }
}
