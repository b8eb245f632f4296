/*
 * Offers a single read-only endpoint that lists projects as the repository's queryable set,
 * guarded by View on projects. It has no key lookup and no write actions.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Project;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Projects;

/// <summary>
/// RENRIZA API controller for Projects management.
/// </summary>
[Route("api/renriza/Projects")]
[Tags("Projects")]
[RequirePermission("projects", AccessLevel.View)]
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
        // The query is passed out unenumerated and runs only when it is enumerated.
        return Ok(projectsService.Get());
    }
}
