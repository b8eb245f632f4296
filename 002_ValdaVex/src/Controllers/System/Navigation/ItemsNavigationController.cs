using BeasBusiness.Models.Item;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for items.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/items")]
    [Tags("Navigation")]
    public class ItemsNavigationController : BaseNavigationController<ItemDto>
    {
        private readonly IItemsRepository itemsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemsNavigationController"/> class.
        /// </summary>
        /// <param name="itemsService">The items repository.</param>
        public ItemsNavigationController(IItemsRepository itemsService)
        {
            this.itemsService = itemsService;
        }

        /// <summary>
        /// Gets the base query for items of type I, L or T.
        /// </summary>
        /// <returns>The queryable of items.</returns>
        protected override IQueryable<ItemDto> GetQuery()
        {
            // Only item types I, L and T take part in navigation. Items of any other type are
            // treated as absent, and every query built on GetQuery inherits this filter.
            return itemsService.Get().Where(x => x.ItemType == "I" || x.ItemType == "L" || x.ItemType == "T");
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the item code as the key.</returns>
        protected override Expression<Func<ItemDto, string>> GetKeySelector()
        {
            // The item code alone identifies an item here. Because it is a string, codes are
            // compared as text, not as numbers.
            return x => x.ItemCode;
        }
    }
}
