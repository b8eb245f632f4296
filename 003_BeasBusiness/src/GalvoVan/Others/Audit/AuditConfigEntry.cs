/*
 * Flags for each audited entity: disabled entries are skipped, and RequiresReason rejects saves
 * with no reason.
 */
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using BeasBusiness.Others.Tenant;

namespace BeasBusiness.Others.Audit;

public readonly record struct AuditConfigEntry(bool IsEnabled, bool RequiresReason);
