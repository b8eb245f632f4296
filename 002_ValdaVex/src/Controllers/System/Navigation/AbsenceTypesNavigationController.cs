/*
 * Serves first, last, previous and next navigation over absence types, keyed by the string
 * AbsenceReasonId. The inherited base class builds every query from the repository's IQueryable,
 * and this class only supplies that source and the key. Incoming keys are used as strings without
 * parsing.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/absence-types")]
    [Tags("Navigation")]
    public class AbsenceTypesNavigationController : BaseNavigationController<AbsenceTypeDto>
    {
        private readonly IAbsenceTypesRepository absenceTypesService;
        public AbsenceTypesNavigationController(IAbsenceTypesRepository absenceTypesService)
        {
            this.absenceTypesService = absenceTypesService;
        }

        protected override IQueryable<AbsenceTypeDto> GetQuery() => absenceTypesService.Get();

        /// <summary>
        /// The selected key sets the sort order and is also the value sent back to the client.
        /// </summary>
        protected override Expression<Func<AbsenceTypeDto, string>> GetKeySelector() => x => x.AbsenceReasonId;
    }
}
