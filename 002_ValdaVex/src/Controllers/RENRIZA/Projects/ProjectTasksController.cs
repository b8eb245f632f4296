/*
 * Gives read-only access to project tasks, either as the full queryable set or as a single task
 * found by integer key, both served by the injected repository. The class attribute lists View on
 * projects and on work-orders as alternatives.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Projects;

/// <summary>
/// RENRIZA API controller for ProjectTasks management.
/// </summary>
[Route("api/renriza/ProjectTasks")]
[Tags("ProjectTasks")]
[RequirePermissionAny(AccessLevel.View, "projects", "work-orders")]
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
        // Returned as an unenumerated query.
        return Ok(projectTasksService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ProjectTaskDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProjectTaskDto>> Get([FromRoute] int key)
    {
        var entity = await projectTasksService.GetByKeyAsync(key);
        // A null lookup becomes a 404 whose detail labels the key Prjuid, so key 15 reports Prjuid
        // 15.
        if (entity == null)
            return RENRIZANotFound("Project Task", ("Prjuid", key));

        return Ok(entity);
    }
}
