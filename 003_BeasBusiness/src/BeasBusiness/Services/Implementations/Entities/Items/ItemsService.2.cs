/*
 * Creates, updates and deletes items by sending requests to the SAP Service Layer through
 * sapClient, then returns the item as read back through Get() by its code. CreateAsync and
 * BuildSapBody turn the DTO into a domain object and then a Service Layer request, whose keys
 * SapUserFieldColumnMap.Translate adjusts using beasContext. CreateQuickAsync sends only the code
 * and the name. Every write uses the caller's sapSessionId, and the read-back runs only after the
 * SAP call has completed.
 */
using BeasBusiness.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BeasBusiness.Services.Repositories.Entities;
using System.Text.Json;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Models.Item;
using BeasBusiness.Mappings.Entities.Item;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items
{
    public partial class ItemsService : IItemsRepository
    {
        private readonly BeasDbContext beasContext;       
        private readonly ISapServiceLayerClient sapClient;


        public ItemsService( BeasDbContext beasContext, ISapServiceLayerClient sapClient)
        {
            this.beasContext = beasContext;            
            this.sapClient = sapClient;
        }

        /// <summary>
        /// Returns null when no item matches the code.
        /// </summary>
        public Task<ItemDto?> GetByKeyAsync(string itemCode)
        {
            return Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode);
        }

        public async Task<ItemDto> CreateAsync(ItemDto dto, string sapSessionId)
        {
            ItemDomain domain = ItemMapper.FromDtoToDomain(dto);
            Dictionary<string, object?> body = SapUserFieldColumnMap.Translate<ItemDB>(
                beasContext,
                ItemMapper.BuildSapSLRequest(domain));
            // A blank code is left out of the body. The code is then taken from the response's
            // ItemCode property, falling back to dto.ItemCode and finally to an empty string.
            if (string.IsNullOrWhiteSpace(dto.ItemCode))
                body.Remove("ItemCode");

            using var jsonDocument = await sapClient.PostAndReadAsync<Dictionary<string, object?>>(
                "Items",
                body,
                sapSessionId);

            string itemCode = jsonDocument.RootElement.TryGetProperty("ItemCode", out var icProp)
                ? icProp.GetString() ?? string.Empty
                : dto.ItemCode ?? string.Empty;
            // First throws InvalidOperationException when no item with the resolved code is found.
            return Get().First(x => x.ItemCode == itemCode);
        }

        public async Task<ItemDto> CreateQuickAsync(string itemCode, string itemName, string sapSessionId)
        {
            Dictionary<string, object?> body = new()
            {
                ["ItemCode"] = itemCode,
                ["ItemName"] = itemName
            };

            await sapClient.PostAsync("Items", body, sapSessionId);

            return Get().First(x => x.ItemCode == itemCode);
        }

        public async Task<ItemDto> UpdateAsync(string itemCode, ItemDto dto, string sapSessionId)
        {
            Dictionary<string, object?> body = BuildSapBody(dto);
            // ItemCode and Series are never sent in a PATCH, because the target item is named by
            // the key in the URL.
            body.Remove("ItemCode");
            body.Remove("Series");

            await sapClient.PatchAsync(
                $"Items('{itemCode?.Replace("'", "''")}')",
                body,
                sapSessionId
            );

            return Get().First(x => x.ItemCode == itemCode);
        }

        private Dictionary<string, object?> BuildSapBody(ItemDto dto)
        {
            ItemDomain domain = ItemMapper.FromDtoToDomain(dto);
            return SapUserFieldColumnMap.Translate<ItemDB>(
                beasContext,
                ItemMapper.BuildSapSLRequest(domain));
        }

        public async Task DeleteAsync(string itemCode, string sapSessionId)
        {
            await sapClient.DeleteAsync(
                $"Items('{itemCode?.Replace("'", "''")}')", sapSessionId);
        }
    }
}
