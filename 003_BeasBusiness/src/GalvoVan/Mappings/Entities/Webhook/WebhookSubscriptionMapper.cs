/*
 * Converts webhook subscriptions between database rows, DTOs and domain objects without exposing
 * the stored secret in DTOs. Rows become DTOs through a query-ready expression.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Webhook;

namespace BeasBusiness.Mappings.Entities.Webhook {
    internal static class WebhookSubscriptionMapper {
        public const string MaskedSecret = "********";

        /// <summary>
        /// Stored as an expression tree so a LINQ provider can translate it inside a query. Active
        /// is true only when the stored value is exactly 1, so 0 or 2 both give false.
        /// </summary>
        public static readonly Expression<Func<WebhookSubscriptionDB, WebhookSubscriptionDto>> FromDbToDto =
            db => new WebhookSubscriptionDto {
                Id = db.Id,
                Name = db.Name,
                Description = db.Description,
                Url = db.Url,
                Secret = MaskedSecret,
                EventTypes = db.EventTypes,
                Active = db.Active == 1,
                CreatedBy = db.CreatedBy,
                CreatedAt = db.CreatedAt,
                Modified = db.Modified
            };

        /// <summary>
        /// Takes the secret as an argument because DTOs from FromDbToDto hold only the mask. Id and
        /// the audit fields are not copied.
        /// </summary>
        public static WebhookSubscriptionDomain FromDtoToDomain(
            WebhookSubscriptionDto dto,
            string secret
        ) {
            return new WebhookSubscriptionDomain {
                Name = dto.Name,
                Description = dto.Description,
                Url = dto.Url,
                Secret = secret,
                EventTypes = dto.EventTypes,
                Active = dto.Active
            };
        }
    }
}
