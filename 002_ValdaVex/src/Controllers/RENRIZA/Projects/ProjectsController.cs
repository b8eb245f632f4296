/*
 * Exposes a single list endpoint for projects under api/renriza/Projects and returns the injected
 * IProjectsRepository query without running it, so it executes when the response is written.
 * Access is declared through RequirePermissionAny with ViewChanges over the projects, tools and
 * warehouse-rules areas.
 */
using ValdaVex.Controllers.RENRIZA;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.Projects;


[Route("api/renriza/Projects")]
[Microsoft.AspNetCore.Http.Tags("Projects")]
[RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.ViewChanges, "projects", "tools", "warehouse-rules")]
public class ProjectsController : BaseODataController
{
    private readonly IProjectsRepository projectsService;

    public ProjectsController(IProjectsRepository projectsService)
    {
        this.projectsService = projectsService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ProjectDto>> Get()
    {
        return Ok(this.projectsService.Get());
    }
}
