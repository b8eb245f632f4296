/*
 * Carries the input for stopping an interruption: the ending personnel id, optional reason text,
 * and an optional internal number that defaults to null.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    public record StopInterruptionRequest(string PersonnelEndId, string? ReasonInfo, int? InternalNumber = null);
}
