/*
 * Publishes time operators as a read-only queryable at api/renriza/TimeOperators, with no
 * permission attribute declared.
 */
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.TimeOperators;

[Route("api/renriza/TimeOperators")]
[Tags("Time Operators")]
public class TimeOperatorsController : BaseODataController
{
    private readonly ITimeOperatorsRepository timeOperatorsRepository;

    public TimeOperatorsController(ITimeOperatorsRepository timeOperatorsRepository)
    {
        this.timeOperatorsRepository = timeOperatorsRepository;
    }

    [HttpGet]
    public ActionResult<IQueryable<TimeOperatorDto>> Get()
    {
        // Nothing is filtered or materialized here; the repository's query is passed on as it is.
        return Ok(timeOperatorsRepository.Get());
    }
}
