using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.RENRIZA.FactoryCalendar;

/// <summary>
/// <c>/api/renriza/FactoryCalendar</c> — the calendar day store: collection read, single-day read
/// and single-day update keyed by the date route segment.
/// </summary>
[Route("api/renriza/FactoryCalendar")]
[Tags("Factory Calendar")]
[RequirePermission("factory-calendar", AccessLevel.Read)]
public class FactoryCalendarController : BaseODataController
{
   private readonly IFactoryCalendarRepository factoryCalendarService;

   public FactoryCalendarController(IFactoryCalendarRepository factoryCalendarService)
   {
      this.factoryCalendarService = factoryCalendarService;
   }

   /// <summary>
   /// Collection read.
   /// </summary>
   [HttpGet]
   [ProducesResponseType(typeof(IQueryable<FactoryCalendarDto>), 200)]
   public ActionResult<IQueryable<FactoryCalendarDto>> Get()
   {
      return Ok(factoryCalendarService.Get());
   }

   /// <summary>
   /// Single read — the stored day, or 404 for a date the store does not hold.
   /// </summary>
   [HttpGet("{date:datetime}")]
   [ProducesResponseType(typeof(FactoryCalendarDto), 200)]
   [ProducesResponseType(404)]
   public async Task<ActionResult<FactoryCalendarDto>> GetByDate([FromRoute] DateTime date)
   {
      FactoryCalendarDto? dto = await factoryCalendarService.GetByKeyAsync(date);
      if (dto is null)
      {
         // The key is echoed as yyyy-MM-dd in the invariant culture so the not-found message does
         // not vary with server culture or carry a time part, e.g. 2025-03-07.
         return RENRIZANotFound("CALENDAR_DAY", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
      }

      return Ok(dto);
   }

   /// <summary>
   /// Update one day from the JSON body. Returns the updated row.
   /// </summary>
   [HttpPut("{date:datetime}")]
   [RequirePermission("factory-calendar", AccessLevel.Write)]
   [ProducesResponseType(typeof(FactoryCalendarDto), 200)]
   [ProducesResponseType(400)]
   [ProducesResponseType(404)]
   public async Task<ActionResult<FactoryCalendarDto>> PutByDate(
      [FromRoute] DateTime date,
      [FromBody] FactoryCalendarDto dto)
   {
      // The route date selects the day; the current user is passed separately for the change
      // record.
      FactoryCalendarDto updated = await factoryCalendarService.UpdateAsync(date, dto, GetCurrentUser());
      return Ok(updated);
   }
}

/// <summary>
/// <c>/api/renriza/FactoryCalendar/settings</c> — the fab-wide defaults singleton, serialized
/// through <see cref="RenrizaJsonOptions.PascalCase"/>.
/// </summary>
[ApiController]
[Route("api/renriza/FactoryCalendar/settings")]
[Tags("Factory Calendar")]
[RequirePermission("factory-calendar", AccessLevel.Read)]
public class FactoryCalendarSettingsController : ControllerBase
{
   private readonly IFactoryCalendarRepository factoryCalendarService;

   public FactoryCalendarSettingsController(IFactoryCalendarRepository factoryCalendarService)
   {
      this.factoryCalendarService = factoryCalendarService;
   }

   /// <summary>
   /// Read the settings.
   /// </summary>
   [HttpGet]
   [ProducesResponseType(typeof(FactoryCalendarSettingsDto), 200)]
   public async Task<IActionResult> Get()
   {
      FactoryCalendarSettingsDto dto = await factoryCalendarService.GetSettingsAsync();
      // Settings are serialized with the PascalCase options, not the default MVC JSON settings, so
      // property casing stays the same across these endpoints.
      return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
   }

   /// <summary>
   /// Save the settings from the JSON body. Returns the persisted row.
   /// </summary>
   [HttpPut]
   [RequirePermission("factory-calendar", AccessLevel.Write)]
   [ProducesResponseType(typeof(FactoryCalendarSettingsDto), 200)]
   [ProducesResponseType(400)]
   public async Task<IActionResult> Put([FromBody] FactoryCalendarSettingsDto dto)
   {
      // The saved row is returned rather than the request body, so values set while saving reach
      // the client.
      FactoryCalendarSettingsDto saved = await factoryCalendarService.SaveSettingsAsync(dto);
      return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
   }
}

/// <summary>
/// <c>/api/renriza/FactoryCalendar/set-capacity</c> — the capacity editor submit. Serializes
/// explicitly through <see cref="RenrizaJsonOptions.PascalCase"/> via a <see cref="JsonResult"/>.
/// </summary>
[ApiController]
[Route("api/renriza/FactoryCalendar/set-capacity")]
[Tags("Factory Calendar")]
[RequirePermission("factory-calendar", AccessLevel.Write)]
public class FactoryCalendarCapacityController : ControllerBase
{
   private readonly IFactoryCalendarRepository factoryCalendarService;

   public FactoryCalendarCapacityController(IFactoryCalendarRepository factoryCalendarService)
   {
      this.factoryCalendarService = factoryCalendarService;
   }

   /// <summary>
   /// Apply the capacity-editor submit on behalf of the current user.
   /// </summary>
   [HttpPost]
   [ProducesResponseType(typeof(FactoryCalendarCapacityResultDto), 200)]
   [ProducesResponseType(400)]
   public async Task<IActionResult> Post([FromBody] FactoryCalendarCapacityRequestDto request)
   {
      FactoryCalendarCapacityResultDto result =
         await factoryCalendarService.SetCapacityAsync(request, User.UserCode());
      return new JsonResult(result, RenrizaJsonOptions.PascalCase);
   }
}

/// <summary>
/// <c>/api/renriza/FactoryCalendar/years</c> — the calendar years, the year preview, the German
/// public holidays and year creation. Serializes explicitly through
/// <see cref="RenrizaJsonOptions.PascalCase"/> via a <see cref="JsonResult"/>.
/// </summary>
[ApiController]
[Route("api/renriza/FactoryCalendar/years")]
[Tags("Factory Calendar")]
[RequirePermission("factory-calendar", AccessLevel.Read)]
public class FactoryCalendarYearsController : ControllerBase
{
   private readonly IFactoryCalendarRepository factoryCalendarService;

   public FactoryCalendarYearsController(IFactoryCalendarRepository factoryCalendarService)
   {
      this.factoryCalendarService = factoryCalendarService;
   }

   /// <summary>
   /// The year rows.
   /// </summary>
   [HttpGet]
   [ProducesResponseType(typeof(List<FactoryCalendarYearDto>), 200)]
   public async Task<IActionResult> Get()
   {
      List<FactoryCalendarYearDto> dto = await factoryCalendarService.GetYearsAsync();
      return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
   }

   /// <summary>
   /// Preview of a year without persisting it, from the query parameters.
   /// </summary>
   [HttpGet("preview")]
   [ProducesResponseType(typeof(FactoryCalendarYearPreviewDto), 200)]
   [ProducesResponseType(400)]
   public IActionResult GetPreview(
      [FromQuery] int year,
      [FromQuery] int system,
      [FromQuery] int? firstDayOfWeek,
      [FromQuery] int? firstWeekAnchorDay)
   {
      // Synchronous and read-only: the preview is computed without writing a year row, so it needs
      // only Read.
      FactoryCalendarYearPreviewDto preview =
         factoryCalendarService.PreviewYear(year, system, firstDayOfWeek, firstWeekAnchorDay);
      return new JsonResult(preview, RenrizaJsonOptions.PascalCase);
   }

   /// <summary>
   /// The German public-holiday rows for a year.
   /// </summary>
   [HttpGet("german-holidays")]
   [ProducesResponseType(typeof(IReadOnlyList<FactoryCalendarHolidayDto>), 200)]
   [ProducesResponseType(400)]
   public IActionResult GetGermanHolidays([FromQuery] int year)
   {
      // Computed for the given year without awaiting storage; an invalid year is left to the
      // repository, matching the declared 400.
      IReadOnlyList<FactoryCalendarHolidayDto> holidays = factoryCalendarService.GetGermanHolidays(year);
      return new JsonResult(holidays, RenrizaJsonOptions.PascalCase);
   }

   /// <summary>
   /// Create a year from the JSON body on behalf of the current user.
   /// </summary>
   [HttpPost]
   [RequirePermission("factory-calendar", AccessLevel.Write)]
   [ProducesResponseType(typeof(FactoryCalendarYearResultDto), 200)]
   [ProducesResponseType(400)]
   [ProducesResponseType(409)]
   public async Task<IActionResult> Post([FromBody] FactoryCalendarYearRequestDto request)
   {
      FactoryCalendarYearResultDto result =
         await factoryCalendarService.CreateYearAsync(request, User.UserCode());
      return new JsonResult(result, RenrizaJsonOptions.PascalCase);
   }
}
