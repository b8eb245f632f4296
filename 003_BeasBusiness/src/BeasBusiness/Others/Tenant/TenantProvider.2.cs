using BeasBusiness.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Tenant
{
    /// <summary>
    /// Resolves the company database for the current request or, without an HttpContext, for a
    /// background job; an empty string means no tenant was found.
    /// </summary>
    public class TenantProvider
    {
        private const string TenantOverrideItemKey = "TenantOverride";

        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly BeasDbOptions beasDbOptions;
        /// <summary>
        /// Set only when SetTenantOverride runs outside a request; it lives as long as this
        /// provider instance.
        /// </summary>
        private string? _scopedOverride;

        public TenantProvider(
            IHttpContextAccessor httpContextAccessor,
            IOptions<BeasDbOptions> beasDbOptions)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.beasDbOptions = beasDbOptions.Value;
        }

        public string GetTenantId()
        {
            var context = httpContextAccessor.HttpContext;
            // An explicit tenant switch within a request takes precedence over the
            // caller's own token, so the request's company-database queries run
            // against the selected tenant. It lives in the request items and ends
            // with the request.
            if (context?.Items.TryGetValue(TenantOverrideItemKey, out var overridden) == true
                && overridden is string overrideId
                && !string.IsNullOrEmpty(overrideId))
            {
                return overrideId;
            }

            // An unauthenticated request or a token without a CompanyDB claim yields an empty
            // string here, not null.
            string companyDb = context?.User?.FindFirst("CompanyDB")?.Value ?? "";

            // Fall back to the override stored on this provider (used where no
            // HttpContext is present). Honored only when the caller's token
            // carries no tenant, so it never redirects a request off the
            // caller's own token tenant.
            if (string.IsNullOrEmpty(companyDb) && !string.IsNullOrEmpty(_scopedOverride))
            {
                // A token tenant, when present, always wins over this stored value.
                return _scopedOverride;
            }

            return companyDb;
        }

        /// <summary>
        /// Override the active tenant. Within a request the override is stored in the
        /// request items and applies to that request only; without an HttpContext it is
        /// stored on this provider and used whenever no tenant comes from a token.
        /// </summary>
        public void SetTenantOverride(string companyDB)
        {
            var context = httpContextAccessor.HttpContext;
            if (context != null)
            {
                // A per-request (interactive) tenant switch beats the host default.
                context.Items[TenantOverrideItemKey] = companyDB;
            }
            else
            {
                // Outside a request there is no item bag, so the override has to persist on the
                // instance.
                _scopedOverride = companyDB;
            }
        }

        /// <summary>
        /// Returned unchanged from configuration; OrderByExpression.GetSql compares it against
        /// "MSSQL".
        /// </summary>
        public string GetProvider()
        {
            return beasDbOptions.Provider;
        }
    }
}
