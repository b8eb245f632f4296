using BeasBusiness.Models.Item;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for items
/// </summary>
[ApiController]
[Route("api/system/navigation/items")]
[Tags("Navigation")]
public class ItemsNavigationController : BaseNavigationController<ItemDto>
{
    /// <summary>
    /// The base class does the navigation, and this controller only supplies the query and ItemCode
    /// as the string key that sets the order.
    /// </summary>
    private readonly IItemsRepository itemsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemsNavigationController"/> class.
    /// </summary>
    /// <param name="itemsService">The items service.</param>
    public ItemsNavigationController(IItemsRepository itemsService)
    {
        this.itemsService = itemsService;
    }

    /// <inheritdoc/>
    protected override IQueryable<ItemDto> GetQuery() => this.itemsService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<ItemDto, string>> GetKeySelector() => x => x.ItemCode;
}
