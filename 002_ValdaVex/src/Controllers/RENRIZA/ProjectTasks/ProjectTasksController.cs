/*
 * Gives read-only HTTP access to project tasks under api/renriza/ProjectTasks by forwarding to the
 * injected IProjectTasksRepository. The class-level RequirePermissionAny lists ViewChanges with
 * both the projects and the work-orders areas. No action adds its own permission attribute, so the
 * list and the by-key lookup share that one requirement.
 */
using ValdaVex.Controllers.RENRIZA;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ProjectTasks;


[Route("api/renriza/ProjectTasks")]
[Microsoft.AspNetCore.Http.Tags("ProjectTasks")]
[RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.ViewChanges, "projects", "work-orders")]
public class ProjectTasksController : BaseODataController
{
    private readonly IProjectTasksRepository projectTasksService;

    public ProjectTasksController(IProjectTasksRepository projectTasksService)
    {
        this.projectTasksService = projectTasksService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProjectTaskDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProjectTaskDto>> Get()
    {
        // The query is handed out without being run and executes when the response is serialized.
        return Ok(this.projectTasksService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ProjectTaskDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProjectTaskDto>> Get([FromRoute] int key)
    {
        // A null result becomes a RENRIZA-style not-found carrying the PROJECT_TASK entity name and
        // the requested key.
        ProjectTaskDto? item = await this.projectTasksService.GetByKeyAsync(key);
        if (item == null)
        {
            return RENRIZANotFound("PROJECT_TASK", key);
        }
        
        return Ok(item);
    }
}
