/*
 * Publishes time operators as read-only master data: the single GET action returns the
 * repository's queryable, and no permission attribute is applied to the class.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.TimeOperators;

/// <summary>
/// TimeOperatorsController — read-only master data.
/// </summary>
[Route("api/renriza/TimeOperators")]
[Tags("Time Operators")]
public class TimeOperatorsController : BaseODataController
{
    private readonly ITimeOperatorsRepository _timeOperatorsRepository;

    public TimeOperatorsController(ITimeOperatorsRepository timeOperatorsRepository)
    {
        _timeOperatorsRepository = timeOperatorsRepository;
    }

    [HttpGet]
    public ActionResult<IQueryable<TimeOperatorDto>> Get()
    {
        // Handed to Ok without enumeration in this method.
        return Ok(_timeOperatorsRepository.Get());
    }
}
