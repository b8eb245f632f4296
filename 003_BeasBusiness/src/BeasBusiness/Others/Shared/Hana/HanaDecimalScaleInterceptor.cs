/*
 * Hooks both the synchronous and asynchronous save paths of EF Core. Before each save, it rounds
 * decimal values on added or modified entities that carry more decimals than the scale configured
 * for their column. Both overrides call the same static routine and pass the interception result
 * through unchanged, so the save goes on as normal.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Others.Shared.Hana
{
    /// <summary>
    /// Rounds decimal properties to the column's SCALE before EF writes a change to HANA.
    /// </summary>
    public sealed class HanaDecimalScaleInterceptor : SaveChangesInterceptor
    {
        public override InterceptionResult<int> SavingChanges(
            DbContextEventData eventData, InterceptionResult<int> result)
        {
            RoundDecimalsToColumnScale(eventData.Context);
            return result;
        }

        public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
            DbContextEventData eventData, InterceptionResult<int> result,
            CancellationToken cancellationToken = default)
        {
            RoundDecimalsToColumnScale(eventData.Context);
            return ValueTask.FromResult(result);
        }

        /// <summary>
        /// Runs DetectChanges first when automatic change detection is on, then rounds every decimal of an
        /// added or modified entity whose scale exceeds the column's scale.
        /// </summary>
        internal static void RoundDecimalsToColumnScale(DbContext context)
        {
            if (context == null)
            {
                return;
            }

            // Edits made directly to entity objects only show in entry states after DetectChanges,
            // so without this call a changed entity could still look Unchanged and be skipped.
            // When automatic detection is off, only states already known to the tracker are seen.
            if (context.ChangeTracker.AutoDetectChangesEnabled)
            {
                context.ChangeTracker.DetectChanges();
            }

            foreach (var entry in context.ChangeTracker.Entries())
            {
                if (entry.State != EntityState.Added && entry.State != EntityState.Modified)
                {
                    continue;
                }

                foreach (var property in entry.Properties)
                {
                    // Shadow properties have no PropertyInfo and are left alone.
                    var propertyInfo = property.Metadata.PropertyInfo;
                    if (propertyInfo == null)
                    {
                        continue;
                    }

                    // Reads the value from the entity object by reflection; a nullable decimal
                    // holding null fails the pattern and is skipped.
                    object? value = propertyInfo.GetValue(entry.Entity);
                    if (value is not decimal decimalValue)
                    {
                        continue;
                    }

                    // Properties without a configured scale are not touched. With a scale of 2,
                    // 1.23456m becomes 1.23 and 1.235m becomes 1.24.
                    if (property.Metadata.GetScale() is int scale && decimalValue.Scale > scale)
                    {
                        propertyInfo.SetValue(entry.Entity,
                            Math.Round(decimalValue, scale, MidpointRounding.AwayFromZero));
                    }
                }
            }
        }
    }
}
