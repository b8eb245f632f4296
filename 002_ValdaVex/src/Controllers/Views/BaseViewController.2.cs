/*
 * Empty controller base carrying the ApiController attribute and the api/views route.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views;

[ApiController]
[Route("api/views")]
public class BaseViewController : ControllerBase
{
}
