using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views;

/// <summary>Base class for view controllers that serve non-OData list endpoints
/// under api/views.</summary>
[ApiController]
[Route("api/views")]
public class BaseViewController : ControllerBase
{
}
