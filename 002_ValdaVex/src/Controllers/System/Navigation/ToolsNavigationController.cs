/*
 * Serves tool navigation under its route by handing the inherited navigation controller an
 * injected repository's query and a selector that takes each tool's Code as the string key.
 */
using BeasBusiness.Models.Tool;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/tools")]
[Tags("Navigation")]
public class ToolsNavigationController : BaseNavigationController<ToolDto>
{
    private readonly IToolsRepository toolsRepository;

    public ToolsNavigationController(IToolsRepository toolsRepository)
    {
        this.toolsRepository = toolsRepository;
    }

    protected override IQueryable<ToolDto> GetQuery() => toolsRepository.Get();

    protected override Expression<Func<ToolDto, string>> GetKeySelector() => x => x.Code;
}
