using System.Linq;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;


namespace ValdaVex.Controllers.System.SapUsers;

/// <summary>
/// Lookup leve de usuários para seleção — <c>SAP_USERS</c> ativos. Sem permissão
/// específica: serve a qualquer page que atribui/filtra por usuário.
/// </summary>
[Route("api/system/Users")]
[Tags("SapUsers")]
public class SapUserLookupController : BaseODataController
{
    /// <summary>
    /// The class declares no RequirePermission, so this user list is open to any caller the global
    /// pipeline admits. Keep this projection limited to what a selection list needs.
    /// </summary>
    private readonly ISapUsersRepository sapUsers;

    public SapUserLookupController(ISapUsersRepository sapUsers)
    {
        this.sapUsers = sapUsers;
    }

    /// <summary>Lista todos os usuários SAP ativos (lookup leve).</summary>
    [HttpGet]
    [ProducesResponseType<IQueryable<SapUserLookupDto>>(StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserLookupDto>> Get()
        => Ok(sapUsers.GetActiveUsersLookup());
}
