/*
 * Exposes items as a read-only query over the database, and sends every write to the SAP Service
 * Layer rather than to the database. CreateAsync, CreateQuickAsync and UpdateAsync post or patch
 * SAP first, then read the item back through Get, so the returned DTO is the stored row.
 * CreateAsync and UpdateAsync build their request through BuildSapBody, and UpdateAsync first
 * checks the breakdown facets against the stored values. DeleteAsync only calls SAP.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item;
using BeasBusiness.Models.Item;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.Items
{
    public partial class ItemsService : IItemsRepository
    {
        /// <summary>
        /// Untracked projection through the item mapper; the other methods reuse it to read an item
        /// back after a SAP call.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Item.ItemDto> Get() => beasContext.Items.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        private readonly ISapServiceLayerClient sapClient;

        public ItemsService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
        {
            this.beasContext = beasContext;
            this.sapClient = sapClient;
        }

        /// <summary>
        /// Resolves to null when no item has exactly this code.
        /// </summary>
        public Task<ItemDto?> GetByKeyAsync(string itemCode)
        {
            return Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode);
        }

        public async Task<ItemDto> CreateAsync(ItemDto dto, string sapSessionId)
        {
            var domain = ItemMapper.FromDtoToDomain(dto);
            domain.Validate();

            var sapBody = BuildSapBody(domain);

            // A blank ItemCode is not sent; the code is then taken from SAP's response.
            if (string.IsNullOrWhiteSpace(dto.ItemCode))
            {
                sapBody.Remove("ItemCode");
            }

            string itemCode;

            using (var doc = await sapClient.PostAndReadAsync(
                "Items",
                sapBody,
                sapSessionId
            ))
            {
                // An ItemCode in SAP's response wins; otherwise the submitted code is used, or an
                // empty string when both are missing.
                itemCode = doc.RootElement.TryGetProperty("ItemCode", out var codeEl)
                    ? codeEl.GetString() ?? string.Empty
                    : dto.ItemCode ?? string.Empty;
            }

            // First throws InvalidOperationException when no row with the resolved code can be
            // read back.
            return Get().First(x => x.ItemCode == itemCode);
        }

        /// <summary>
        /// Creates an item from just a code and a name; every other field is left to SAP's defaults.
        /// </summary>
        public async Task<ItemDto> CreateQuickAsync(string itemCode, string itemName, string sapSessionId)
        {
            var sapBody = new Dictionary<string, object>
            {
                ["ItemCode"] = itemCode,
                ["ItemName"] = itemName
            };

            // Nothing is read from the response, so the item is looked up under the code that was
            // passed in.
            await sapClient.PostAsync(
                "Items",
                sapBody,
                sapSessionId
            );

            return Get().First(x => x.ItemCode == itemCode);
        }

        public async Task<ItemDto> UpdateAsync(string itemCode, ItemDto dto, string sapSessionId)
        {
            // Unlike CreateAsync, the whole domain object is not validated here; only the
            // breakdown facets are, and only when they change.
            var domain = ItemMapper.FromDtoToDomain(dto);

            // Validate the breakdown facets against the item's current values.
            await ValidateBreakdownAsync(itemCode, domain);

            var sapBody = BuildSapBody(domain);

            // Neither ItemCode nor Series is sent on PATCH.
            sapBody.Remove("ItemCode");
            sapBody.Remove("Series");

            // Single quotes are doubled inside the key literal, so A'B is addressed as
            // Items('A''B'); a null code becomes Items('').
            await sapClient.PatchAsync("Items('" + (itemCode ?? "").Replace("'", "''") + "')", sapBody, sapSessionId);

            return Get().First(x => x.ItemCode == itemCode);
        }

        /// <summary>
        /// Validates the submitted breakdown facets against the item's effective values.
        /// A facet the payload leaves unset keeps its current value; nothing is checked
        /// when the effective values equal the current ones.
        /// </summary>
        private async Task ValidateBreakdownAsync(string itemCode, ItemDomain domain)
        {
            // With neither facet in the payload there is nothing to change, so the database is not
            // read.
            if (domain.ProcurementMethod == null && domain.Disposition == null)
            {
                return;
            }

            // A missing item yields an empty ItemDomain, so both current facets are null.
            var current = await beasContext.Items
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => new ItemDomain
                {
                    ProcurementMethod = x.ProcurementMethod,
                    Disposition = x.Disposition
                })
                .FirstOrDefaultAsync() ?? new ItemDomain();

            // If the payload sets ProcurementMethod and leaves Disposition null, the new method is
            // paired with the stored disposition and validated as it will be saved.
            var effective = new ItemDomain
            {
                ProcurementMethod = domain.ProcurementMethod ?? current.ProcurementMethod,
                Disposition = domain.Disposition ?? current.Disposition
            };

            // Resubmitting the stored values skips validation, so an unchanged combination is
            // accepted even if Validate would reject it.
            if (effective.ProcurementMethod == current.ProcurementMethod
                && effective.Disposition == current.Disposition)
            {
                return;
            }

            effective.Validate();
        }

        private Dictionary<string, object> BuildSapBody(ItemDomain domain)
        {
            var sapBody = ItemMapper.BuildSapSLRequest(domain);

            // Keys are translated to the item's user-field column names.
            return SapUserFieldColumnMap.Translate<Models.Item.ItemDB>(beasContext, sapBody);
        }

        public async Task DeleteAsync(string itemCode, string sapSessionId)
        {
            // Uses the same key quoting as UpdateAsync; no database row is touched here.
            await sapClient.DeleteAsync("Items('" + (itemCode ?? "").Replace("'", "''") + "')", sapSessionId);
        }
    }
}
